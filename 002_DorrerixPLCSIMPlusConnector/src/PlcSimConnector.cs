/*
 * Attaches to a running simulator process by its process id and finds its input and output image
 * buffers by scanning the process's committed read-write memory with Windows kernel32 calls.
 * Connect clears the found addresses, then picks one of three search routines by CPU type and
 * version flag. Each routine walks memory regions with VirtualQueryEx, reads them in 8 MiB chunks,
 * matches byte signatures with SearchBytePattern, and confirms a candidate by writing a test value
 * and reading it back. Once both addresses are set, IsConnected becomes true, and ReadOutputBytes
 * and WriteInputBytes turn 0-based byte offsets into target addresses through a lazily opened
 * shared read-write handle. Disconnect, which also runs when the process exits, clears the
 * addresses and closes that handle.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dorrerix.PLCSIMPlusConnector
{
    ///<summary>
    /// Main class for PLCSimConnector
    /// Version 1.1.0.0
    ///  23.10.2020 Add SearchForInputAndOutputS71200 creates IsConnected Event
    ///  20.02.2022 Support CPU 1200 F and CPU 1200 G2
    ///</summary>
    public class PlcSimConnector : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the object to its unconnected state. Both base addresses go to 0, which the
        /// search routines require before they accept a candidate. The IsConnected setter raises
        /// its events only if the flag was true. The shared handle is closed and zeroed, so the
        /// next ReadAddress or WriteAddress opens a fresh one. Always returns Ok, so calling it
        /// twice does no harm.
        /// </summary>
        public ConnectorResult Disconnect()
        {
            InputsStartAddr = 0;
            OutputsStartAddr = 0;
            IsConnected = false;
            CloseProcessForReadWrite();
            return ConnectorResult.Ok;
        }

        /// <summary>
        /// Hooked to the target process's Exited event in Connect. .NET raises Exited on a
        /// thread-pool thread when no synchronizing object is set, so ConnectedChanged and
        /// PropertyChanged handlers reached through Disconnect can run off the thread that called
        /// Connect.
        /// </summary>
        private void _plcSimProcess_Exited(object sender, EventArgs e)
        {
            Disconnect();
        }
        /// <summary>
        /// Raised by the IsConnected setter only when the value actually changes, and always before
        /// PropertyChanged.
        /// </summary>
        public event PlcSimConnector.ConnectedChangedEventHandler ConnectedChanged;
        
        public delegate void ConnectedChangedEventHandler(object sender, ConnectedEventArgs e);
        
        /// <summary>
        /// Highest byte offset accepted by ReadOutputBytes and WriteInputBytes; offsets 0 to 63
        /// give a 64-byte window in each direction.
        /// </summary>
        public const int MaxEAAddress = 64 - 1; 
        /// <summary>
        /// Eight-byte signature that SearchForInputAndOutputS71200 looks for; a hit marks a
        /// candidate input image, which WriteTest then checks.
        /// </summary>
        private byte[] InputSignaturArray = { 161, 101, 217, 146, 88, 190, 68, 1 };
        /// <summary>
        /// Eight-byte signature searched in the first pass of SearchForInputAndOutputS71500, which
        /// locates the output image.
        /// </summary>
        private byte[] OutputSignaturArray = { 18, 35, 84, 134, 166, 201, 209, 245 };

        private const ulong
        InputSignatur = 91407180084372897;
        private const ulong
        OutputSignatur = 17713160526480286482;


        private Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// Name of a file that Connect requires beside the executing assembly. If the assembly's
        /// directory is known and the file is absent, Connect returns PlcSimAccessError before it
        /// opens any process.
        /// </summary>
        private string _myFile = "dorrerix.systemio.info";
        private string _plcsim = "Siemens.Simatic.PlcSim.VplcHost";
        private string _plcsimV20OrHigher = "Siemens.Simatic.PlcSim.VplcHost64";
        /// <summary>
        /// Log writes only when this directory already exists and never creates it, so logging is
        /// off unless the directory is made by hand.
        /// </summary>
        private string _logDir = "c:\\plcsimconnectlog";




        /// <summary>
        /// Offset from a candidate input image at which SearchForInputAndOutputS71500 writes
        /// WritePibTestValue.
        /// </summary>
        private const ushort
        WritePibTestPIBAddress = 512;

        /// <summary>
        /// Offset from OutputsStartAddr at which that search reads back, expecting the test value
        /// to appear there after the write.
        /// </summary>
        private const ushort
        WritePibTestABAddress = 512;


        /// <summary>
        /// Byte written in the confirmation writes of both 1500 searches; a candidate counts only
        /// if this exact value shows up at the read-back address.
        /// </summary>
        private const byte WritePibTestValue = 205;

        #region TIA PORTAL V20 and PLCSim
        /// <summary>
        /// Signature for the first pass of SearchForInputAndOutputS71500_TiaV20WithPiSearch. The
        /// same eight bytes must also be found again at an address derived from a header, or the
        /// hit is rejected.
        /// </summary>
        private byte[]
        _outputSignaturArrayTiaV20S71500 = { 221, 170, 170, 170, 170, 170, 170, 170 };

        /// <summary>
        /// Signature searched in the second pass of the same routine to find input image
        /// candidates.
        /// </summary>
        private byte[]
        _peripheryInputSignaturArrayTiaV20S71500 = { 17, 221, 34, 221, 51, 221, 68, 221 };

        /// <summary>
        /// Distance from an output signature hit back to the start of the output image:
        /// OutputsStartAddr = hit - this value.
        /// </summary>
        public int
        OutputsPatternStartAddressS71500_TiaV20 = 32760;

        /// <summary>
        /// Distance from an input signature hit back to the candidate input image start in the
        /// second pass: InputsStartAddr = hit - this value.
        /// </summary>
        public int
        PeripheryInputsPatternStartAddressS71500_TiaV20 = 32760;

        /// <summary>
        /// Offset added both to a candidate input image and to foundAdrStart. The second pass
        /// writes its test byte at the first address and reads it back at the second.
        /// </summary>
        public ulong
        PeripheryInputTestPatternStartAddressS71500_TiaV20 = 32752;
        #endregion
        #region TIA PORTAL V 19 and PLCSim(Advanced) 
        /// <summary>
        /// Subtracted from the input hit after SearchForInputAndOutputS71200 succeeds; also used to
        /// locate the region handed to WriteTest. Example: a hit at 0x10003F8 with the value 1016
        /// (0x3F8) gives an input start of 0x1000000.
        /// </summary>
        public ulong
        InputsPatternStartAddressS71200 = 1016;

        /// <summary>
        /// Subtracted from OutputsStartAddr after that search. Outputs are first set 1024 bytes
        /// after the input hit, so the example above ends at 0x1000400.
        /// </summary>
        public ulong
        OutputsPatternStartAddressS71200 = 1016;

        public int
        OutputSynchronizeByteAddressS71200 = 511;

        public int
        OutputSynchronizeByteAddressS71500 = 511;

        public int
        InputSynchronizeByteAddressS71200 = 511;

        public int
        InputSynchronizeByteAddressS71500 = 511;

        public byte
        OutputSynchronizeByteValue;

        public byte
        InputSynchronizeByteValue = 52;

        public int
        NumberOfOutputsInBytesS71200 = 512;
        public int
        NumberOfInputsInBytesS71200 = 512;

        public int
        InputsPatternStartAddressS71500 = 1016;

        /// <summary>
        /// Used by SearchForInputAndOutputS71500 as the distance from the output signature hit back
        /// to the output image start.
        /// </summary>
        public int
        OutputsPatternStartAddressS71500 = 1016;

        public int
        NumberOfOutputsInBytesS71500 = 512;
        public int
        NumberOfInputsInBytesS71500 = 512;
        #endregion

        /// <summary>
        /// Address in the target process of input byte 0. A value of 0 means not found, and every
        /// search routine takes a candidate only while it is 0.
        /// </summary>
        public ulong
        InputsStartAddr { get; set; }

        /// <summary>
        /// Address in the target process of output byte 0, with the same meaning for 0.
        /// </summary>
        public ulong
        OutputsStartAddr { get; set; }

        /// <summary>
        /// Setting the current value does nothing. A change raises ConnectedChanged with the new
        /// value and then PropertyChanged for IsConnected. ReadAddress and WriteAddress refuse to
        /// work while the flag is false.
        /// </summary>
        public bool
        IsConnected
        {
            get => _isConnected;
            set
            {
                if (value.Equals(_isConnected))
                    return;

                _isConnected = value;
                this.ConnectedChanged?.Invoke(this, new ConnectedEventArgs() { IsConnected = _isConnected });
                this.OnPropertyChanged("IsConnected");
            }
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool ReadProcessMemory(
          IntPtr hProcess,
          IntPtr lpBaseAddress,
          [Out]
      byte[] lpBuffer,
          int dwSize,
          out int lpNumberOfBytesRead);

        [DllImport("kernel32.dll")]
        public static extern int WriteProcessMemory(
          IntPtr hProcess,
          IntPtr lpBaseAddress,
          [In] [Out] byte[] buffer,
          uint size,
          out IntPtr lpNumberOfBytesWritten);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        /// <summary>
        /// Windows SYSTEM_INFO, filled by GetSystemInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemInfo
        {
            public ushort processorArchitecture;
            public ushort reserved;
            public uint pageSize;
            public IntPtr minimumApplicationAddress;
            public IntPtr maximumApplicationAddress;
            public IntPtr activeProcessorMask;
            public uint numberOfProcessors;
            public uint processorType;
            public uint allocationGranularity;
            public ushort processorLevel;
            public ushort processorRevision;
        }

        /// <summary>
        /// Windows MEMORY_BASIC_INFORMATION in its 28-byte form, filled by VirtualQueryEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORY_BASIC_INFORMATION
        {
            public int BaseAddress;
            public int AllocationBase;
            public int AllocationProtect;
            /// <summary>
            /// RegionSize drives both the chunked read loop and the step to the next region. The
            /// searches replace a 0 with 1 so the walk still moves forward.
            /// </summary>
            public int RegionSize;
            public int State;
            public int Protect;
            public int lType;
        }

        [DllImport("kernel32.dll")]
        private static extern void GetSystemInfo(out SystemInfo lpSystemInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Int32 VirtualQueryEx(IntPtr hProcess, IntPtr lpAddress, out MEMORY_BASIC_INFORMATION lpBuffer, uint dwLength);

        [DllImport("kernel32.dll")]
        public static extern int CloseHandle(IntPtr hObject);

        /// <summary>
        /// The searches scan a region only when Protect equals PageReadwrite exactly, State equals
        /// MemCommit, and lType is one of the three type values. A region whose protection has
        /// extra bits set does not compare equal and is skipped.
        /// </summary>
        private const int
        ProcessQueryInformation = 1024;

        private const int
        MemCommit = 4096;

        private const int
        PageReadwrite = 4;

        private const int
        ProcessWmRead = 16;

        private const int
        ProcessWmWrite = 32;

        private const int
        TypeMemPrivate = 131072;

        private const int
        TypeMemImage = 16777216;

        private const int
        TypeMemMapped = 262144;

        /// <summary>
        /// Target process set by Connect; its Id is read each time a handle is opened.
        /// </summary>
        private Process _plcSimProcess;
        private bool _isConnected;
        /// <summary>
        /// Shared handle for ReadAddress, WriteAddress and WriteTest. OpenProcessForReadWrite opens
        /// it lazily and CloseProcessForReadWrite zeroes it; IntPtr.Zero means no handle is open.
        /// </summary>
        private IntPtr _processHandleReadWrite;
        /// <summary>
        /// Record the version flag and CPU type from the last Connect call.
        /// </summary>
        private bool _isTiaVersion20OrHigher;
        private PlcSimType _plcSimType;
        /// <summary>
        /// Checks whether a candidate region keeps written values. It saves 8 bytes at adr, writes
        /// 8 zeros through the shared handle, waits, reads the bytes back, then writes the saved
        /// bytes back. Returns true only when all 8 read-back bytes are still 0; any nonzero byte
        /// means the memory did not keep the zeros, and the result is false. It opens and then
        /// closes the shared handle itself, so a handle open before the call is closed afterwards.
        /// </summary>
        protected bool WriteTest(IntPtr processHandle, ulong adr)
        {
            int read;
            byte[] _test = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            byte[] _originalValues = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            string sadr = String.Format("{0:X}", adr);
            bool isSameValue = false;
            // The original bytes are read through the caller's handle, so that handle needs read
            // access.
            ReadProcessMemory(processHandle, (IntPtr)adr, _originalValues, 8, out read);
            OpenProcessForReadWrite();

            IntPtr _bytesWritten;
            WriteProcessMemory(_processHandleReadWrite, (IntPtr)adr, _test, 8, out _bytesWritten);
            // The 200 ms pause gives the target time to change the region before it is read again;
            // without it the read-back would follow the write at once.
            System.Threading.Thread.Sleep(200);
            ReadProcessMemory(processHandle, (IntPtr)adr, _test, 8, out read);

            for (int i = 0; i < 8; i++)
            {
                if (_test[i] != 0)
                {
                    isSameValue = true;
                    break;
                }
            }
            // The saved bytes are restored whether the test passed or failed.
            WriteProcessMemory(_processHandleReadWrite, (IntPtr)adr, _originalValues, 8, out _bytesWritten);
            CloseProcessForReadWrite();

            if (isSameValue)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Scans memory from procMinAddressStartAddress, or from the lowest application address if
        /// that value lies outside the application range, for InputSignaturArray. The first hit
        /// whose region passes WriteTest sets InputsStartAddr to the hit and OutputsStartAddr to
        /// hit + 1024; both are then moved back by their pattern offsets. The walk stops on
        /// success, at the end of the range, or when timeoutInMs has elapsed. The result code
        /// reports which address is still 0.
        /// </summary>
        protected ConnectorResult SearchForInputAndOutputS71200(uint timeoutInMs, ulong procMinAddressStartAddress)
        {
            SystemInfo sysinfo;
            GetSystemInfo(out sysinfo);

            // addr is the query position passed to VirtualQueryEx; lastAdr holds the same position
            // as a number for the loop bound and the arithmetic.
            IntPtr addr = sysinfo.minimumApplicationAddress;
            IntPtr procMaxAddress = sysinfo.maximumApplicationAddress;
            ulong lastAdr = (ulong)(long)sysinfo.minimumApplicationAddress;
            ulong lastProcMaxAdr = (ulong)(long)sysinfo.maximumApplicationAddress;
            IntPtr processHandle;

            //we need to find a target-dependend value because for large address 
            //searching need several minutes
            if (procMinAddressStartAddress > lastAdr && lastProcMaxAdr > procMinAddressStartAddress)
            {
                lastAdr = procMinAddressStartAddress;
                addr = (IntPtr)lastAdr;
            }
            Process plcSimProcess = this._plcSimProcess;
            // VirtualQueryEx needs the query access.
            processHandle = PlcSimConnector.OpenProcess(ProcessQueryInformation | ProcessWmRead | ProcessWmWrite, false, plcSimProcess.Id);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Size of each ReadProcessMemory call. A larger region is read in several chunks that
            // overlap by the pattern length minus one.
            const int szBuf = 8 * 1024 * 1024;
            while (lastAdr < lastProcMaxAdr)
            {
                // The timeout is checked once per region and again after each chunk, so it can be
                // overrun by up to one chunk read plus its pattern search.
                if (sw.ElapsedMilliseconds > timeoutInMs)
                {
                    break;
                }
                MEMORY_BASIC_INFORMATION memInfo;
                // The 28-byte length matches the Int32 layout of MEMORY_BASIC_INFORMATION declared
                // above.
                PlcSimConnector.VirtualQueryEx(processHandle, addr, out memInfo, 28U);

                // Only committed, read-write regions of image, mapped or private type are scanned.
                if ((int)memInfo.Protect == PageReadwrite && (int)memInfo.State == MemCommit &&
                ((int)memInfo.lType == TypeMemImage || (int)memInfo.lType == TypeMemMapped || (int)memInfo.lType == TypeMemPrivate))
                {
                    // A new 8 MiB buffer is allocated for each matching region; if the allocation
                    // throws, the search returns AllocBufferError at once.
                    byte[] _buf = null;
                    try
                    {
                        _buf = new byte[szBuf];
                    }
                    catch (Exception ex)
                    {
                        return ConnectorResult.AllocBufferError;
                    }
                    int read = 0;
                    int memoryScaned = 0;
                    ulong adr;
                    // memoryScaned is the offset within the region of the next read and grows by
                    // the number of bytes actually read.
                    while (memoryScaned < memInfo.RegionSize)
                    {
                        // Steps back 7 bytes before each chunk after the first, so an 8-byte
                        // signature split across two chunks is still seen whole. Example: in a 20
                        // MiB region, the first read covers bytes 0 to 8388607 and the second
                        // starts at 8388601.
                        if (memoryScaned > 7)
                        {
                            memoryScaned = memoryScaned - 7; ;
                        }
                        // When the rest of the region fits in the buffer, only RegionSize -
                        // memoryScaned bytes are requested, so the read stays inside the region.
                        if (memoryScaned + szBuf >= memInfo.RegionSize)
                        {
                            // adr is the target address of _buf[0], so a hit at buffer index i
                            // lies at adr + i.
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, memInfo.RegionSize - memoryScaned, out read);
                            memoryScaned += read;
                        }
                        else
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, szBuf, out read);
                            memoryScaned += read;
                        }
                        if (sw.ElapsedMilliseconds > timeoutInMs)
                        {
                            break;
                        }

                        List<UInt64>
                        byteAddr = SearchBytePattern(InputSignaturArray, _buf);
                        if (byteAddr != null && byteAddr.Count > 0)
                        {

                            for (int i = 0; i < byteAddr.Count; i++)
                            {
                                ulong foundAdr = (adr + byteAddr[i]);
                                // Candidates are taken only while no input address is set, so the
                                // first confirmed hit wins.
                                if (InputsStartAddr == 0)
                                {
                                    // WriteTest runs on the presumed start of the input image, the
                                    // hit minus InputsPatternStartAddressS71200, not on the
                                    // signature itself.
                                    if (this.WriteTest(processHandle, foundAdr - InputsPatternStartAddressS71200))
                                    {
                                        InputsStartAddr = foundAdr;
                                        // The output image is taken to lie 1024 bytes after the
                                        // input signature hit; no separate search is made for it.
                                        OutputsStartAddr = InputsStartAddr + 1024;
                                        break;
                                    }
                                    InputsStartAddr = 0;
                                }
                            }
                        }
                        // Leaves the chunk loop once both addresses are set; the region loop below
                        // applies the pattern-offset correction and stops.
                        if (InputsStartAddr != 0 && OutputsStartAddr != 0)
                        {
                            break;
                        }
                    }
                }
                // A zero RegionSize is replaced by 1, so lastAdr still advances and the walk
                // cannot stay on one address.
                if (memInfo.RegionSize == 0)
                {
                    memInfo.RegionSize = 1;
                }
                lastAdr += (ulong)memInfo.RegionSize;
                addr = (IntPtr)lastAdr;
                if (InputsStartAddr != 0 && OutputsStartAddr != 0)
                {
                    //because we found appropriate pattern the addr for inputs and outputs must be correct
                    if (InputsPatternStartAddressS71200 > 0 && InputsStartAddr > InputsPatternStartAddressS71200)
                    {
                        InputsStartAddr -= InputsPatternStartAddressS71200;
                    }
                    if (OutputsPatternStartAddressS71200 > 0 && OutputsStartAddr > OutputsPatternStartAddressS71200)
                    {
                        OutputsStartAddr -= OutputsPatternStartAddressS71200;
                    }
                    break;
                }
            }
            // Closes the search handle only; the shared read-write handle is separate and
            // WriteTest has already closed it.
            CloseHandle(processHandle);
            // Here OutputsStartAddr is set only together with InputsStartAddr, so a failed search
            // ends in DontFindInputAndOutput.
            if (InputsStartAddr == 0 && OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInputAndOutput;
            }
            else if (InputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInput;
            }
            else if (OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindOutput;
            }
            // Raises ConnectedChanged and PropertyChanged if the object was not already marked
            // connected.
            this.IsConnected = true;
            return ConnectorResult.Ok;
        }
        /// <summary>
        /// Two-pass search. Pass one finds OutputSignaturArray and sets OutputsStartAddr to the hit
        /// minus OutputsPatternStartAddressS71500. It accepts that address only if the byte just
        /// before it is 8, and keeps the 4 bytes 8 before it as a new pattern. Pass two, run only
        /// if outputs were found, searches for those 4 bytes and takes the address 8 past each hit
        /// as a candidate input image. It writes WritePibTestValue there and accepts the candidate
        /// when the value appears at OutputsStartAddr + WritePibTestABAddress.
        /// </summary>
        protected ConnectorResult SearchForInputAndOutputS71500(uint timeoutInMs, ulong procMinAddressStartAddress)
        {
            SystemInfo sysinfo;
            GetSystemInfo(out sysinfo);

            IntPtr addr = sysinfo.minimumApplicationAddress;
            IntPtr procMaxAddress = sysinfo.maximumApplicationAddress;
            ulong lastAdr = (ulong)(long)sysinfo.minimumApplicationAddress;
            ulong lastProcMaxAdr = (ulong)(long)sysinfo.maximumApplicationAddress;
            IntPtr processHandle;

            //we need to find a target-dependend value because for large address 
            //searching need minutes
            if (procMinAddressStartAddress > lastAdr && lastProcMaxAdr > procMinAddressStartAddress)
            {
                lastAdr = procMinAddressStartAddress;
                addr = (IntPtr)procMinAddressStartAddress;
            }

            Process plcSimProcess = this._plcSimProcess;
            // The value 1080 is ProcessQueryInformation | ProcessWmRead | ProcessWmWrite plus 8,
            // the PROCESS_VM_OPERATION bit. The second pass also writes through this handle, and
            // WriteProcessMemory needs write and operation access.
            processHandle = PlcSimConnector.OpenProcess(1080, false, plcSimProcess.Id);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            const int szBuf = 8 * 1024 * 1024;
            // Carries the 4-byte pattern from pass one to pass two; it is filled only when an
            // output candidate passes the header check.
            byte[] _tmpOut = new byte[4];
            while (lastAdr < lastProcMaxAdr)
            {
                if (sw.ElapsedMilliseconds > timeoutInMs)
                {
                    break;
                }
                MEMORY_BASIC_INFORMATION memInfo;
                PlcSimConnector.VirtualQueryEx(processHandle, addr, out memInfo, 28U);

                if ((int)memInfo.Protect == PageReadwrite && (int)memInfo.State == MemCommit &&
                ((int)memInfo.lType == TypeMemImage || (int)memInfo.lType == TypeMemMapped || (int)memInfo.lType == TypeMemPrivate))
                {
                    byte[] _buf = null;
                    try
                    {
                        _buf = new byte[szBuf];
                    }
                    catch (Exception ex)
                    {
                        return ConnectorResult.AllocBufferError;
                    }
                    int read = 0;
                    int memoryScaned = 0;
                    ulong adr;
                    while (memoryScaned < memInfo.RegionSize)
                    {
                        if (memoryScaned > 7)
                        {
                            memoryScaned = memoryScaned - 7; ;
                        }
                        if (memoryScaned + szBuf >= memInfo.RegionSize)
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, memInfo.RegionSize - memoryScaned, out read);
                            memoryScaned += read;
                        }
                        else
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, szBuf, out read);
                            memoryScaned += read;
                        }
                        if (sw.ElapsedMilliseconds > timeoutInMs)
                        {
                            break;
                        }
                        List<UInt64>
                        byteAddr = SearchBytePattern(OutputSignaturArray, _buf);
                        byte[] _tmpOutPattern = new byte[8];
                        if (byteAddr != null && byteAddr.Count > 0)
                        {

                            for (int i = 0; i < byteAddr.Count; i++)
                            {
                                ulong foundAdr = (adr + byteAddr[i]);
                                // Only the first hit that passes the check is kept; a rejected
                                // candidate resets OutputsStartAddr to 0, so the next hit can be
                                // tried.
                                if (OutputsStartAddr == 0)
                                {
                                    OutputsStartAddr = foundAdr;
                                    OutputsStartAddr -= (ulong)OutputsPatternStartAddressS71500;
                                    int read1 = 0;
                                    // Reads the 8 bytes just before the presumed output image
                                    // start.
                                    PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)((long)OutputsStartAddr - 8), _tmpOutPattern, 8, out read1);
                                    // Requires a full 8-byte read and requires the last of those
                                    // bytes, at OutputsStartAddr - 1, to be 8.
                                    if (read1 == 8 && _tmpOutPattern[7] == 8)
                                    {
                                        // The bytes at OutputsStartAddr - 8 to - 5 become the
                                        // search pattern of pass two.
                                        for (int p = 0; p < 4; p++)
                                        {
                                            _tmpOut[p] = _tmpOutPattern[p];
                                        }
                                    }
                                    else
                                    {
                                        OutputsStartAddr = 0;
                                    }
                                }
                                if (OutputsStartAddr != 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                if (memInfo.RegionSize == 0)
                {
                    memInfo.RegionSize = 1;
                }
                lastAdr += (ulong)memInfo.RegionSize;
                addr = (IntPtr)lastAdr;
                // The walk stops once outputs are found; later hits in the same region were
                // already ignored, because the assignment above requires OutputsStartAddr to be 0.
                if (OutputsStartAddr != 0)
                {
                    break;
                }
            }
            CloseHandle(processHandle);

            if (OutputsStartAddr != 0)
            {
                addr = sysinfo.minimumApplicationAddress;
                procMaxAddress = sysinfo.maximumApplicationAddress;
                lastAdr = (ulong)(long)sysinfo.minimumApplicationAddress;
                lastProcMaxAdr = (ulong)(long)sysinfo.maximumApplicationAddress;
                //we need to find a target-dependend value because for large address 
                //searching need several minutes
                if (procMinAddressStartAddress > lastAdr && lastProcMaxAdr > procMinAddressStartAddress)
                {
                    lastAdr = procMinAddressStartAddress;
                    addr = (IntPtr)(procMinAddressStartAddress);
                }
                plcSimProcess = this._plcSimProcess;
                // Pass two gets a fresh handle and stopwatch, so it gets the whole timeout again;
                // total time can reach about twice timeoutInMs.
                processHandle = PlcSimConnector.OpenProcess(1080, false, _plcSimProcess.Id);

                sw = new Stopwatch();
                sw.Start();
                while (lastAdr < lastProcMaxAdr)
                {
                    if (sw.ElapsedMilliseconds > timeoutInMs)
                    {
                        break;
                    }
                    MEMORY_BASIC_INFORMATION memInfo;
                    PlcSimConnector.VirtualQueryEx(processHandle, addr, out memInfo, 28U);
                    if ((int)memInfo.Protect == PageReadwrite && (int)memInfo.State == MemCommit &&
          ((int)memInfo.lType == TypeMemImage || (int)memInfo.lType == TypeMemMapped || (int)memInfo.lType == TypeMemPrivate))
                    {
                        byte[] _buf = null;
                        try
                        {
                            _buf = new byte[szBuf];
                        }
                        catch (Exception ex)
                        {
                            return ConnectorResult.AllocBufferError;
                        }
                        int read = 0; ;
                        int memoryScaned = 0;
                        while (memoryScaned < memInfo.RegionSize)
                        {
                            // The pattern here is 4 bytes long, so chunks overlap by 3 bytes
                            // instead of 7.
                            if (memoryScaned > 3)
                            {
                                memoryScaned = memoryScaned - 3; ;
                            }
                            ulong adr;
                            if (memoryScaned + szBuf >= memInfo.RegionSize)
                            {
                                adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                                PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, memInfo.RegionSize - memoryScaned, out read);
                                memoryScaned += read;
                            }
                            else
                            {
                                adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                                PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, szBuf, out read);
                                memoryScaned += read;
                            }
                            if (sw.ElapsedMilliseconds > timeoutInMs)
                            {
                                break;
                            }
                            List<UInt64>
                            byteAddrList = SearchBytePattern(_tmpOut, _buf);
                            byte[] _tmpInPattern = new byte[4];
                            byte[] _tmpInValue = new byte[4];
                            byte[] _tmpInValueorg = new byte[4];
                            if (byteAddrList != null && byteAddrList.Count > 0)
                            {

                                for (int i = 0; i < byteAddrList.Count; i++)
                                {
                                    ulong foundAdr = (adr + byteAddrList[i]);
                                    // The candidate input image starts 8 bytes after the hit,
                                    // matching the 8-byte gap between the pattern and
                                    // OutputsStartAddr in pass one.
                                    foundAdr += 8;
                                    int read1;
                                    // Saves the byte that the test write will overwrite; the test
                                    // is skipped for this hit if that byte cannot be read.
                                    PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)((long)foundAdr + WritePibTestPIBAddress), _tmpInValueorg, 1, out read1);
                                    if (read1 == 1)
                                    {
                                        _tmpInValue[0] = WritePibTestValue;
                                        IntPtr numberOfBytesWritten;
                                        int error = PlcSimConnector.WriteProcessMemory(processHandle,
                                            (IntPtr)((long)foundAdr + WritePibTestPIBAddress), _tmpInValue, 1U, out numberOfBytesWritten);
                                        if (error == 0)
                                        {
                                            GetLastError();
                                        }
                                        // Gives the target time to make the written value appear
                                        // at the output address, which is what confirms the
                                        // candidate.
                                        System.Threading.Thread.Sleep(10);
                                        PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)((long)OutputsStartAddr + WritePibTestABAddress),
                                            _tmpInPattern, 1, out read1);
                                        // A match means the byte written into the candidate showed
                                        // up in the output image, so the candidate is taken as the
                                        // input image. The test byte is then cleared to 0 rather
                                        // than set back to the saved value.
                                        if (read1 == 1 && _tmpInPattern[0] == WritePibTestValue)
                                        {
                                            InputsStartAddr = foundAdr;
                                            _tmpInValue[0] = 0;
                                            PlcSimConnector.WriteProcessMemory(processHandle,
                                                                     (IntPtr)((long)foundAdr + WritePibTestPIBAddress), _tmpInValue, 1U, out numberOfBytesWritten);
                                            // A failed clearing write ends the search with
                                            // WriteProcessMemoryError; the handle is closed first,
                                            // and InputsStartAddr stays set.
                                            if ((int)numberOfBytesWritten != 1)
                                            {
                                                CloseHandle(processHandle);
                                                return ConnectorResult.WriteProcessMemoryError;
                                            }
                                        }
                                        else
                                        {
                                            // On a mismatch the saved byte is written back and the
                                            // next hit is tried.
                                            _tmpInValue[0] = _tmpInValueorg[0];
                                            PlcSimConnector.WriteProcessMemory(processHandle,
                                                                     (IntPtr)((long)foundAdr + WritePibTestPIBAddress), _tmpInValue, 1U, out numberOfBytesWritten);
                                        }
                                    }
                                    if (InputsStartAddr != 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (InputsStartAddr != 0)
                            {
                                break;
                            }
                        }
                    }
                    if (memInfo.RegionSize == 0)
                    {
                        memInfo.RegionSize = 1;
                    }
                    lastAdr += (ulong)memInfo.RegionSize;
                    addr = (IntPtr)lastAdr;
                    if (InputsStartAddr != 0)
                    {
                        break;
                    }
                }
                CloseHandle(processHandle);
            }
            // If pass one failed, the result is DontFindInputAndOutput; if only pass two failed,
            // it is DontFindInput.
            if (InputsStartAddr == 0 && OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInputAndOutput;
            }
            else if (InputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInput;
            }
            else if (OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindOutput;
            }
            this.IsConnected = true;
            return ConnectorResult.Ok;
        }
        /// <summary>
        /// Search used for S71500 when the version flag is set. Pass one, starting at
        /// procMinAddressStartAddressSearchingPq, finds _outputSignaturArrayTiaV20S71500 and sets
        /// OutputsStartAddr to the hit minus OutputsPatternStartAddressS71500_TiaV20. It validates
        /// that address with two 8-byte headers before it, and the second header gives
        /// foundAdrStart. Pass two, starting at procMinAddressStartAddressSearchingPi, finds
        /// _peripheryInputSignaturArrayTiaV20S71500. It confirms an input candidate by a write that
        /// must show up at the same offset from foundAdrStart.
        /// </summary>
        protected ConnectorResult SearchForInputAndOutputS71500_TiaV20WithPiSearch(uint timeoutInMs,
           ulong procMinAddressStartAddressSearchingPq, ulong procMinAddressStartAddressSearchingPi)
        {
            SystemInfo sysinfo;
            GetSystemInfo(out sysinfo);

            IntPtr addr = sysinfo.minimumApplicationAddress;
            IntPtr procMaxAddress = sysinfo.maximumApplicationAddress;
            ulong lastAdr = (ulong)(long)sysinfo.minimumApplicationAddress;
            ulong lastProcMaxAdr = (ulong)(long)sysinfo.maximumApplicationAddress;
            IntPtr processHandle;

            //we need to find a target-dependend value because for large address 
            //searching need several minutes
            if (procMinAddressStartAddressSearchingPq > lastAdr && lastProcMaxAdr > procMinAddressStartAddressSearchingPq)
            {
                lastAdr = procMinAddressStartAddressSearchingPq;
                addr = (IntPtr)procMinAddressStartAddressSearchingPq;
            }

            Process plcSimProcess = this._plcSimProcess;
            // One handle serves both passes and is closed only at the end.
            processHandle = PlcSimConnector.OpenProcess(1080, false, plcSimProcess.Id);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            const int szBuf = 8 * 1024 * 1024;
            // Address found in pass one where a correct input candidate's test write must
            // reappear; it stays 0 if pass one fails.
            ulong foundAdrStart = 0;
            while (lastAdr < lastProcMaxAdr)
            {
                if (sw.ElapsedMilliseconds > timeoutInMs)
                {
                    break;
                }
                MEMORY_BASIC_INFORMATION memInfo;
                PlcSimConnector.VirtualQueryEx(processHandle, addr, out memInfo, 28U);

                if ((int)memInfo.Protect == PageReadwrite && (int)memInfo.State == MemCommit &&
                ((int)memInfo.lType == TypeMemImage || (int)memInfo.lType == TypeMemMapped || (int)memInfo.lType == TypeMemPrivate))
                {
                    byte[] _buf = null;
                    try
                    {
                        _buf = new byte[szBuf];
                    }
                    catch (Exception ex)
                    {
                        return ConnectorResult.AllocBufferError;
                    }
                    int read;
                    int memoryScaned = 0;
                    ulong adr;
                    while (memoryScaned < memInfo.RegionSize)
                    {
                        if (memoryScaned > 7)
                        {
                            memoryScaned = memoryScaned - 7; ;
                        }
                        if (memoryScaned + szBuf >= memInfo.RegionSize)
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, memInfo.RegionSize - memoryScaned, out read);
                            memoryScaned += read;
                        }
                        else
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, szBuf, out read);
                            memoryScaned += read;
                        }
                        if (sw.ElapsedMilliseconds > timeoutInMs)
                        {
                            break;
                        }
                        List<UInt64>
                        byteAddrList = SearchBytePattern(_outputSignaturArrayTiaV20S71500, _buf);
                        byte[] _tmpInPattern = new byte[8];
                        if (byteAddrList != null && byteAddrList.Count > 0)
                        {

                            for (int i = 0; i < byteAddrList.Count; i++)
                            {
                                ulong foundAdr = (adr + byteAddrList[i]);
                                if (OutputsStartAddr == 0)
                                {
                                    OutputsStartAddr = foundAdr;
                                    OutputsStartAddr -= (ulong)OutputsPatternStartAddressS71500_TiaV20;
                                    PlcSimConnector.ReadProcessMemory
                                    (processHandle, (IntPtr)((long)OutputsStartAddr - 8),
                                                                            _tmpInPattern, 8, out read);
                                    // The 8 bytes before the output start must hold a 32-bit
                                    // little-endian value in bytes 0 to 3, with bytes 4 to 7 zero
                                    // and byte 3 nonzero. Example: bytes 00 00 00 05 00 00 00 00
                                    // pass and give 0x05000000.
                                    if (read == 8 && _tmpInPattern[7] == 0 && _tmpInPattern[6] == 0 && _tmpInPattern[5] == 0 && _tmpInPattern[4] == 0 && _tmpInPattern[3] > 0)
                                    {
                                        ulong howManyOutputsInBytes = GetDWordFomBytes(_tmpInPattern[3], _tmpInPattern[2], _tmpInPattern[1], _tmpInPattern[0]);
                                        // That value plus OutputsPatternStartAddressS71500_TiaV20
                                        // is used as an absolute address, where the same 8-byte
                                        // output signature must be found again; any mismatching
                                        // byte rejects the candidate.
                                        ulong imageStartAddress = howManyOutputsInBytes + (ulong)OutputsPatternStartAddressS71500_TiaV20;
                                        PlcSimConnector.ReadProcessMemory
                                        (processHandle, (IntPtr)((long)imageStartAddress),
                                        _tmpInPattern, 8, out read);
                                        if (read == 8)
                                        {
                                            for (int t = 0; t < 8; t++)
                                            {
                                                if (_tmpInPattern[t] != _outputSignaturArrayTiaV20S71500[t])
                                                {
                                                    OutputsStartAddr = 0;
                                                    break;
                                                }
                                            }
                                        }
                                        // The 8 bytes at OutputsStartAddr - 16 must have the same
                                        // shape; their value becomes foundAdrStart, otherwise the
                                        // candidate is rejected.
                                        PlcSimConnector.ReadProcessMemory
                                        (processHandle, (IntPtr)((long)OutputsStartAddr - 16),
                                                                        _tmpInPattern, 8, out read);
                                        if (read == 8 && _tmpInPattern[7] == 0 && _tmpInPattern[6] == 0 && _tmpInPattern[5] == 0 && _tmpInPattern[4] == 0 && _tmpInPattern[3] > 0)
                                        {
                                            foundAdrStart = GetDWordFomBytes(_tmpInPattern[3], _tmpInPattern[2], _tmpInPattern[1], _tmpInPattern[0]);
                                        }
                                        else
                                        {
                                            OutputsStartAddr = 0;
                                        }
                                    }
                                    else
                                    {
                                        OutputsStartAddr = 0;
                                    }
                                }
                                // Pass one ends only when both OutputsStartAddr and foundAdrStart
                                // are nonzero; the same test ends the chunk and region loops
                                // below.
                                if (OutputsStartAddr != 0 && foundAdrStart != 0)
                                {
                                    break;
                                }
                            }
                        }
                        if (OutputsStartAddr != 0 && foundAdrStart != 0)
                        {
                            break;
                        }
                    }
                }
                if (OutputsStartAddr != 0 && foundAdrStart != 0)
                {
                    break;
                }
                if (memInfo.RegionSize == 0)
                {
                    memInfo.RegionSize = 1;
                }
                lastAdr += (ulong)memInfo.RegionSize;
                addr = (IntPtr)lastAdr;
            }
            // Pass two restarts the clock and the address walk but reuses the open handle; it runs
            // whether or not pass one succeeded.
            sw = new Stopwatch();
            sw.Start();
            addr = sysinfo.minimumApplicationAddress;
            procMaxAddress = sysinfo.maximumApplicationAddress;
            lastAdr = (ulong)(long)sysinfo.minimumApplicationAddress;
            lastProcMaxAdr = (ulong)(long)sysinfo.maximumApplicationAddress;
            //we need to find a target-dependend value because for large address 
            //searching need several minutes
            if (procMinAddressStartAddressSearchingPi > lastAdr && lastProcMaxAdr > procMinAddressStartAddressSearchingPi)
            {
                lastAdr = procMinAddressStartAddressSearchingPi;
                addr = (IntPtr)(procMinAddressStartAddressSearchingPi);
            }
            while (lastAdr < lastProcMaxAdr)
            {
                if (sw.ElapsedMilliseconds > timeoutInMs)
                {
                    break;
                }
                MEMORY_BASIC_INFORMATION memInfo;
                PlcSimConnector.VirtualQueryEx(processHandle, addr, out memInfo, 28U);
                if ((int)memInfo.Protect == PageReadwrite && (int)memInfo.State == MemCommit &&
      ((int)memInfo.lType == TypeMemImage || (int)memInfo.lType == TypeMemMapped || (int)memInfo.lType == TypeMemPrivate))
                {
                    byte[] _buf = null;
                    try
                    {
                        _buf = new byte[szBuf];
                    }
                    catch (Exception ex)
                    {
                        return ConnectorResult.AllocBufferError;
                    }
                    int read; ;
                    int memoryScaned = 0;
                    while (memoryScaned < memInfo.RegionSize)
                    {
                        if (memoryScaned > 7)
                        {
                            memoryScaned = memoryScaned - 7; ;
                        }
                        ulong adr;
                        if (memoryScaned + szBuf >= memInfo.RegionSize)
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, memInfo.RegionSize - memoryScaned, out read);
                            memoryScaned += read;
                        }
                        else
                        {
                            adr = (ulong)(memInfo.BaseAddress + memoryScaned);
                            PlcSimConnector.ReadProcessMemory(processHandle, (IntPtr)(memInfo.BaseAddress + memoryScaned), _buf, szBuf, out read);
                            memoryScaned += read;
                        }
                        if (sw.ElapsedMilliseconds > timeoutInMs)
                        {
                            break;
                        }
                        List<UInt64>
                        byteAddrList = SearchBytePattern(_peripheryInputSignaturArrayTiaV20S71500, _buf);
                        byte[] _tmpInPattern = new byte[8];
                        if (byteAddrList != null && byteAddrList.Count > 0)
                        {
                            for (int i = 0; i < byteAddrList.Count; i++)
                            {
                                ulong foundAdr = (adr + byteAddrList[i]);
                                if (InputsStartAddr == 0)
                                {
                                    InputsStartAddr = foundAdr;
                                    InputsStartAddr -= (ulong)PeripheryInputsPatternStartAddressS71500_TiaV20;
                                    // A candidate equal to foundAdrStart is rejected, since
                                    // writing and reading at the same place would confirm itself.
                                    if (InputsStartAddr != foundAdrStart)
                                    {
                                        byte[] _tmpWriteValue = new byte[4];
                                        byte[] _tmpOrgValue = new byte[4];
                                        int readOrg;
                                        // Saves the original test byte; it is restored only if
                                        // this read returned 1 byte.
                                        PlcSimConnector.ReadProcessMemory(processHandle,
                                            (IntPtr)(InputsStartAddr + PeripheryInputTestPatternStartAddressS71500_TiaV20), _tmpOrgValue, 1, out readOrg);
                                        _tmpWriteValue[0] = WritePibTestValue;
                                        IntPtr numberOfBytesWritten;
                                        int error = PlcSimConnector.WriteProcessMemory(processHandle,
                                            (IntPtr)(InputsStartAddr + PeripheryInputTestPatternStartAddressS71500_TiaV20), _tmpWriteValue, 1U, out numberOfBytesWritten);
                                        if (error == 0)
                                        {
                                            GetLastError();
                                        }
                                        // Waits 20 ms before reading the test byte at
                                        // foundAdrStart +
                                        // PeripheryInputTestPatternStartAddressS71500_TiaV20.
                                        System.Threading.Thread.Sleep(20);
                                        int read1;
                                        PlcSimConnector.ReadProcessMemory(processHandle,
                                            (IntPtr)(foundAdrStart + PeripheryInputTestPatternStartAddressS71500_TiaV20),
                                            _tmpInPattern, 1, out read1);
                                        // The original byte is put back before the decision, so
                                        // accepted and rejected candidates both leave that byte as
                                        // it was.
                                        if (readOrg == 1)
                                        {
                                            PlcSimConnector.WriteProcessMemory(processHandle,
                                                (IntPtr)(InputsStartAddr + PeripheryInputTestPatternStartAddressS71500_TiaV20), _tmpOrgValue, 1U, out numberOfBytesWritten);
                                        }
                                        // The candidate is rejected unless the read returned 1
                                        // byte equal to WritePibTestValue.
                                        if (read1 != 1 || _tmpInPattern[0] != WritePibTestValue)
                                        {
                                            InputsStartAddr = 0;
                                        }
                                    }
                                    else
                                    {
                                        InputsStartAddr = 0;
                                    }
                                }
                                if (OutputsStartAddr != 0 && InputsStartAddr != 0)
                                {
                                    break;
                                }
                            }
                        }
                        if (OutputsStartAddr != 0 && InputsStartAddr != 0)
                        {
                            break;
                        }
                    }
                }
                if (OutputsStartAddr != 0 && InputsStartAddr != 0)
                {
                    break;
                }
                if (memInfo.RegionSize == 0)
                {
                    memInfo.RegionSize = 1;
                }
                lastAdr += (ulong)memInfo.RegionSize;
                addr = (IntPtr)lastAdr;
            }
            CloseHandle(processHandle);
            // If pass one failed but pass two found an input, the result is DontFindOutput, with
            // InputsStartAddr left set.
            if (InputsStartAddr == 0 && OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInputAndOutput;
            }
            else if (InputsStartAddr == 0)
            {
                return ConnectorResult.DontFindInput;
            }
            else if (OutputsStartAddr == 0)
            {
                return ConnectorResult.DontFindOutput;
            }
            this.IsConnected = true;
            return ConnectorResult.Ok;
        }
        /// <summary>
        /// Attaches to the process with the given id and returns the result of the search that
        /// matches type and isTiaVersion20OrHigher. Returns Ok at once if already connected,
        /// PlcSimAccessError if the marker file is missing, and PlcSimNotStarted if no process has
        /// that id. A failed search leaves IsConnected false, so Connect can be called again.
        /// </summary>
        public ConnectorResult Connect(int plcsimProcessId, PlcSimType type, bool isTiaVersion20OrHigher, uint timeoutInMs)
        {
            this.Log("Connect, timeout= " + timeoutInMs.ToString() + " ms");
            if (this.IsConnected)
            {
                this.Log("Already connected");
                return ConnectorResult.Ok;
            }
            // The searches take a candidate only while its address is 0, so a failed attempt's
            // addresses are dropped first.
            InputsStartAddr = 0;
            OutputsStartAddr = 0;
            _isTiaVersion20OrHigher = isTiaVersion20OrHigher;
            _plcSimType = type;
            // GetDirectoryName can return null, and then the marker file check is skipped.
            string dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (dirPath != null && !File.Exists(Path.Combine(dirPath, this._myFile)))
            {
                ConnectorResult plcSimAccessError = ConnectorResult.PlcSimAccessError;
                this.Log(plcSimAccessError.ToString());
                return ConnectorResult.PlcSimAccessError;
            }
            try
            {
                // GetProcessById throws when no process has the id; that case is reported as
                // PlcSimNotStarted.
                _plcSimProcess = Process.GetProcessById(plcsimProcessId);
            }
            catch (Exception e)
            {
                return ConnectorResult.PlcSimNotStarted;
            }
            // Exited fires only once EnableRaisingEvents is true; the handler calls Disconnect
            // when the process ends.
            _plcSimProcess.Exited += _plcSimProcess_Exited;
            _plcSimProcess.EnableRaisingEvents = true;
            this._sw.Start();
            ConnectorResult connectorResult = ConnectorResult.Ok;
            // Start addresses for the searches are chosen here. A search ignores a value outside
            // the process's application address range and starts at the lowest address instead.
            if (_isTiaVersion20OrHigher)
            {
                //For TIA PORTAL V20 and PLCSim v3.0 or later
                const ulong
                    SearchingStartAddressForProcQ209S7150 = 8100000;
                const ulong
                    SearchingStartAddressForProcIS7120 = 1000000000;
                const ulong
                    MaxBenutzerEAAdressForTiaV20_PLCSIM_v3 = 300000000;

                const ulong
                    SearchingStartAddressForProcIPI = 8000000;

                if (type == PlcSimType.S71500)
                {
                    connectorResult = this.SearchForInputAndOutputS71500_TiaV20WithPiSearch(timeoutInMs, SearchingStartAddressForProcQ209S7150,
                        SearchingStartAddressForProcIPI);
                }
                else if(type == PlcSimType.S71200G2)
                {
                    // S71200G2 uses the two-pass S71500 routine, starting at twice
                    // MaxBenutzerEAAdressForTiaV20_PLCSIM_v3.
                    connectorResult = this.SearchForInputAndOutputS71500(timeoutInMs, MaxBenutzerEAAdressForTiaV20_PLCSIM_v3*2);
                }
                else
                {
                    connectorResult = this.SearchForInputAndOutputS71200(timeoutInMs, SearchingStartAddressForProcIS7120);
                }
            }
            else
            {
                // Without the version flag only two routines are used, and S71200G2 falls into the
                // S71200 branch.
                if (type == PlcSimType.S71500)
                {
                    connectorResult = this.SearchForInputAndOutputS71500(timeoutInMs, 0xE4E1C0);
                }
                else
                {
                    connectorResult = this.SearchForInputAndOutputS71200(timeoutInMs, 1000000000);
                }
            }
            // The result is logged whatever it is; the Exited handler stays attached even after a
            // failed search.
            this.Log("Connect result:" + connectorResult.ToString());
            return connectorResult;
        }
        /// <summary>
        /// Appends one timestamped line per call to Log.Txt in _logDir, only when that directory
        /// exists. IO exceptions from AppendAllText are not caught, so they reach the caller.
        /// </summary>
        public void Log(string logstr)
        {
            if (!Directory.Exists(_logDir) == true)
            {
                return;
            }
            File.AppendAllText(_logDir + "\\Log.Txt", DateTime.Now.ToString() + ":" + logstr + Environment.NewLine);
        }
        #region Read write
        #region Low level 
        /// <summary>
        /// Writes the whole buffer at startAddr in the target through the shared handle, opening
        /// the handle on first use. Returns NotConnected while IsConnected is false, and otherwise
        /// Ok without looking at the byte count written.
        /// </summary>
        public ConnectorResult WriteAddress(ulong startAddr, byte[] bufferToWrite)
        {
            if (IsConnected == false)
            {
                return ConnectorResult.NotConnected;
            }
            if (_processHandleReadWrite.ToInt32() == 0)
            {
                this.OpenProcessForReadWrite();
            }
            IntPtr _bytesWritten;
            WriteProcessMemory(_processHandleReadWrite, (IntPtr)startAddr, bufferToWrite, (uint)bufferToWrite.Length, out _bytesWritten);
            return ConnectorResult.Ok;
        }
        /// <summary>
        /// The out array is set to an empty array first, so the NotConnected path still assigns it.
        /// When connected, it is replaced by a len-byte array filled by ReadProcessMemory; the
        /// result is Ok without a check of the bytes read, so unread bytes stay 0.
        /// </summary>
        public ConnectorResult ReadAddress(ulong startAddr, int len, out byte[] outputsBytes)
        {
            outputsBytes = new byte[0];
            if (IsConnected == false)
            {
                return ConnectorResult.NotConnected;
            }
            if (_processHandleReadWrite.ToInt32() == 0)
            {
                OpenProcessForReadWrite();
            }
            outputsBytes = new byte[len];
            int read; ;
            ReadProcessMemory(_processHandleReadWrite, (IntPtr)startAddr, outputsBytes, len, out read);
            return ConnectorResult.Ok;
        }
        /// <summary>
        /// Opens the shared handle with operation, read and write rights only if none is open, so
        /// repeated calls reuse one handle. Needs _plcSimProcess, which Connect sets.
        /// </summary>
        private void OpenProcessForReadWrite()
        {
            if (_processHandleReadWrite.ToInt32() == 0)
            {
                const int PROCESS_VM_OPERATION = 0x0008;
                const int PROCESS_VM_READ = 0x0010;
                const int PROCESS_VM_WRITE = 0x0020;
                _processHandleReadWrite = OpenProcess(PROCESS_VM_OPERATION | PROCESS_VM_READ | PROCESS_VM_WRITE, false, _plcSimProcess.Id);
            }
        }
        /// <summary>
        /// Zeroing the field after CloseHandle lets OpenProcessForReadWrite open a new handle next
        /// time and prevents a second close of the same handle.
        /// </summary>
        private void CloseProcessForReadWrite()
        {
            if (_processHandleReadWrite.ToInt32() != 0)
            {
                CloseHandle(_processHandleReadWrite);
                _processHandleReadWrite = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Compares element by element; arrays of different length never match.
        /// </summary>
        private bool ArrayMatch(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
            {
                return false;
            }

            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns the start index of each non-overlapping occurrence of pattern in bytes, or an
        /// empty list. At each index whose byte equals pattern[0] and that has at least
        /// pattern.Length bytes left, the slice is copied and compared. After a match the index
        /// jumps past it. Example: pattern {1,1} in {1,1,1} gives only [0]. The pattern must not be
        /// empty, because pattern[0] is read first.
        /// </summary>
        public List<UInt64> SearchBytePattern(byte[] pattern, byte[] bytes)
        {
            List<UInt64> positions = new List<ulong>();
            ulong patternLength = (ulong)pattern.Length;
            ulong totalLength = (ulong)bytes.Length;
            byte firstMatchByte = pattern[0];
            for (ulong i = 0; i < totalLength; i++)
            {
                if (firstMatchByte == bytes[i] && totalLength - i >= patternLength)
                {
                    byte[] match = new byte[patternLength];
                    Array.Copy(bytes, (int)i, match, 0, (int)patternLength);
                    if (ArrayMatch(pattern, match))
                    {
                        positions.Add(i);
                        // Adds patternLength - 1 here and the loop adds 1, so the next check
                        // starts right after the match.
                        i += patternLength - 1;
                    }
                }
            }

            return positions;
        }
        #endregion
        #region outputs
        /// <summary>
        /// startAddr + len may be at most 64. Example: startAddr 60 with len 4 passes, while len 5
        /// returns MaxEaAddressError. The offset is added to OutputsStartAddr, and ReadAddress
        /// returns NotConnected before a connection exists.
        /// </summary>
        public ConnectorResult ReadOutputBytes(int startAddr, int len, out byte[] data)
        {
            data = new byte[0];
            if (startAddr + len > MaxEAAddress + 1)
            {
                return ConnectorResult.MaxEaAddressError;
            }
            return ReadAddress(OutputsStartAddr + (ulong)startAddr, len, out data);
        }
        #endregion
        #region inputs
        /// <summary>
        /// Uses the same range check as ReadOutputBytes. len only feeds the check; WriteAddress
        /// writes data.Length bytes at InputsStartAddr + startAddr.
        /// </summary>
        public ConnectorResult WriteInputBytes(int startAddr, int len, byte[] data)
        {
            if (startAddr + len > MaxEAAddress + 1)
            {
                return ConnectorResult.MaxEaAddressError;
            }
            return WriteAddress(InputsStartAddr + (ulong)startAddr, data);
        }

        #endregion
        /// <summary>
        /// Builds a 32-bit value from four bytes, most significant first. Example: (0x05, 0x00,
        /// 0x02, 0x10) gives 0x05000210.
        /// </summary>
        public uint GetDWordFomBytes(byte hiWordHiByte, byte hiWordLoByte, byte loWordHiByte, byte loWordLowByte)
        {
            return (uint)((int)hiWordHiByte << 24 | (int)hiWordLoByte << 16 | (int)loWordHiByte << 8 | (int)loWordLowByte);
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
