/*
 * Connects to an Advantech DAQ board and exchanges digital data with it on a BackgroundWorker,
 * leaving buffer sizes, allowed products and the claimed-device registry to subclasses. Execute,
 * called repeatedly, refreshes IsConnected, starts the worker while licensed and raises
 * DevicesListChanged. While disconnected, the worker waits for the reconnect interval or a Connect
 * request, then under a static mutex lists allowed devices and opens DeviceNumber. Once connected,
 * it alternates Write and Read each 16 ms tick, and progress reports move bits between the driver
 * arrays and the byte buffers. Errors go through RemoveDevice, which writes defaults, closes and
 * unregisters the device and stops the loop.
 */
using Automation.BDaq;
using System.Collections.Generic;

using UnityEngine;
using System.ComponentModel;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Threading;
using System.Text;
using System;

public abstract class AdvantechBoard
{
    /// <summary>
    /// Contains information about a device like name and number.
    /// </summary>
    protected class DeviceInfo
    {
        public int DeviceNumber;
        public string Description = string.Empty;

        public int ProductID = -1;

        public DeviceInfo(string description, int deviceNumber)
        {
            this.Description = description;
            this.DeviceNumber = deviceNumber;
        }

        public override string ToString()
        {
            if (ProductID == -1)
            {
                return string.Format("{0} (device number: {1}, product id: {2})", Description, DeviceNumber, "N/A");
            }

            return string.Format("{0} (device number: {1}, product id: {2:X})", Description, DeviceNumber, ProductID);
        }
    }

    #region Public properties

    /// <summary>
    /// A plain delegate field, invoked from Execute rather than from the worker thread.
    /// </summary>
    public AdvantechHandler DevicesListChanged;

    /// <summary>
    /// Holds the result of the latest driver call; subclasses and error messages read it.
    /// </summary>
    protected ErrorCode _errorCode;
    /// <summary>
    /// Non-null only while a device is open. Execute derives IsConnected from it, and Read and
    /// Write skip their work when it is null.
    /// </summary>
    public BDaqDevice device;
    protected BDaqDio _dio;

    #endregion

    #region Non-public properties

    /// <summary>
    /// The current list is rebuilt on each enumeration and compared with the cached copy from the
    /// previous one to decide whether to log and raise DevicesListChanged.
    /// </summary>
    private List<DeviceInfo> _currentDevicesList = new List<DeviceInfo>();
    private List<DeviceInfo> _cachedDevicesList = new List<DeviceInfo>();

    // Try to connect or reconnect in milliseconds
    private float _reconnectTime = 2500;
    // Time elapsed between connection atempts
    private float _reconnectElapsedTime;

    /// <summary>
    /// Source and target of all exchanged values; its arrays are indexed with the bit and float
    /// offsets.
    /// </summary>
    protected GenericDriver _driver;

    // Tick rate for bgrDoWork (milliseconds)
    private int _bgWorkerDoWorkRate = 16;
    /// <summary>
    /// Runs BgWorker_DoWork; its progress reports trigger BgWorker_ProgressChanged.
    /// </summary>
    private BackgroundWorker _bgWorker;
    private Stopwatch _bgWorkerStopWatch;
    /// <summary>
    /// Duration of the previous loop cycle including its sleep, used to advance the reconnect
    /// timer.
    /// </summary>
    private int _bgDoWorkLastCycleDuration;

    /// <summary>
    /// Sized by the subclass; each byte carries eight bits of the digital port.
    /// </summary>
    protected byte[] _toReadByteData;
    protected byte[] _toWriteByteData;

    /// <summary>
    /// -1 means no device is selected, and ConfigureBoard then opens nothing by number.
    /// </summary>
    protected int _deviceNumber = -1;

    /// <summary>
    /// Limits connection failure messages to one until Connect, ReloadReconnectTime or a
    /// DeviceNumber change clears it.
    /// </summary>
    private bool _cannotConnectMessageSent;

    private bool _tryToConnect;
    private bool _isConnected;
    private bool _hasError;
    /// <summary>
    /// Set by the worker and consumed by Execute, so the list-change callback runs on the thread
    /// that calls Execute.
    /// </summary>
    private bool _toFireDevicesListChanged;
    /// <summary>
    /// Makes the first enumeration raise DevicesListChanged even when the list is empty.
    /// </summary>
    private bool _firstTimeUpdatingCurrentDevices = true;
    private bool _hasLicense;
    /// <summary>
    /// Toggled after each connected cycle so writes and reads alternate.
    /// </summary>
    private bool _timeToWrite;

    #endregion

    #region Abstract parameters

    /// <summary>
    /// FillProductID drops devices whose product ID is not listed here.
    /// </summary>
    protected abstract ProductId[] AllowedProductIds { get; }

    #endregion

    #region Public methods

    /// <summary>
    /// ResetToReadWriteData is virtual and runs here before the subclass constructor body, so an
    /// override can rely only on its field initializers and constants. OnEnable then arms the
    /// reconnect timer so the first disconnected cycle tries at once.
    /// </summary>
    public AdvantechBoard(GenericDriver driver, Console console)
    {
        _driver = driver;

        _bgWorkerStopWatch = new Stopwatch();

        DefaultDeviceNumberIndex = -1;

        // Create a new BackgroundWorker
        _bgWorker = new BackgroundWorker();

        // And specify it supports background progress
        _bgWorker.WorkerReportsProgress = true;

        // And specify it supports cancellation
        _bgWorker.WorkerSupportsCancellation = true;

        // Add the main working function and progress handler
        _bgWorker.DoWork += BgWorker_DoWork;
        _bgWorker.ProgressChanged += BgWorker_ProgressChanged;

        ResetToReadWriteData();

        OnEnable();
    }

    public virtual void Execute()
    {
        // IsConnected is refreshed only here, so a device the worker has just opened is not read
        // or written until the next call.
        IsConnected = device != null;

        if (!_hasLicense)
        {
            return;
        }

        // Start BackgroundWorker if is not busy.
        if (_bgWorker != null && !_bgWorker.IsBusy)
        {
            // Restarts the loop after RemoveDevice or a license loss has ended it; the IsBusy
            // check avoids starting a second run while one is active.
            _bgWorker.RunWorkerAsync();
        }

        if (_toFireDevicesListChanged)
        {
            DevicesListChanged?.Invoke(this);
            _toFireDevicesListChanged = false;
        }
    }

    public virtual void OnEnable()
    {
        ReloadReconnectTime();
    }

    /// <summary>
    /// The empty reason shuts down without logging or setting HasError.
    /// </summary>
    public virtual void OnDisable()
    {
        // Cancel BackgroundWorker loop.
        if (_bgWorker != null && _bgWorker.IsBusy)
        {
            _bgWorker.CancelAsync();
        }

        RemoveDevice("");
    }

    /// <summary>
    /// Only detaches the handlers; it neither cancels the worker nor closes the device, which is
    /// left to OnDisable.
    /// </summary>
    public virtual void OnDestroy()
    {
        // Free BackgroundWorker events.
        if (_bgWorker != null)
        {
            _bgWorker.DoWork -= BgWorker_DoWork;
            _bgWorker.ProgressChanged -= BgWorker_ProgressChanged;
        }
    }

    public virtual void ResetProperties()
    {
        InvertBitInputs = false;
        InvertBitOutputs = false;
    }

    /// <summary>
    /// Called on driver panel connect button click. Always connects to the selected, default or first available device.
    /// </summary>
    public virtual void Connect()
    {
        // The worker sees this flag on its next disconnected cycle and tries at once, without
        // waiting for the reconnect interval.
        _tryToConnect = true;
        _cannotConnectMessageSent = false;
    }

    public virtual void SetHasLicense(bool value)
    {
        _hasLicense = value;
    }

    /// <summary>
    /// Returns the numbers in list order, so position i matches a DefaultDeviceNumberIndex of i.
    /// </summary>
    public int[] GetAvailableDevicesDeviceNumbers()
    {
        int[] deviceNumbers = new int[_currentDevicesList.Count];
        for (int i = 0; i < _currentDevicesList.Count; i++)
        {
            deviceNumbers[i] = _currentDevicesList[i].DeviceNumber;
        }
        return deviceNumbers;
    }

    #endregion

    #region Non-Public properties

    private bool _invertBitInputs = false;

    private bool _invertBitOutputs = false;

    public bool InvertBitInputs { get { return _invertBitInputs; } set { _invertBitInputs = value; } }

    public bool InvertBitOutputs { get { return _invertBitOutputs; } set { _invertBitOutputs = value; } }

    public int BitInputOffset { get; set; }
    public int BitOutputOffset { get; set; }

    #endregion

    #region Non-public methods

    /// <summary>
    /// Pushing the elapsed time to 2501 ms, past the 2500 ms interval, makes the next disconnected
    /// cycle enumerate and connect immediately.
    /// </summary>
    protected void ReloadReconnectTime()
    {
        // On next update tick, execute connection
        _reconnectElapsedTime = _reconnectTime + 1f;
        _cannotConnectMessageSent = false;
    }

    /// <summary>
    /// This method will update the device list and if connected read and write from device.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected virtual void BgWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Each pass takes about 16 ms. The remainder after the work is slept, so 5 ms of work
        // sleeps 11 ms and records a 16 ms cycle. Slower passes do not sleep and record their own
        // duration.
        while (true)
        {
            _bgWorkerStopWatch.Reset();
            _bgWorkerStopWatch.Start();

            // Losing the license ends the loop the same way cancellation does, closing any open
            // device.
            if (_bgWorker.CancellationPending || !_hasLicense)
            {
                RemoveDevice("");
                e.Cancel = true;
                return;
            }

            // IsConnected is set by Execute, so right after ConfigureBoard opens a device this
            // branch keeps running until Execute has seen the device.
            if (!IsConnected)
            {
                // About 157 idle cycles of 16 ms reach the 2500 ms interval.
                _reconnectElapsedTime += _bgDoWorkLastCycleDuration;
                if (_reconnectElapsedTime >= _reconnectTime)
                {
                    // Lock BoardList, this is done to avoid same board device to get to more than one driver.
                    if (s_mutex.WaitOne(MutexTimeOut))
                    {
                        UpdateCurrentDevicesList();

                        // The timer is reset only after a completed enumeration. A timed-out mutex
                        // wait leaves the timer past the interval, so the next cycle retries.
                        _reconnectElapsedTime = 0;

                        // Without AutoConnect the list is still refreshed for display, but opening
                        // waits for Connect.
                        if (_driver.AutoConnect || _tryToConnect)
                        {
                            _tryToConnect = false;
                            if (_currentDevicesList.Count > 0)
                            {
                                ConfigureBoard();
                            }
                        }

                        // Unlock BoardList
                        s_mutex.ReleaseMutex();
                    }
                }
                // Connect requested
                else if (_tryToConnect)
                {
                    // Lock BoardList, this is done to avoid same board device to get to more than one driver.
                    if (s_mutex.WaitOne(MutexTimeOut))
                    {
                        // A Connect request between intervals refreshes the list and calls
                        // ConfigureBoard even when the list is empty, so the no-devices message
                        // can be shown.
                        UpdateCurrentDevicesList();
                        _tryToConnect = false;
                        ConfigureBoard();

                        // Unlock BoardList
                        s_mutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                // Write and Read signals alternately
                if (_timeToWrite)
                {
                    Write();
                }
                else
                {
                    Read();
                }
                _timeToWrite = !_timeToWrite;
                // A report follows each direction so the driver arrays are refreshed every cycle.
                // If Write or Read removed the device, the loop ends at the cancellation check on
                // the next pass.
                _bgWorker.ReportProgress(100);
            }

            _bgWorkerStopWatch.Stop();
            _bgDoWorkLastCycleDuration = (int)_bgWorkerStopWatch.ElapsedMilliseconds;
            var sleepTime = _bgWorkerDoWorkRate - (int)_bgWorkerStopWatch.ElapsedMilliseconds;
            if (sleepTime > 0)
            {
                System.Threading.Thread.Sleep(sleepTime);
                _bgDoWorkLastCycleDuration += sleepTime;
            }
        }
    }

    /// <summary>
    /// Packs bit i of the write buffer from the driver bit input at i + BitInputOffset, using false
    /// for an unassigned IO and flipping it when InvertBitInputs is set; with one byte and offset 8
    /// this covers indices 8 to 15. It then unpacks the read buffer into ToReadBitValues and into
    /// the assigned bit outputs at i + BitOutputOffset.
    /// </summary>
    protected virtual void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        int index;

        for (int i = 0; i < (_toWriteByteData.Length * 8); i++)
        {
            index = i + BitInputOffset;
            _driver.ToWriteBitValues[index] = _driver.BitInputArray[i + BitInputOffset] != null && _driver.BitInputArray[i + BitInputOffset].Value;
        
            if (InvertBitInputs)
            {
                _driver.ToWriteBitValues[index] = !_driver.ToWriteBitValues[index];
            }

            DriverUtils.SetBit(i, _driver.ToWriteBitValues[index], _toWriteByteData);
        }

        for (int i = 0; i < (_toReadByteData.Length * 8); i++)
        {
            index = i + BitOutputOffset;
            _driver.ToReadBitValues[index] = DriverUtils.GetBit(i, _toReadByteData);

            // Raw read bits are inverted when InvertBitOutputs is set, as the inputs are with
            // InvertBitInputs.
            if (InvertBitOutputs)
            {
                _driver.ToReadBitValues[index] = !_driver.ToReadBitValues[index];
            }

            if (_driver.BitOutputArray[index] != null)
            {
                _driver.BitOutputArray[index].Value = _driver.ToReadBitValues[index];
            }
        }
    }

    /// <summary>
    /// Reads the digital input port, starting at port 0, into the byte buffer; any failure removes
    /// the device, which also stops the worker loop.
    /// </summary>
    protected virtual void Read()
    {
        if (device == null)
        {
            return;
        }

        try
        {
            _errorCode = _dio.DiRead(0, _toReadByteData.Length, _toReadByteData);
            if (_errorCode != ErrorCode.Success)
            {
                // Something is wrong with device, handle error and remove device from list, board will reset
                RemoveDevice("Cannot read from device (Error code:" + _errorCode.ToString() + ")");
            }
        }
        catch (Exception ex)
        {
            // Something is wrong with device, handle error and remove device from list, board will reset
            RemoveDevice(ex.Message);
        }
    }

    /// <summary>
    /// Sends the bytes prepared by the last progress report to the digital output port, starting at
    /// port 0.
    /// </summary>
    protected virtual void Write()
    {
        if (device == null)
        {
            return;
        }

        try
        {
            _errorCode = _dio.DoWrite(0, _toWriteByteData.Length, _toWriteByteData);
            if (_errorCode != ErrorCode.Success)
            {
                // Something is wrong with device, handle error and remove device from list, board will reset
                RemoveDevice("Cannot write to device. (Error code:" + _errorCode.ToString() + ")");
            }
        }
        catch (Exception ex)
        {
            // Something is wrong with device, handle error and remove device from list, board will reset
            RemoveDevice(ex.Message);
        }
    }

    /// <summary>
    /// A non-empty reason is logged and sets HasError; the empty reason is the silent path used by
    /// OnDisable and cancellation. With a device open, outputs are driven to defaults before
    /// closing, the number is released from the registry and the worker is asked to stop. Buffers
    /// are always reallocated and device is always cleared, even when no device was open.
    /// </summary>
    protected virtual void RemoveDevice(string reason = "")
    {
        if (reason != "")
        {
            Debug.Log(String.Format("({0}) device removed: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), reason));
            HasError = true;
        }

        if (device != null)
        {
            WriteDefaultValues();
            device.Close();

            // Releases by the number the open device reports, not by the DeviceNumber property.
            RemoveFromUsedBoards(device.DeviceNumber);

            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
            }
        }

        ResetToReadWriteData();
        device = null;
    }

    /// <summary>
    /// Clears the driver's bit outputs and sends all-false outputs to the board; with
    /// InvertBitInputs the default bits become true instead, matching the inversion in
    /// BgWorker_ProgressChanged. A failing write is only logged, so RemoveDevice can still close
    /// the device.
    /// </summary>
    protected virtual void WriteDefaultValues()
    {
        int index;

        for (int i = 0; i < (_toReadByteData.Length * 8); i++)
        {
            index = i + BitOutputOffset;
            _driver.ToReadBitValues[index] = false;

            if (_driver.BitOutputArray[index] != null)
            {
                _driver.BitOutputArray[index].Value = _driver.ToReadBitValues[index];
            }
        }

        for (int i = 0; i < (_toWriteByteData.Length * 8); i++)
        {
            index = i + BitInputOffset;
            _driver.ToWriteBitValues[index] = false;
        
            if (InvertBitInputs)
            {
                _driver.ToWriteBitValues[index] = !_driver.ToWriteBitValues[index];
            }

            DriverUtils.SetBit(i, _driver.ToWriteBitValues[index], _toWriteByteData);
        }

        try
        {
            _dio.DoWrite(0, _toWriteByteData.Length, _toWriteByteData);
        }
        catch (Exception ex)
        {
            Debug.Log(String.Format("({0}) failed to read/write: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), ex.Message));
        }
    }

    /// <summary>
    /// Check every available device and request info like product id, the devices list
    /// is cached, when something changes this is called because the devices are being
    /// disconnected/connected or changes happen with the number of available devices.
    /// </summary>
    private void UpdateCurrentDevicesList()
    {
        int deviceCount;
        int deviceNumber = 0;
        // Rebuilt from scratch on each call; the cached copy from the last call holds the previous
        // state for comparison.
        _currentDevicesList.Clear();

        // Any exception is swallowed, leaving the current list as far as it was filled and the
        // cache unchanged.
        try
        {
            do
            {
                StringBuilder deviceDescription = new StringBuilder(256);

                int size;
                // Queries one linkage entry per pass with the index rising from 0. The value
                // returned in deviceCount is stored as the entry's device number, and the loop
                // ends once that value comes back negative.
                _errorCode = BDaqApi.AdxDeviceGetLinkageInfo(-1, deviceNumber++, out deviceCount, deviceDescription, out size);

                if (_errorCode == ErrorCode.Success)
                {
                    _currentDevicesList.Add(new DeviceInfo(deviceDescription.ToString(), deviceCount));
                }
            }
            while (deviceCount >= 0);

            // Drops entries that cannot be opened or are not an allowed product, so the counts
            // below refer to usable boards only.
            FillProductID(ref _currentDevicesList);

            if (_firstTimeUpdatingCurrentDevices)
            {
                _toFireDevicesListChanged = true;
                _firstTimeUpdatingCurrentDevices = false;
            }

            // Device has been disconnected of connected
            if (_currentDevicesList.Count != _cachedDevicesList.Count)
            {
                // A different count logs the new list. When DefaultDeviceNumberIndex points into
                // the list, DeviceNumber follows that entry, and a changed number rearms the
                // reconnect timer.
                LogAvailableDevices(ref _currentDevicesList);
                // Even if we lost our board, we keep updating the default, in case it comes back
                if ((DefaultDeviceNumberIndex >= 0) && (DefaultDeviceNumberIndex < _currentDevicesList.Count))
                {
                    // If default device index is set to a valid value
                    DeviceNumber = _currentDevicesList[DefaultDeviceNumberIndex].DeviceNumber;
                }

                _toFireDevicesListChanged = true;
            }
            else
            {
                // With equal counts, entries are compared position by position through ToString,
                // so a changed description, number or product ID counts as a change.
                for (int i = 0; i < _currentDevicesList.Count; i++)
                {
                    // Some element in the inventory changed
                    if (_currentDevicesList[i].ToString() != _cachedDevicesList[i].ToString())
                    {
                        LogAvailableDevices(ref _currentDevicesList);

                        _toFireDevicesListChanged = true;
                        break;
                    }
                }
            }

            // A shallow copy: the DeviceInfo objects are shared, but later Clear and Add calls on
            // the current list leave this copy intact.
            _cachedDevicesList = new List<DeviceInfo>(_currentDevicesList);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs with the static mutex held. A DeviceNumber already in the registry gets one "already in
    /// use" message and sets HasError; otherwise only the entry with the matching number is opened.
    /// When nothing opens, a single "no devices" message is sent until the flag is cleared.
    /// </summary>
    private void ConfigureBoard()
    {
        try
        {
            if (UsedBoardsContains(DeviceNumber))
            {
                if (!_cannotConnectMessageSent)
                {
                    DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + _driver.DriverName), Localization.Get("$DW_DRIVER_Message_DevicesAlreadyInUse"), true);
                    _cannotConnectMessageSent = true;
                    HasError = true;
                }

                return;
            }

            if (_currentDevicesList.Count > 0 && DeviceNumber >= 0)
            {
                foreach (DeviceInfo deviceInfo in _currentDevicesList)
                {
                    if (deviceInfo.DeviceNumber == DeviceNumber && OpenDeviceAndGetModule(DeviceNumber, deviceInfo.Description))
                    {
                        return;
                    }
                }
            }

            if (!_cannotConnectMessageSent)
            {
                DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + _driver.DriverName), Localization.Get("$DW_DRIVER_Message_NoDevicesAvailable"), true);
                _cannotConnectMessageSent = true;
                HasError = true;
            }
        }
        catch (IndexOutOfRangeException ex)
        {
            Debug.Log(String.Format("({0}) failed to configure board: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), ex.Message));
            // An index error falls back to scanning device numbers 0 to 127 for any free board.
            BruteForceOpenDeviceAndGetModule();
        }
        catch (Exception ex)
        {
            Debug.Log(String.Format("({0}) failed to configure board: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), ex.Message));
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + _driver.DriverName), String.Format(Localization.Get("$DW_DRIVER_Message_FailedToConnect"), ex.Message), true);
            HasError = true;
        }
    }

    /// <summary>
    /// Try to find a device that is not in use, this will last up to 128 itterations, needed for Windows 10.
    /// </summary>
    protected virtual void BruteForceOpenDeviceAndGetModule()
    {
        // Claims the first number from 0 to 127 that is not registered, opens, yields a digital
        // module and can be added to the registry. DeviceNumber is left unchanged.
        for (int i = 0; i < 128; i++)
        {
            if (!UsedBoardsContains(i))
            {
                _errorCode = BDaqDevice.Open(i, AccessMode.ModeWriteWithReset, out device);
                if (_errorCode == ErrorCode.Success)
                {
                    _errorCode = device.GetModule(0, out _dio);
                    if (_errorCode == ErrorCode.Success && AddToUsedBoards(i))
                    {
                        Debug.Log(String.Format("({0}) brute force: connected to {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), i));
                        return;
                    }
                    device.Close();
                    device = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the device opens, its digital module is obtained and the number can
    /// be registered. Failures after a successful open go through RemoveDevice, which closes the
    /// handle and sets HasError.
    /// </summary>
    protected virtual bool OpenDeviceAndGetModule(int number, string description)
    {
        _errorCode = BDaqDevice.Open(number, AccessMode.ModeWriteWithReset, out device);
        if (_errorCode == ErrorCode.Success)
        {
            _errorCode = device.GetModule(0, out _dio);
            if (_errorCode == ErrorCode.Success)
            {
                Debug.Log(String.Format("({0}) connected to {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), description));
                _deviceNumber = number;
                if (AddToUsedBoards(DeviceNumber))
                {
                    return true;
                }
                else
                {
                    RemoveDevice("Error: Device already in use");
                }
            }
            else
            {
                RemoveDevice("Error: " + _errorCode.ToString());
            }
        }

        return false;
    }

    /// <summary>
    /// OpenDeviceAndGetModule treats a false result from AddToUsedBoards as a device already in
    /// use.
    /// </summary>
    protected abstract bool UsedBoardsContains(int deviceNumber);

    protected abstract bool AddToUsedBoards(int deviceNumber);

    protected abstract bool RemoveFromUsedBoards(int deviceNumber);

    /// <summary>
    /// Allocates the byte buffers, whose lengths set how many bits the loops in this class move.
    /// </summary>
    protected abstract void ResetToReadWriteData();

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries not yet visited. Each device is opened
    /// briefly to read its product ID and then closed. Entries that fail to open, fail the query or
    /// have an ID outside AllowedProductIds are removed. An exception stops the pass, leaving
    /// unchecked entries in the list with ProductID -1.
    /// </summary>
    private void FillProductID(ref List<DeviceInfo> deviceInfos)
    {
        try
        {
            for (int i = deviceInfos.Count - 1; i >= 0; i--)
            {
                // This local hides the device field, so probing never replaces the open
                // connection.
                BDaqDevice device;
                _errorCode = BDaqDevice.Open(deviceInfos[i].DeviceNumber, AccessMode.ModeWriteWithReset, out device);
                if (_errorCode != ErrorCode.Success)
                {
                    deviceInfos.RemoveAt(i);
                    device?.Close();
                    continue;
                }

                int productId;
                _errorCode = device.Property.Get(PropertyId.CFG_DeviceProductID, out productId);
                if (_errorCode != ErrorCode.Success)
                {
                    deviceInfos.RemoveAt(i);
                    device?.Close();
                    continue;
                }

                if (Array.IndexOf(AllowedProductIds, (ProductId)productId) == -1)
                {
                    deviceInfos.RemoveAt(i);
                    device?.Close();
                    continue;
                }

                deviceInfos[i].ProductID = productId;
                device?.Close();
            }
        }
        catch (Exception ex)
        {
            Debug.Log(String.Format("({0}) failed getting a list of products ID: {1}", Localization.Get("$DW_DRIVER_" + _driver.DriverName), ex.Message));
        }
    }

    /// <summary>
    /// The header is logged only when the list has at least one entry.
    /// </summary>
    private void LogAvailableDevices(ref List<DeviceInfo> devicesList)
    {
        bool hasLoggedTitle = false;

        for (int i = 0; i < devicesList.Count; i++)
        {
            if (!hasLoggedTitle)
            {
                UnityEngine.Debug.Log("Available Advantech devices:");
                hasLoggedTitle = true;
            }

            UnityEngine.Debug.Log(devicesList[i].ToString());
        }
    }

    #endregion

    /// <summary>
    /// Setting the same value does nothing. A real change fires the driver status event, and
    /// becoming connected also clears HasError.
    /// </summary>
    public virtual bool IsConnected
    {
        get
        {
            return _isConnected;
        }
        protected set
        {
            if (_isConnected == value)
            {
                return;
            }

            _isConnected = value;
            if (IsConnected)
            {
                HasError = false;
            }

            DriverManager.Instance.FireDriverStatusChanged();
        }
    }

    /// <summary>
    /// Fires the status event only when the value changes.
    /// </summary>
    public bool HasError
    {
        get
        {
            return _hasError;
        }
        protected set
        {
            if (_hasError == value)
            {
                return;
            }

            _hasError = value;
            DriverManager.Instance.FireDriverStatusChanged();
        }
    }

    /// <summary>
    /// An index into the available devices list, not a device number; -1 from the constructor means
    /// no default.
    /// </summary>
    public int DefaultDeviceNumberIndex { get; set; }

    /// <summary>
    /// Static on this base class, so enumeration and claiming are serialized across every board
    /// instance of any subclass in the process.
    /// </summary>
    protected static Mutex s_mutex = new Mutex();

    /// <summary>
    /// Milliseconds the worker waits for the mutex before skipping this cycle's attempt.
    /// </summary>
    private const int MutexTimeOut = 5000;

    /// <summary>
    /// A changed value rearms the reconnect timer and allows the connection messages again, so the
    /// new selection is tried on the next disconnected cycle.
    /// </summary>
    public int DeviceNumber
    {
        get
        {
            return _deviceNumber;
        }
        set
        {
            if (_deviceNumber == value)
            {
                return;
            }

            _deviceNumber = value;
            ReloadReconnectTime();
        }
    }

    /// <summary>
    /// Raised when the list of available devices changes.
    /// </summary>
    public delegate void AdvantechHandler(AdvantechBoard sender);
}
