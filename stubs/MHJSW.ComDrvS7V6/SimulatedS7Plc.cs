// Stand-in only (no such type in the S7/LOGO communication library): the simulated PLCs that ComDrvS7V6 reaches,
// by IP address. None by default; a test adds one (e.g. at "127.0.0.1", rack 0, slot 2) and plays the PLC: it reads
// the areas the driver wrote and writes the areas the driver reads. An area is the byte code the caller passes
// (its ComDrvS7Area value) together with a data block number (0 where none); each has 65536 bytes, words and
// double words high byte first.
using System;
using System.Collections.Generic;
using System.Net;

namespace MHJSW.ComDrvS7V6_Net
{
    public class SimulatedS7Plc
    {
        public const int AreaSize = 65536;

        static readonly Dictionary<string, SimulatedS7Plc> _plcs = new Dictionary<string, SimulatedS7Plc>();

        readonly Dictionary<(byte, int), byte[]> _areas = new Dictionary<(byte, int), byte[]>();

        SimulatedS7Plc(string ipAddress, int rack, int slot)
        {
            IpAddress = ipAddress;
            Rack = rack;
            Slot = slot;
        }

        public string IpAddress { get; }

        /// <summary>Rack and slot of the CPU; only the S7-300/400 link asks for them.</summary>
        public int Rack { get; }
        public int Slot { get; }

        /// <summary>False once removed; open links then fail with "connection lost".</summary>
        public bool IsRunning { get; private set; } = true;

        /// <summary>Adds (or replaces) the simulated PLC at that address.</summary>
        public static SimulatedS7Plc Add(string ipAddress, int rack = 0, int slot = 2)
        {
            string key = Normalize(ipAddress);
            lock (_plcs)
            {
                if (_plcs.TryGetValue(key, out SimulatedS7Plc old))
                    old.IsRunning = false;
                var plc = new SimulatedS7Plc(key, rack, slot);
                _plcs[key] = plc;
                return plc;
            }
        }

        public static void Remove(string ipAddress)
        {
            string key = Normalize(ipAddress);
            lock (_plcs)
            {
                if (_plcs.TryGetValue(key, out SimulatedS7Plc plc))
                {
                    plc.IsRunning = false;
                    _plcs.Remove(key);
                }
            }
        }

        public static void Clear()
        {
            lock (_plcs)
            {
                foreach (SimulatedS7Plc plc in _plcs.Values)
                    plc.IsRunning = false;
                _plcs.Clear();
            }
        }

        /// <summary>Reads count bytes of an area from byte address start on.</summary>
        public byte[] Read(byte area, int start, int count, int db = 0)
        {
            var data = new byte[count];
            if (!Copy(area, db, start, data, count, toPlc: false))
                throw new ArgumentOutOfRangeException(nameof(start));
            return data;
        }

        /// <summary>Writes bytes into an area from byte address start on.</summary>
        public void Write(byte area, int start, byte[] data, int db = 0)
        {
            if (!Copy(area, db, start, data, data.Length, toPlc: true))
                throw new ArgumentOutOfRangeException(nameof(start));
        }

        internal static SimulatedS7Plc Find(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
                return null;
            lock (_plcs)
                return _plcs.TryGetValue(Normalize(ipAddress), out SimulatedS7Plc plc) ? plc : null;
        }

        internal bool Copy(byte area, int db, int start, byte[] data, int count, bool toPlc)
        {
            if (start < 0 || count < 0 || start + count > AreaSize)
                return false;
            lock (_areas)
            {
                if (!_areas.TryGetValue((area, db), out byte[] image))
                {
                    image = new byte[AreaSize];
                    _areas[(area, db)] = image;
                }
                if (toPlc)
                    Array.Copy(data, 0, image, start, count);
                else
                    Array.Copy(image, start, data, 0, count);
            }
            return true;
        }

        static string Normalize(string ipAddress)
        {
            string trimmed = ipAddress?.Trim() ?? string.Empty;
            return IPAddress.TryParse(trimmed, out IPAddress parsed) ? parsed.ToString() : trimmed;
        }
    }
}
