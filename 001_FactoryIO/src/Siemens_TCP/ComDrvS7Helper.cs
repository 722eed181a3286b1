/*
 * Wraps one ComDrvS7V6 driver instance to exchange I/O values with a Siemens PLC whose family is
 * fixed at construction. Connect opens a TCP/IP link with the driver call for that family, then
 * connects to the PLC. The read and write methods then move bit, word and double-word blocks
 * placed by an IoSettings instance. Each driver call stores its result code in ComDrvS7Error,
 * which GetComDrvS7ErrorString turns into text. Dispose releases the driver, while CloseConnection
 * only ends the communication.
 */
using System;
using System.Globalization;
using MHJSW.ComDrvS7V6_Net;

namespace Siemens_TCP
{
    public class ComDrvS7Helper
    {
        private readonly ComDrvS7V6 _comDrvS7Instance;
        private readonly SiemensTarget _targetPlc;

        /// <summary>
        /// Each driver call overwrites this field, so it only describes the latest operation.
        /// </summary>
        public ushort ComDrvS7Error;

        public ComDrvS7Helper(SiemensTarget targetPlc)
        {
            _targetPlc = targetPlc;
            _comDrvS7Instance = new ComDrvS7V6("<COMDRVS7_LICENSE_KEY>", true, false);
            _comDrvS7Instance.MPI6_ActivateSerialOnly("<COMDRVS7_SERIAL_KEY>");
        }

        public bool Connect(PlcConnectionSettings plcConnectionSettings)
        {
            bool connectedToPlc = false;
            // Reset first so that a target outside the switch returns false with this still at 0.
            ComDrvS7Error = 0;
            switch (_targetPlc)
            {
                case SiemensTarget.LOGO:
                    connectedToPlc = _comDrvS7Instance.MPI6_OpenTcpIp_LogoExt(plcConnectionSettings.IpAddress, plcConnectionSettings.IpAddressOfNetworkAdapter, out ComDrvS7Error);
                    break;
                case SiemensTarget.S7_1200:
                    connectedToPlc = _comDrvS7Instance.MPI6_OpenTcpIp_S71200Ext(plcConnectionSettings.IpAddress, plcConnectionSettings.IpAddressOfNetworkAdapter, out ComDrvS7Error);
                    break;
                case SiemensTarget.S7_1500:
                    connectedToPlc = _comDrvS7Instance.MPI6_OpenTcpIp_S71500Ext(plcConnectionSettings.IpAddress, plcConnectionSettings.IpAddressOfNetworkAdapter, out ComDrvS7Error);
                    break;
                case SiemensTarget.S7_300_400:
                    // Only this family passes Rack and Slot from the settings.
                    connectedToPlc = _comDrvS7Instance.MPI6_OpenTcpIpExt_3(plcConnectionSettings.IpAddress, plcConnectionSettings.Slot, plcConnectionSettings.Rack, 102, plcConnectionSettings.IpAddressOfNetworkAdapter, out ComDrvS7Error);
                    break;
                case SiemensTarget.S7_200:
                    // S7-200 does not have S7 support -> use TCP LOGO! connection instead
                    connectedToPlc = _comDrvS7Instance.MPI6_OpenTcpIp_LogoExt(plcConnectionSettings.IpAddress, plcConnectionSettings.IpAddressOfNetworkAdapter, out ComDrvS7Error);
                    break;
            }

            // If open connection was not successful, no need to progress
            if (!connectedToPlc)
            {
                return false;
            }

            // Effectively connects to S7 PLC
            return _comDrvS7Instance.MPI6_ConnectToPLC(0, out ComDrvS7Error);
        }

        public bool CloseConnection()
        {
            return _comDrvS7Instance.MPI6_CloseCommunication(out ComDrvS7Error);
        }

        public string GetComDrvS7ErrorString()
        {
            string errorString;
            // Picks German text when the installed UI culture's English name starts with "German",
            // for example "German (Germany)". Every other culture gets English.
            if (CultureInfo.InstalledUICulture.EnglishName.StartsWith("German"))
            {
                _comDrvS7Instance.MPI6_GetDLLError(out errorString, ComDrvS7Error);
            }
            else
            {
                _comDrvS7Instance.MPI6_GetDLLErrorEng(out errorString, ComDrvS7Error);
            }

            return $"ComDrvS7 Error #{ComDrvS7Error}:{errorString}";
        }

        public bool ReadDiscreteOutputs(IoSettings io, ComDrvS7Area area, bool[] values)
        {
            byte[] bytes;
            // Reads DOByteCount bytes. The values array must not hold more than DOByteCount * 8
            // entries, or bytes[byteIndex] runs past the end. For example, index 10 maps to byte
            // 1, bit 2.
            if (!_comDrvS7Instance.MPI6_ReadByte((byte)area, (ushort)io.DOStartAddress, out bytes, (ushort)io.DOByteCount, 0, out ComDrvS7Error))
            {
                return false;
            }

            for (int i = 0; i < values.Length; i++)
            {
                int byteIndex = i / 8;
                int bitNumber = i % 8;
                values[i] = BitHelper.GetBit(bytes[byteIndex], bitNumber);
            }

            return true;
        }

        public bool ReadAnalogOutputs(IoSettings io, ComDrvS7Area area, short[] values)
        {
            byte[] bytes;
            // Each analog word takes two bytes, so an AOCount of 3 reads 6 bytes.
            var readCount = (ushort)(io.AOCount * 2);
            if (!_comDrvS7Instance.MPI6_ReadByte((byte)area, (ushort)io.AOStartAddress, out bytes, readCount, 0, out ComDrvS7Error))
            {
                return false;
            }

            var twoBytes = new byte[2];
            for (int i = 0; i < values.Length; i++)
            {
                // Swaps the bytes of each word. The received pair 0x01, 0x02 becomes 0x02, 0x01,
                // which ToInt16 reads as 0x0102 = 258 on a little-endian machine.
                twoBytes[0] = bytes[i * 2 + 1]; // Byte order of words
                twoBytes[1] = bytes[i * 2];     // Byte order of words
                values[i] = BitConverter.ToInt16(twoBytes, 0);
            }

            return true;
        }

        public bool ReadAnalogOutputs(IoSettings io, ComDrvS7Area area, int[] values)
        {
            uint[] dWords;
            // This overload counts in double words, not bytes, and swaps no bytes itself.
            var readCount = (ushort)io.AOCount;
            if (!_comDrvS7Instance.MPI6_ReadDword((byte)area, (ushort)io.AOStartAddress, out dWords, readCount, 0, out ComDrvS7Error))
            {
                return false;
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Reinterprets the unsigned bits as signed, so 0xFFFFFFFF becomes -1.
                var bytes = BitConverter.GetBytes(dWords[i]);
                values[i] = BitConverter.ToInt32(value: bytes, startIndex: 0);
            }

            return true;
        }

        public bool WriteDiscreteInputs(IoSettings io, ComDrvS7Area area, bool[] values)
        {
            // The buffer starts zeroed, so bits beyond values.Length are sent as 0. For example,
            // values[9] set to true sets bit 1 of bytes[1].
            var bytes = new byte[io.DIByteCount];
            for (int i = 0; i < values.Length; i++)
            {
                int byteIndex = i / 8;
                int bitNumber = i % 8;
                if (values[i])
                {
                    BitHelper.SetBit(ref bytes[byteIndex], bitNumber);
                }
                else
                {
                    BitHelper.ClearBit(ref bytes[byteIndex], bitNumber);
                }
            }

            return _comDrvS7Instance.MPI6_WriteByte((byte)area, (ushort)io.DIStartAddress, bytes, (ushort)io.DIByteCount, 0, out ComDrvS7Error);
        }

        public bool WriteAnalogInputs(IoSettings io, ComDrvS7Area area, short[] values)
        {
            // The buffer holds AICount * 2 bytes, so a values array longer than AICount overruns
            // it.
            ushort writeCount = (ushort)(io.AICount * 2);
            var bytes = new byte[writeCount];

            for (int i = 0; i < values.Length; i++)
            {
                var word = BitConverter.GetBytes(values[i]);
                // Mirrors the read: the high byte goes first, so 258 (0x0102) is stored as 0x01,
                // 0x02.
                bytes[i * 2] = word[1];     // Byte order of words
                bytes[i * 2 + 1] = word[0]; // Byte order of words
            }

            return _comDrvS7Instance.MPI6_WriteByte((byte)area, (ushort)io.AIStartAddress, bytes, writeCount, 0, out ComDrvS7Error);
        }

        public bool WriteAnalogInputs(IoSettings io, ComDrvS7Area area, int[] values)
        {
            var writeCount = (ushort)io.AICount;
            var dWords = new uint[values.Length];

            for (int i = 0; i < dWords.Length; i++)
            {
                var bytes = BitConverter.GetBytes(values[i]);
                dWords[i] = BitConverter.ToUInt32(bytes, 0);
            }

            return _comDrvS7Instance.MPI6_WriteDword((byte)area, (ushort)io.AIStartAddress, dWords, writeCount, 0, out ComDrvS7Error);
        }

        public void Dispose()
        {
            // The class does not declare IDisposable, so callers must call this method explicitly.
            _comDrvS7Instance.Dispose();
        }
    }
}
