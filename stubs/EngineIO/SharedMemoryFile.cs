// Stand-in for the maker's shared-memory libraries (EngineIO, ControlIO.Engine): the store both of them keep their
// memories in. A memory-mapped file (under /dev/shm when it exists, else the temp folder) that every process and every
// map opened on the same path shares: per data type (bit, float, int) and per area (input, output...) one value slot
// and one name slot an address. Each map reads and writes its own copy; Sync (MemoryMap.Update) publishes what this map
// changed and takes in what others published, slot by slot, and reports the latter. The first opener of a file that
// nobody holds open clears it, as a named shared memory starts empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace EngineIO
{
    internal enum MemoryKind
    {
        Bit = 0,
        Float = 1,
        Int = 2
    }

    internal struct SlotChange
    {
        public MemoryKind Kind;
        public int Area;
        public int Address;
        public bool Name;
    }

    internal sealed unsafe class SharedMemoryFile : IDisposable
    {
        /// <summary>Longest name kept; longer ones are cut.</summary>
        internal const int NameLength = 63;

        const int NameSlotSize = 2 + NameLength * 2;    // UTF-16 length + characters
        const int HeaderSize = 64;
        const int Magic = 0x314D4D53;                   // "SMM1"

        static readonly int[] ValueSizes = { 1, 4, 4 };

        readonly object _lock = new object();
        readonly int _areaCount;
        readonly int[] _counts;
        readonly long[,] _valueOffsets;                 // [kind, area]
        readonly long[,] _nameOffsets;
        readonly long _size;
        readonly FileStream _stream;
        readonly MemoryMappedFile _file;
        readonly MemoryMappedViewAccessor _view;
        readonly byte* _base;
        readonly byte[] _local;                         // this map's own copy of the data
        readonly byte[] _snapshot;                      // data as it was at this map's last sync
        bool _disposed;

        internal SharedMemoryFile(string path, int areaCount, int bitCount, int floatCount, int intCount)
        {
            _areaCount = areaCount;
            _counts = new[] { bitCount, floatCount, intCount };
            _valueOffsets = new long[3, areaCount];
            _nameOffsets = new long[3, areaCount];

            long offset = HeaderSize;
            for (int kind = 0; kind < 3; kind++)
            {
                for (int area = 0; area < areaCount; area++)
                {
                    _valueOffsets[kind, area] = offset;
                    offset += Align(_counts[kind] * ValueSizes[kind]);
                    _nameOffsets[kind, area] = offset;
                    offset += Align(_counts[kind] * NameSlotSize);
                }
            }
            _size = offset;

            Path = path;
            string folder = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);

            ClearIfUnused(path);

            _stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            if (_stream.Length < _size) _stream.SetLength(_size);
            _file = MemoryMappedFile.CreateFromFile(_stream, null, _size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            _view = _file.CreateViewAccessor(0, _size, MemoryMappedFileAccess.ReadWrite);

            byte* pointer = null;
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            _base = pointer + _view.PointerOffset;

            int* header = (int*)_base;
            if (header[0] != Magic)
            {
                // A file nobody has laid out yet (or an old one whose opener skipped the clear): lay it out now.
                new Span<byte>(_base, (int)_size).Clear();
                header[1] = areaCount;
                header[2] = bitCount;
                header[3] = floatCount;
                header[4] = intCount;
                header[0] = Magic;
            }
            else if (header[1] != areaCount || header[2] != bitCount || header[3] != floatCount || header[4] != intCount)
            {
                Dispose();
                throw new InvalidDataException("The shared memory file '" + path + "' has another layout.");
            }

            _local = Data.ToArray();
            _snapshot = Data.ToArray();
        }

        internal string Path { get; }

        internal bool IsDisposed => _disposed;

        internal int Count(MemoryKind kind) => _counts[(int)kind];

        Span<byte> Data => new Span<byte>(_base + HeaderSize, (int)(_size - HeaderSize));

        static long Align(long size) => (size + 7) & ~7L;

        /// <summary>
        /// Takes the file alone for a moment (the lock .NET sets for FileShare.None): that only succeeds when no
        /// map holds it open, and then the memories left by an earlier session are wiped.
        /// </summary>
        void ClearIfUnused(string path)
        {
            FileStream alone;
            try
            {
                alone = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return;
            }

            using (alone)
            {
                alone.SetLength(0);
                alone.SetLength(_size);
            }
        }

        void Check(MemoryKind kind, int area, int address)
        {
            if (_disposed) throw new ObjectDisposedException("MemoryMap");
            if (area < 0 || area >= _areaCount) throw new ArgumentOutOfRangeException(nameof(area));
            if (address < 0 || address >= _counts[(int)kind])
                throw new ArgumentOutOfRangeException(nameof(address), address, "Address outside 0.." + (_counts[(int)kind] - 1) + ".");
        }

        long ValueOffset(MemoryKind kind, int area, int address) => _valueOffsets[(int)kind, area] + (long)address * ValueSizes[(int)kind];

        long NameOffset(MemoryKind kind, int area, int address) => _nameOffsets[(int)kind, area] + (long)address * NameSlotSize;

        internal void CheckAddress(MemoryKind kind, int area, int address) => Check(kind, area, address);

        internal bool ReadBit(int area, int address)
        {
            lock (_lock)
            {
                if (_disposed) return false;
                return Local(ValueOffset(MemoryKind.Bit, area, address), 1)[0] != 0;
            }
        }

        internal float ReadFloat(int area, int address)
        {
            lock (_lock)
            {
                if (_disposed) return 0f;
                return BitConverter.ToSingle(Local(ValueOffset(MemoryKind.Float, area, address), 4));
            }
        }

        internal int ReadInt(int area, int address)
        {
            lock (_lock)
            {
                if (_disposed) return 0;
                return BitConverter.ToInt32(Local(ValueOffset(MemoryKind.Int, area, address), 4));
            }
        }

        internal void WriteBit(int area, int address, bool value)
        {
            byte b = value ? (byte)1 : (byte)0;
            Write(ValueOffset(MemoryKind.Bit, area, address), new ReadOnlySpan<byte>(&b, 1));
        }

        internal void WriteFloat(int area, int address, float value)
        {
            Write(ValueOffset(MemoryKind.Float, area, address), new ReadOnlySpan<byte>(&value, 4));
        }

        internal void WriteInt(int area, int address, int value)
        {
            Write(ValueOffset(MemoryKind.Int, area, address), new ReadOnlySpan<byte>(&value, 4));
        }

        internal string ReadName(MemoryKind kind, int area, int address)
        {
            lock (_lock)
            {
                if (_disposed) return string.Empty;
                Span<byte> slot = Local(NameOffset(kind, area, address), NameSlotSize);
                int length = Math.Min((int)BitConverter.ToUInt16(slot), NameLength);
                return length == 0 ? string.Empty : new string(System.Runtime.InteropServices.MemoryMarshal.Cast<byte, char>(slot.Slice(2, length * 2)));
            }
        }

        internal void WriteName(MemoryKind kind, int area, int address, string name)
        {
            name = name ?? string.Empty;
            if (name.Length > NameLength) name = name.Substring(0, NameLength);

            byte* slot = stackalloc byte[NameSlotSize];
            new Span<byte>(slot, NameSlotSize).Clear();
            *(ushort*)slot = (ushort)name.Length;
            for (int i = 0; i < name.Length; i++)
                ((char*)(slot + 2))[i] = name[i];

            Write(NameOffset(kind, area, address), new ReadOnlySpan<byte>(slot, NameSlotSize));
        }

        Span<byte> Local(long offset, int length) => new Span<byte>(_local, (int)(offset - HeaderSize), length);

        /// <summary>Writes to this map's own copy; Sync publishes it.</summary>
        void Write(long offset, ReadOnlySpan<byte> bytes)
        {
            lock (_lock)
            {
                if (_disposed) return;
                bytes.CopyTo(Local(offset, bytes.Length));
            }
        }

        /// <summary>
        /// Publishes the slots this map changed since the last sync and takes in the slots someone else published
        /// (names only when asked; a slot changed on both sides keeps this map's value), then returns the latter.
        /// </summary>
        internal List<SlotChange> Sync(bool names)
        {
            var changes = new List<SlotChange>();
            lock (_lock)
            {
                if (_disposed) return changes;

                for (int kind = 0; kind < 3; kind++)
                {
                    for (int area = 0; area < _areaCount; area++)
                    {
                        SyncRegion((int)(_valueOffsets[kind, area] - HeaderSize), ValueSizes[kind], (MemoryKind)kind, area, false, true, changes);
                        SyncRegion((int)(_nameOffsets[kind, area] - HeaderSize), NameSlotSize, (MemoryKind)kind, area, true, names, changes);
                    }
                }
            }
            return changes;
        }

        void SyncRegion(int start, int slotSize, MemoryKind kind, int area, bool name, bool takeIn, List<SlotChange> changes)
        {
            int length = _counts[(int)kind] * slotSize;
            Span<byte> file = Data.Slice(start, length);
            Span<byte> local = new Span<byte>(_local, start, length);
            Span<byte> snapshot = new Span<byte>(_snapshot, start, length);
            if (file.SequenceEqual(snapshot) && local.SequenceEqual(snapshot)) return;

            for (int address = 0; address < _counts[(int)kind]; address++)
            {
                Span<byte> f = file.Slice(address * slotSize, slotSize);
                Span<byte> l = local.Slice(address * slotSize, slotSize);
                Span<byte> s = snapshot.Slice(address * slotSize, slotSize);
                if (!l.SequenceEqual(s))
                {
                    l.CopyTo(f);
                    l.CopyTo(s);
                }
                else if (takeIn && !f.SequenceEqual(s))
                {
                    f.CopyTo(l);
                    f.CopyTo(s);
                    changes.Add(new SlotChange { Kind = kind, Area = area, Address = address, Name = name });
                }
            }
        }

        /// <summary>The folder a named map file goes to: /dev/shm where it exists, else the temp folder.</summary>
        internal static string PathFor(string name)
        {
            string folder = Directory.Exists("/dev/shm") ? "/dev/shm" : System.IO.Path.GetTempPath();
            return System.IO.Path.Combine(folder, name);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
            }

            if (_view != null)
            {
                if (_base != null) _view.SafeMemoryMappedViewHandle.ReleasePointer();
                _view.Dispose();
            }
            _file?.Dispose();
            _stream?.Dispose();
        }
    }
}
