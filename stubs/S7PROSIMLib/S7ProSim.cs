// Stand-in for the classic PLC simulator's COM interface (S7PROSIMLib: interface S7ProSim, class S7ProSimClass).
// The simulated PLC's process images live in S7ProSimSimulator; Read/Write points use the COM conventions of the
// callers (boxed values passed by ref, S7 big-endian byte order).
using System;
using System.Runtime.InteropServices;

namespace S7PROSIMLib
{
    public enum ScanModeConstants
    {
        SyncWhenSetOrGet,
    }

    public enum PointDataTypeConstants
    {
        S7BitPoint,
        S7WordPoint,
        S7DWordPoint,
    }

    public interface S7ProSim
    {
        void Connect();
        void Disconnect();
        void SetScanMode(ScanModeConstants mode);
        string GetState();
        void ReadOutputPoint(int byteIndex, int bitIndex, PointDataTypeConstants dataType, ref object data);
        void WriteInputPoint(int byteIndex, int bitIndex, ref object data);
    }

    public class S7ProSimClass : S7ProSim
    {
        bool _connected;

        public void Connect()
        {
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
        }

        public void SetScanMode(ScanModeConstants mode)
        {
            CheckConnected();
            S7ProSimSimulator.ScanMode = mode;
        }

        /// <summary>The simulator's state ("RUN" unless a test sets S7ProSimSimulator.State).</summary>
        public string GetState()
        {
            CheckConnected();
            return S7ProSimSimulator.State;
        }

        /// <summary>Reads a bit (bool), word (short) or double word (int) from the output image.</summary>
        public void ReadOutputPoint(int byteIndex, int bitIndex, PointDataTypeConstants dataType, ref object data)
        {
            CheckConnected();
            byte[] image = S7ProSimSimulator.Outputs;
            switch (dataType)
            {
                case PointDataTypeConstants.S7BitPoint:
                    CheckRange(image, byteIndex, 1, bitIndex);
                    lock (image)
                        data = (image[byteIndex] & (1 << bitIndex)) != 0;
                    break;
                case PointDataTypeConstants.S7WordPoint:
                    CheckRange(image, byteIndex, 2, 0);
                    lock (image)
                        data = (short)((image[byteIndex] << 8) | image[byteIndex + 1]);
                    break;
                case PointDataTypeConstants.S7DWordPoint:
                    CheckRange(image, byteIndex, 4, 0);
                    lock (image)
                        data = (image[byteIndex] << 24) | (image[byteIndex + 1] << 16) | (image[byteIndex + 2] << 8) | image[byteIndex + 3];
                    break;
                default:
                    throw new COMException("Unsupported point data type", unchecked((int)0x80070057));
            }
        }

        /// <summary>Writes a bool (one bit), a short (word) or an int (double word) into the input image.</summary>
        public void WriteInputPoint(int byteIndex, int bitIndex, ref object data)
        {
            CheckConnected();
            byte[] image = S7ProSimSimulator.Inputs;
            switch (data)
            {
                case bool bit:
                    CheckRange(image, byteIndex, 1, bitIndex);
                    lock (image)
                    {
                        if (bit)
                            image[byteIndex] |= (byte)(1 << bitIndex);
                        else
                            image[byteIndex] &= (byte)~(1 << bitIndex);
                    }
                    break;
                case short word:
                    CheckRange(image, byteIndex, 2, 0);
                    lock (image)
                    {
                        image[byteIndex] = (byte)(word >> 8);
                        image[byteIndex + 1] = (byte)word;
                    }
                    break;
                case int dword:
                    CheckRange(image, byteIndex, 4, 0);
                    lock (image)
                    {
                        image[byteIndex] = (byte)(dword >> 24);
                        image[byteIndex + 1] = (byte)(dword >> 16);
                        image[byteIndex + 2] = (byte)(dword >> 8);
                        image[byteIndex + 3] = (byte)dword;
                    }
                    break;
                default:
                    throw new COMException("Unsupported input data type", unchecked((int)0x80070057));
            }
        }

        void CheckConnected()
        {
            if (!_connected)
                throw new COMException("Not connected to the PLC simulator", unchecked((int)0x80004005));
        }

        static void CheckRange(byte[] image, int byteIndex, int length, int bitIndex)
        {
            if (byteIndex < 0 || byteIndex + length > image.Length || bitIndex < 0 || bitIndex > 7)
                throw new COMException("Address out of range", unchecked((int)0x80070057));
        }
    }
}
