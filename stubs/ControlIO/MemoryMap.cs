// Stand-in for the maker's ControlIO.Engine shared-memory library: the memory map shared with the soft-PLC program.
// Two areas (Coil, Register) of BitCount bits, FloatCount floats and IntCount ints, kept in a memory-mapped file that
// every process and every MemoryMap opened on the same file share (the same store as EngineIO's map, another file).
// Each map works on its own copy: Update publishes what this map changed and takes in, and reports through the
// events, what others published since the last Update (names not while NamesWriteOnly).
using System;
using System.Collections.Generic;
using System.IO;
using EngineIO;

namespace ControlIO.Engine
{
    public sealed class MemoryMap : IDisposable
    {
        public const int BitCount = 512;
        public const int FloatCount = 256;
        public const int IntCount = 256;

        const int AreaCount = 2;

        static readonly object InstanceLock = new object();
        static MemoryMap _instance;

        readonly Memory[,][] _memories = new Memory[3, AreaCount][];

        /// <summary>
        /// Opens (or creates) the map kept in the file <paramref name="name"/>: a bare name is a file in /dev/shm
        /// (or the temp folder), a rooted path is used as it is.
        /// </summary>
        public MemoryMap(string name)
        {
            string path = Path.IsPathRooted(name) ? name : SharedMemoryFile.PathFor(name);
            File = new SharedMemoryFile(path, AreaCount, BitCount, FloatCount, IntCount);
        }

        /// <summary>The file the shared Instance opens; set it before the first use of Instance.</summary>
        public static string InstancePath { get; set; } = SharedMemoryFile.PathFor("ControlIO.Engine.MemoryMap");

        /// <summary>The map the simulator shares, opened on first use (and again after it was disposed).</summary>
        public static MemoryMap Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance == null) _instance = new MemoryMap(InstancePath);
                    return _instance;
                }
            }
        }

        /// <summary>This side only writes names: Update does not report the names others change.</summary>
        public bool NamesWriteOnly { get; set; }

        internal SharedMemoryFile File { get; }

        public event MemoriesChangedEventHandler CoilsNameChanged;
        public event MemoriesChangedEventHandler RegistersNameChanged;
        public event MemoriesChangedEventHandler CoilsValueChanged;
        public event MemoriesChangedEventHandler RegistersValueChanged;

        public MemoryBit GetBit(int address, MemoryType memoryType)
        {
            return (MemoryBit)Get(MemoryKind.Bit, memoryType, address);
        }

        public MemoryFloat GetFloat(int address, MemoryType memoryType)
        {
            return (MemoryFloat)Get(MemoryKind.Float, memoryType, address);
        }

        public MemoryInt GetInt(int address, MemoryType memoryType)
        {
            return (MemoryInt)Get(MemoryKind.Int, memoryType, address);
        }

        /// <summary>The same object for the same address and area each time.</summary>
        Memory Get(MemoryKind kind, MemoryType memoryType, int address)
        {
            int area = (int)memoryType;
            File.CheckAddress(kind, area, address);
            lock (_memories)
            {
                Memory[] memories = _memories[(int)kind, area] ?? (_memories[(int)kind, area] = new Memory[File.Count(kind)]);
                Memory memory = memories[address];
                if (memory == null)
                {
                    switch (kind)
                    {
                        case MemoryKind.Bit: memory = new MemoryBit(this, memoryType, address); break;
                        case MemoryKind.Float: memory = new MemoryFloat(this, memoryType, address); break;
                        default: memory = new MemoryInt(this, memoryType, address); break;
                    }
                    memories[address] = memory;
                }
                return memory;
            }
        }

        /// <summary>
        /// Publishes this map's changes to the shared file, takes in the values (and, unless NamesWriteOnly, the names)
        /// that another map published since the last Update and raises the events for those.
        /// </summary>
        public void Update()
        {
            List<SlotChange> changes = File.Sync(!NamesWriteOnly);
            if (changes.Count == 0) return;

            for (int area = 0; area < AreaCount; area++)
            {
                for (int pass = 0; pass < 2; pass++)
                {
                    bool names = pass == 0;
                    var bits = new List<MemoryBit>();
                    var floats = new List<MemoryFloat>();
                    var ints = new List<MemoryInt>();

                    foreach (SlotChange change in changes)
                    {
                        if (change.Area != area || change.Name != names) continue;
                        Memory memory = Get(change.Kind, (MemoryType)area, change.Address);
                        if (memory is MemoryBit bit) bits.Add(bit);
                        else if (memory is MemoryFloat number) floats.Add(number);
                        else ints.Add((MemoryInt)memory);
                    }

                    if (bits.Count + floats.Count + ints.Count == 0) continue;

                    var args = new MemoriesChangedEventArgs(bits.ToArray(), floats.ToArray(), ints.ToArray());
                    if ((MemoryType)area == MemoryType.Coil)
                        (names ? CoilsNameChanged : CoilsValueChanged)?.Invoke(this, args);
                    else
                        (names ? RegistersNameChanged : RegistersValueChanged)?.Invoke(this, args);
                }
            }
        }

        /// <summary>Closes the file; the memories got from this map then read as zero and ignore writes.</summary>
        public void Dispose()
        {
            File.Dispose();
            lock (InstanceLock)
            {
                if (_instance == this) _instance = null;
            }
        }
    }
}
