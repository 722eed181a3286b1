// Stand-in for the Modbus .NET library: the parts of the Modbus TCP protocol its master and slave share (function
// codes, exception codes, MBAP header, reading whole frames off a stream).
using System;
using System.IO;

namespace Modbus
{
    internal static class ModbusProtocol
    {
        internal const byte ReadCoils = 1;
        internal const byte ReadDiscreteInputs = 2;
        internal const byte ReadHoldingRegisters = 3;
        internal const byte ReadInputRegisters = 4;
        internal const byte WriteSingleCoil = 5;
        internal const byte WriteSingleRegister = 6;
        internal const byte WriteMultipleCoils = 15;
        internal const byte WriteMultipleRegisters = 16;

        internal const byte IllegalFunction = 1;
        internal const byte IllegalDataAddress = 2;
        internal const byte IllegalDataValue = 3;
        internal const byte GatewayTargetFailed = 11;

        internal const int MaxReadBits = 2000;
        internal const int MaxReadRegisters = 125;
        internal const int MaxWriteBits = 1968;
        internal const int MaxWriteRegisters = 123;

        /// <summary>MBAP header (7 bytes) + PDU (at most 253 bytes).</summary>
        internal const int MaxFrame = 260;

        internal static ushort GetUShort(byte[] buffer, int offset) => (ushort)((buffer[offset] << 8) | buffer[offset + 1]);

        internal static void PutUShort(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        /// <summary>
        /// Reads one frame (header + PDU) into <paramref name="frame"/> and returns its length, or 0 when the peer
        /// closed the connection before a new frame began.
        /// </summary>
        internal static int ReadFrame(Stream stream, byte[] frame)
        {
            if (!ReadExactly(stream, frame, 0, 7, true)) return 0;
            int length = GetUShort(frame, 4);           // unit id + PDU
            if (length < 2 || length > MaxFrame - 6) throw new IOException("Invalid Modbus TCP frame length " + length + ".");
            ReadExactly(stream, frame, 7, length - 1, false);
            return 6 + length;
        }

        static bool ReadExactly(Stream stream, byte[] buffer, int offset, int count, bool endAllowed)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, offset + read, count - read);
                if (n <= 0)
                {
                    if (read == 0 && endAllowed) return false;
                    throw new EndOfStreamException("The connection closed in the middle of a Modbus TCP frame.");
                }
                read += n;
            }
            return true;
        }

        internal static void PackBits(bool[] bits, int start, int count, byte[] target, int offset)
        {
            Array.Clear(target, offset, (count + 7) / 8);
            for (int i = 0; i < count; i++)
                if (bits[start + i]) target[offset + i / 8] |= (byte)(1 << (i % 8));
        }
    }
}
