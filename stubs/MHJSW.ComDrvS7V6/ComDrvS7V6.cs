// Stand-in for the S7/LOGO communication library (MHJSW.ComDrvS7V6_Net.ComDrvS7V6). No network traffic: opening a
// link looks the PLC address up among the simulated PLCs of SimulatedS7Plc and fails with a nonzero error code
// when none is there; reads and writes go to that PLC's area images. The licence and serial key strings given are
// kept by nobody and judged by nothing.
using System;
using System.Collections.Generic;

namespace MHJSW.ComDrvS7V6_Net
{
    public class ComDrvS7V6
    {
        const ushort NoError = 0;
        const ushort NoPlcAtAddress = 10;
        const ushort NotOpened = 11;
        const ushort NotConnected = 12;
        const ushort ConnectionLost = 13;
        const ushort AddressOutOfRange = 14;
        const ushort RemoteTsapError = 509;

        static readonly Dictionary<ushort, string> Texts = new Dictionary<ushort, string>
        {
            { NoError, "No error" },
            { NoPlcAtAddress, "No PLC answers at this address" },
            { NotOpened, "No connection has been opened" },
            { NotConnected, "Not connected to the PLC" },
            { ConnectionLost, "Connection to the PLC lost" },
            { AddressOutOfRange, "Address or length out of range" },
            { RemoteTsapError, "Remote TSAP error: no CPU at this rack and slot" },
        };

        SimulatedS7Plc _plc;
        bool _connected;

        public ComDrvS7V6(string licenseKey, bool option1, bool option2)
        {
        }

        public void MPI6_ActivateSerialOnly(string serialKey)
        {
        }

        public bool MPI6_OpenTcpIp_LogoExt(string plcIpAddress, string localIpAddress, out ushort error)
        {
            return Open(plcIpAddress, -1, -1, out error);
        }

        public bool MPI6_OpenTcpIp_S71200Ext(string plcIpAddress, string localIpAddress, out ushort error)
        {
            return Open(plcIpAddress, -1, -1, out error);
        }

        public bool MPI6_OpenTcpIp_S71500Ext(string plcIpAddress, string localIpAddress, out ushort error)
        {
            return Open(plcIpAddress, -1, -1, out error);
        }

        /// <summary>Opens a link to the CPU at rack/slot of the PLC at plcIpAddress (port is kept by nobody).</summary>
        public bool MPI6_OpenTcpIpExt_3(string plcIpAddress, int slot, int rack, int port, string localIpAddress, out ushort error)
        {
            return Open(plcIpAddress, rack, slot, out error);
        }

        public bool MPI6_ConnectToPLC(int plcIndex, out ushort error)
        {
            _connected = false;
            if (_plc == null)
                return Fail(NotOpened, out error);
            if (!_plc.IsRunning)
                return Fail(ConnectionLost, out error);
            _connected = true;
            error = NoError;
            return true;
        }

        public bool MPI6_CloseCommunication(out ushort error)
        {
            bool wasOpen = _plc != null;
            _plc = null;
            _connected = false;
            return wasOpen ? Succeed(out error) : Fail(NotOpened, out error);
        }

        /// <summary>The text of an error code (the stand-in has English texts only).</summary>
        public void MPI6_GetDLLError(out string text, ushort error)
        {
            MPI6_GetDLLErrorEng(out text, error);
        }

        public void MPI6_GetDLLErrorEng(out string text, ushort error)
        {
            text = Texts.TryGetValue(error, out string known) ? known : "Unknown error";
        }

        public bool MPI6_ReadByte(byte area, ushort start, out byte[] data, ushort count, int db, out ushort error)
        {
            data = null;
            if (!Ready(out error))
                return false;
            byte[] bytes = new byte[count];
            if (!_plc.Copy(area, db, start, bytes, count, toPlc: false))
                return Fail(AddressOutOfRange, out error);
            data = bytes;
            return true;
        }

        public bool MPI6_WriteByte(byte area, ushort start, byte[] data, ushort count, int db, out ushort error)
        {
            if (!Ready(out error))
                return false;
            if (data == null || data.Length < count || !_plc.Copy(area, db, start, data, count, toPlc: true))
                return Fail(AddressOutOfRange, out error);
            return true;
        }

        /// <summary>Reads count double words from byte address start on (high byte first in the PLC).</summary>
        public bool MPI6_ReadDword(byte area, ushort start, out uint[] data, ushort count, int db, out ushort error)
        {
            data = null;
            if (!Ready(out error))
                return false;
            byte[] bytes = new byte[count * 4];
            if (!_plc.Copy(area, db, start, bytes, bytes.Length, toPlc: false))
                return Fail(AddressOutOfRange, out error);
            data = new uint[count];
            for (int i = 0; i < count; i++)
                data[i] = (uint)(bytes[i * 4] << 24 | bytes[i * 4 + 1] << 16 | bytes[i * 4 + 2] << 8 | bytes[i * 4 + 3]);
            return true;
        }

        public bool MPI6_WriteDword(byte area, ushort start, uint[] data, ushort count, int db, out ushort error)
        {
            if (!Ready(out error))
                return false;
            if (data == null || data.Length < count)
                return Fail(AddressOutOfRange, out error);
            byte[] bytes = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                bytes[i * 4] = (byte)(data[i] >> 24);
                bytes[i * 4 + 1] = (byte)(data[i] >> 16);
                bytes[i * 4 + 2] = (byte)(data[i] >> 8);
                bytes[i * 4 + 3] = (byte)data[i];
            }
            if (!_plc.Copy(area, db, start, bytes, bytes.Length, toPlc: true))
                return Fail(AddressOutOfRange, out error);
            return true;
        }

        public void Dispose()
        {
            _plc = null;
            _connected = false;
        }

        bool Open(string plcIpAddress, int rack, int slot, out ushort error)
        {
            _plc = null;
            _connected = false;
            SimulatedS7Plc plc = SimulatedS7Plc.Find(plcIpAddress);
            if (plc == null)
                return Fail(NoPlcAtAddress, out error);
            if (rack >= 0 && (plc.Rack != rack || plc.Slot != slot))
                return Fail(RemoteTsapError, out error);
            _plc = plc;
            return Succeed(out error);
        }

        bool Ready(out ushort error)
        {
            if (_plc == null)
                return Fail(NotOpened, out error);
            if (!_connected)
                return Fail(NotConnected, out error);
            if (!_plc.IsRunning)
                return Fail(ConnectionLost, out error);
            return Succeed(out error);
        }

        static bool Succeed(out ushort error)
        {
            error = NoError;
            return true;
        }

        static bool Fail(ushort code, out ushort error)
        {
            error = code;
            return false;
        }
    }
}
