/*
 * Abstract driver that talks to an Allen-Bradley PLC through the external fio-allenbradley process
 * and an RPC client. OnEnable starts a check every 5 s that launches the process and creates the
 * client, or reconnects it, whenever no process is held. UpdateIO waits until that process appears
 * in the process list, then on each cycle copies input points into data chunks and sends one
 * combined read/write. OnReadWrite copies the returned chunks back and pushes the values to the
 * output points. While disconnected, UpdateIO counts time and retries when AutoConnect is on.
 * Disabling asks the client to shut down and polls every 0.1 s, killing the process after 5 s
 * without confirmation.
 */
using System;
using UnityEngine;
using DiagnosticsProcess = System.Diagnostics.Process;
using StringBuilder = System.Text.StringBuilder;
using XmlWriter = System.Xml.XmlWriter;
using XmlNode = System.Xml.XmlNode;

public abstract class AllenBradleyDriver : GenericDriver
{
    #region Private Fields
    /// <summary>
    /// When set, " -debug" is added to the process arguments.
    /// </summary>
    public bool debug;
    /// <summary>
    /// When set, StartExternalDriver returns without launching anything, so _serverProcess stays
    /// null and UpdateIO returns early.
    /// </summary>
    public bool dontLaunchDriver;
    /// <summary>
    /// Passed to the process as the -rate argument.
    /// </summary>
    public int rate = 10;
    /// <summary>
    /// Seconds TryShutingDownClient waits for the server to stop before it kills the process.
    /// </summary>
    private float _waitingForShutdownTimer = 5.0f;

    //Properties
    private string _bitInputPrefix;
    private string _bitOutputPrefix;
    private string _floatInputPrefix;
    private string _floatOutputPrefix;
    private string _intInputPrefix;
    private string _intOutputPrefix;

    /// <summary>
    /// Created once in CreateClient and then reused for each relaunch through ReconnectToDriver.
    /// </summary>
    protected AllenBradleyRPCClient client;
    /// <summary>
    /// A new GUID for each launch, handed both to the process as -iid and to the client.
    /// </summary>
    protected Guid iid;
    /// <summary>
    /// Set by subclasses in Awake and used as the key segment in ToCommandLines.
    /// </summary>
    protected string proxyName;

    /// <summary>
    /// Time.time when a shutdown began, measured against _waitingForShutdownTimer.
    /// </summary>
    private float _shutdownTimestamp;

    private DiagnosticsProcess _serverProcess;

    /// <summary>
    /// Limits the launch-failure popup to once. Later failures are only logged until this is reset
    /// on enable, on Connect, or when the process is found.
    /// </summary>
    private bool _errorMessageSent   = false;

    /// <summary>
    /// Same once-only rule, applied to connection errors and the missing-address message.
    /// </summary>
    protected bool cannotConnectMessageSent = false;

    /// <summary>
    /// Accumulated in UpdateIO while disconnected and compared against reconnectTime, in seconds.
    /// </summary>
    protected float reconnectElapsedTime = 0f;
    protected float reconnectTime        = 2.5f;
    #endregion

    #region Properties
    public string IPAddress { get; set; }

    public string CIPPath { get; set; }

    public override bool IsServer
    {
        get { return false; }
    }

    /// <summary>
    /// Each chunk holds parallel Values, Results and Infos arrays, resized by the count-changed
    /// overrides below.
    /// </summary>
    public AllenBradleyRPCClient.DataChunk<bool> BitInputData { get; protected set; }

    public AllenBradleyRPCClient.DataChunk<bool> BitOutputData { get; protected set; }

    public AllenBradleyRPCClient.DataChunk<float> FloatInputData { get; protected set; }

    public AllenBradleyRPCClient.DataChunk<float> FloatOutputData { get; protected set; }

    public AllenBradleyRPCClient.DataChunk<int> IntInputData { get; protected set; }

    public AllenBradleyRPCClient.DataChunk<int> IntOutputData { get; protected set; }

    protected virtual string DefaultBitInputPrefix
    {
        get { return "BOOL_IN_"; }
    }

    protected virtual string DefaultBitOutputPrefix
    {
        get { return "BOOL_OUT_"; }
    }

    protected virtual string DefaultFloatInputPrefix
    {
        get { return "FLOAT_IN_"; }
    }

    protected virtual string DefaultFloatOutputPrefix
    {
        get { return "FLOAT_OUT_"; }
    }

    protected virtual string DefaultIntInputPrefix
    {
        get { return "INT_IN_"; }
    }

    protected virtual string DefaultIntOutputPrefix
    {
        get { return "INT_OUT_"; }
    }

    public virtual string BitInputPrefix
    {
        get { return _bitInputPrefix; }
        set { _bitInputPrefix = value; }
    }

    public virtual string BitOutputPrefix
    {
        get { return _bitOutputPrefix; }
        set { _bitOutputPrefix = value; }
    }

    public virtual string FloatInputPrefix
    {
        get { return _floatInputPrefix; }
        set { _floatInputPrefix = value; }
    }

    public virtual string FloatOutputPrefix
    {
        get { return _floatOutputPrefix; }
        set { _floatOutputPrefix = value; }
    }

    public virtual string IntInputPrefix
    {
        get { return _intInputPrefix; }
        set { _intInputPrefix = value; }
    }

    public virtual string IntOutputPrefix
    {
        get { return _intOutputPrefix; }
        set { _intOutputPrefix = value; }
    }

    /// <summary>
    /// True from a successful launch until UpdateIO finds the launched process id among running
    /// fio-allenbradley processes.
    /// </summary>
    public bool WaitingForProcess { get; private set; }


    #endregion

    #region GenericDriver

    protected override void Awake()
    {
        // The empty chunks exist before base.Awake so that any count-changed override reached from
        // the base setup can resize them.
        BitInputData = new AllenBradleyRPCClient.DataChunk<bool>(new bool[] {}, new bool[] {}, new string[] {});
        BitOutputData = new AllenBradleyRPCClient.DataChunk<bool>(new bool[] {}, new bool[] {}, new string[] {});

        FloatInputData = new AllenBradleyRPCClient.DataChunk<float>(new float[] {}, new bool[] {}, new string[] {});
        FloatOutputData = new AllenBradleyRPCClient.DataChunk<float>(new float[] {}, new bool[] {}, new string[] {});

        IntInputData = new AllenBradleyRPCClient.DataChunk<int>(new int[] {}, new bool[] {}, new string[] {});
        IntOutputData = new AllenBradleyRPCClient.DataChunk<int>(new int[] {}, new bool[] {}, new string[] { });

        base.Awake();

        IPAddress = string.Empty;
        EnableConnect = false;
        _shutdownTimestamp = -_waitingForShutdownTimer;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // First call at 0 s, so the process is launched as soon as the driver is enabled.
        InvokeRepeating("PeriodicServerProcessCheck", 0f, 5f);

        _errorMessageSent = false;

        // Makes the first auto-connect check pass at once rather than after a full reconnectTime.
        ReloadReconnectTime();
    }

    protected override void OnDisable()
    {
        client?.Shutdown();
        CancelInvoke("PeriodicServerProcessCheck");

        // Starts the shutdown clock, then polls every 0.1 s until TryShutingDownClient cancels
        // itself.
        _shutdownTimestamp = Time.time;
        InvokeRepeating("TryShutingDownClient", 0, 0.1f);
    }

    protected override void UpdateIO()
    {
        base.UpdateIO();

        if (_serverProcess == null)
        {
            return;
        }

        if (WaitingForProcess)
        {
            // The process counts as started only once its own id is listed. Connect is enabled and
            // error state cleared at that point, and the cycle ends either way.
            DiagnosticsProcess[] processes = DiagnosticsProcess.GetProcessesByName("fio-allenbradley");
            foreach (DiagnosticsProcess p in processes)
            {
                if (p.Id == _serverProcess.Id)
                {
                    Connected = false;
                    EnableConnect = true;
                    WaitingForProcess = false;
                    HasError = false;
                    _errorMessageSent = false;
                    break;
                }
            }
            return;
        }

        // The cycle is skipped while the server is not running or the client is still handling a
        // request.
        if (!client.IsServerRunning || client.IsBusy)
        {
            return;
        };

        client.Update();

        if (Connected)
        {
            // Input points are copied into the chunks first, so the request carries this cycle's
            // values.
            UpdateWriteData();

            client.DoReadWrite(
                BitInputData,   BitInputPrefix,   BitInputOffset, 
                FloatInputData, FloatInputPrefix, FloatInputOffset, 
                IntInputData,   IntInputPrefix,   IntInputOffset,
                BitOutputData,  BitOutputPrefix,  BitOutputOffset, 
                FloatOutputData,FloatOutputPrefix,FloatOutputOffset, 
                IntOutputData,  IntOutputPrefix,  IntOutputOffset
            );
        }
        else
        {
            // Counted with fixedDeltaTime per call: with a 0.02 s step, the 2.5 s default is
            // reached after 125 cycles.
            reconnectElapsedTime += Time.fixedDeltaTime;

            // The timer restarts only when AutoConnect is on, so with it off the time keeps adding
            // up.
            if (AutoConnect && reconnectElapsedTime >= reconnectTime)
            {
                reconnectElapsedTime = 0;

                DoAutoConnect();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Kills every process with this name, not only the one this driver started, before
        // unhooking the client events.
        DiagnosticsProcess[] processes = DiagnosticsProcess.GetProcessesByName("fio-allenbradley");
        if (processes.Length > 0)
        {
            for (int i = 0; i < processes.Length; i++)
            {
                processes[i].Kill();
            }
        }

        if (client != null)
        {
            client.Shutdown();
            client.OnServerUnavailable -= OnServerUnavailable;
            client.OnConnect         -= OnConnect;
            client.OnDisconnect      -= OnDisconnect;
            client.OnReadWrite       -= OnReadWrite;
            client.OnShutdown        -= OnShutdown;
        }
    }

    #endregion

    /// <summary>
    /// Setting elapsed to reconnectTime + 1 (3.5 with the 2.5 default) makes the next AutoConnect
    /// check fire at once. It also re-arms the connect-error message.
    /// </summary>
    protected void ReloadReconnectTime()
    {
        cannotConnectMessageSent = false;
        reconnectElapsedTime = reconnectTime + 1f;
    }

    /// <summary>
    /// Polled during shutdown. If the server stopped, the process is killed and polling ends. If 5
    /// s have passed, it is killed with a log entry. Otherwise, while the client is idle,
    /// client.Update runs to process the shutdown reply. Any exception also kills the process and
    /// ends polling.
    /// </summary>
    private void TryShutingDownClient()
    {
        try
        {
            if (client.IsServerRunning)
            {
                if (Time.time > _shutdownTimestamp + _waitingForShutdownTimer)
                {
                    KillProcess();
                    Debug.Log(string.Format("{0}: Waiting for server shutdown confirmation timeout. Process killed", Localization.Get("$DW_DRIVER_" + DriverName)));
                    CancelInvoke("TryShutingDownClient");
                }
                else if (!client.IsBusy)
                {
                    client.Update();
                }
            }
            else
            {
                KillProcess();
                CancelInvoke("TryShutingDownClient");
            }
        }
        catch (Exception ex)
        {
            KillProcess();
            Debug.Log(string.Format("{0}: Error on trying to shutdown server: {1}", Localization.Get("$DW_DRIVER_" + DriverName), ex.ToString()));
            CancelInvoke("TryShutingDownClient");
        }
    }

    /// <summary>
    /// Clearing the reference lets PeriodicServerProcessCheck launch a new process within its next
    /// 5 s tick.
    /// </summary>
    private void OnServerProcessExited(object sender, EventArgs e)
    {
        _serverProcess.Exited -= OnServerProcessExited;
        _serverProcess = null;
    }

    /// <summary>
    /// Does nothing when no process is held. _serverProcess itself is cleared later by the Exited
    /// handler, not here.
    /// </summary>
    private void KillProcess()
    {
        if (_serverProcess == null)
        {
            return;
        }

        _serverProcess.Kill();
        EnableConnect = false;
        Connected = false;
        IsConnecting = false;
    }

    /// <summary>
    /// A null process means none was launched or the last one exited, so the connection flags are
    /// reset and a new launch begins.
    /// </summary>
    private void PeriodicServerProcessCheck()
    {
        if (_serverProcess == null)
        {
            EnableConnect = false;
            Connected = false;
            IsConnecting = false;
            CreateClient();
        }
    }

    /// <summary>
    /// A fresh iid is made, then the process is started with it. A first call builds the client and
    /// subscribes its events. Later calls pass the new iid to the existing client, so the handlers
    /// are never subscribed twice.
    /// </summary>
    protected void CreateClient()
    {
        iid = Guid.NewGuid();
        StartExternalDriver();

        if (client == null)
        {
            client = new AllenBradleyRPCClient(iid);
            client.OnServerUnavailable += OnServerUnavailable;
            client.OnConnect += OnConnect;
            client.OnDisconnect += OnDisconnect;
            client.OnReadWrite += OnReadWrite;
            client.OnShutdown += OnShutdown;
        }
        else
        {
            client.ReconnectToDriver(iid);
        }
    }

    private void StartExternalDriver()
    {
        if (dontLaunchDriver)
        {
            return;
        }
        try
        {
            FactoryIO.Scripting.App scripting = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.App>();
            string path = string.Format("{0}/AllenBradley/fio-allenbradley.exe", scripting.ExternalDriversPath);
            // For example "-iid:<guid> -rate:10", plus " -debug" when debug is set.
            string args = string.Format("-iid:{0} -rate:{1}", iid.ToString(), rate);
            if (debug)
            {
                args += " -debug";
            }
            _serverProcess = DiagnosticsProcess.Start(path, args);
            // Without EnableRaisingEvents, .NET does not raise Exited, and the process reference
            // would never be cleared.
            _serverProcess.EnableRaisingEvents = true;
            _serverProcess.Exited += OnServerProcessExited;
            WaitingForProcess = true;
        }
        catch (Exception ex)
        {
            // Only the first failure is shown to the user. Repeats from the 5 s check go to the
            // log, and HasError is set every time.
            if(!_errorMessageSent)
            {
                _errorMessageSent = true;
                DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format("Failed to start fio-allenbradley:{0}", ex.Message), true);
            }
            else
            {
                Debug.Log(string.Format("Failed to start fio-allenbradley:{0}", ex.Message));
            }
            HasError = true;
        }
    }

    private void OnServerUnavailable()
    {
        Debug.Log("Server driver is unavailable.");
        DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), "Server driver is unavailable.", true);
        HasError = true;
        // Kills the process, whose exit clears _serverProcess so the periodic check can relaunch.
        KillProcess();
    }

    private void OnConnect(bool success, string error)
    {
        // An "Already connected" error, compared case-insensitively, is treated as a success.
        if (success || string.Equals(error, "Already connected", StringComparison.OrdinalIgnoreCase))
        {
            Connected = true;
            HasError = false;
            ReloadReconnectTime();
        }
        else
        {
            Connected = false;
            // A failed connect turns AutoConnect off, so UpdateIO stops retrying on its own.
            AutoConnect = false;

            if (!cannotConnectMessageSent)
            {
                DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format("Error connecting: {0}", error), true);
                cannotConnectMessageSent = true;
                HasError = true;
            }
        }

        IsConnecting = false;
    }

    private void OnDisconnect(bool success, string error)
    {
        if (success)
        {
            Connected = false;
            HasError = false;
        }
        else
        {
            // A failed disconnect falls back to the same shutdown polling that OnDisable uses.
            client.Shutdown();
            _shutdownTimestamp = Time.time;
            InvokeRepeating("TryShutingDownClient", 0, 0.1f);
        }

        IsConnecting = false;
    }

    /// <summary>
    /// On success each non-null chunk is copied in (write chunks into the Input data, read chunks
    /// into the Output data), then the output points are updated. An error containing "Driver is
    /// disconnected" is handled as a clean disconnect; any other error starts a shutdown. Both
    /// report to the user.
    /// </summary>
    private void OnReadWrite(bool success, AllenBradleyRPCClient.DataChunk<bool> readBoolData, AllenBradleyRPCClient.DataChunk<float> readFloatData, AllenBradleyRPCClient.DataChunk<int> readIntData, AllenBradleyRPCClient.DataChunk<bool> writeBoolData, AllenBradleyRPCClient.DataChunk<float> writeFloatData, AllenBradleyRPCClient.DataChunk<int> writeIntData, string error)
    {
        if (success)
        {
            if (writeBoolData != null)
            {
                Copy(writeBoolData, BitInputData);
            }
            if (writeFloatData != null)
            {
                Copy(writeFloatData, FloatInputData);
            }
            if (writeIntData != null)
            {
                Copy(writeIntData, IntInputData);
            }

            if (readBoolData != null)
            {
                Copy(readBoolData, BitOutputData);
            }
            if (readFloatData != null)
            {
                Copy(readFloatData, FloatOutputData);
            }
            if (readIntData != null)
            {
                Copy(readIntData, IntOutputData);
            }

            UpdateReadData();

            HasError = false;
        }
        else if (error.Contains("Driver is disconnected"))
        {
            OnDisconnect(true, error);
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), "Lost connection", true);
            HasError = true;
        }
        else
        {
            OnDisconnect(false, error);
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), "Error in Read/Write: " + error, true);
            HasError = true;
        }
    }

    /// <summary>
    /// Copies only up to the shorter Values array: from 20 into 16 copies 16. Results and Infos use
    /// the same indexes, so each chunk's three arrays are expected to share one length.
    /// </summary>
    internal static void Copy<T>(AllenBradleyRPCClient.DataChunk<T> from, AllenBradleyRPCClient.DataChunk<T> to)
    {
        for (int i = 0; i < from.Values.Length && i < to.Values.Length; i++)
        {
            to.Values[i]  = from.Values[i];
            to.Results[i] = from.Results[i];
            to.Infos[i]   = from.Infos[i];
        }
    }

    private void OnShutdown(bool success, string error)
    {
        if (success)
        {
            Debug.Log("Allen-Bradley client shutdown");
            EnableConnect = false;
            Connected = false;
            IsConnecting = false;
        }
        else
        {
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), "Error shutting down: " + error, true);
        }
    }

    /// <summary>
    /// Point i takes chunk value i, and empty (null) point slots are skipped.
    /// </summary>
    private void UpdateReadData()
    {
        for (int i = 0; i < BitOutputArray.Length; i++)
        {
            if (BitOutputArray[i] != null)
            {
                BitOutputArray[i].Value = BitOutputData.Values[i];
            }
        }

        for (int i = 0; i < FloatOutputArray.Length; i++)
        {
            if (FloatOutputArray[i] != null)
            {
                FloatOutputArray[i].Value = FloatOutputData.Values[i];
            }
        }

        for (int i = 0; i < IntOutputArray.Length; i++)
        {
            if (IntOutputArray[i] != null)
            {
                IntOutputArray[i].Value = IntOutputData.Values[i];
            }
        }
    }

    /// <summary>
    /// Empty point slots send false or 0 in their position, so positions stay aligned with point
    /// indexes.
    /// </summary>
    private void UpdateWriteData()
    {
        for (int i = 0; i < BitInputArray.Length; i++)
        {
            BitInputData.Values[i] = BitInputArray[i] != null ? BitInputArray[i].Value : false;
        }

        for (int i = 0; i < FloatInputArray.Length; i++)
        {
            FloatInputData.Values[i] = FloatInputArray[i] != null ? FloatInputArray[i].Value : 0;
        }

        for (int i = 0; i < IntInputArray.Length; i++)
        {
            IntInputData.Values[i] = IntInputArray[i] != null ? IntInputArray[i].Value : 0;
        }
    }

    #region Methods
    /// <summary>
    /// Needs a running server and a non-empty IPAddress. Missing the address reports an error and
    /// returns. The message flags are cleared so a new failure can be shown.
    /// </summary>
    public override void Connect()
    {
        if (!client.IsServerRunning)
        {
            return;
        }

        if (string.IsNullOrEmpty(IPAddress))
        {
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_SetPLCAddress"), true);
            HasError = true;
            return;
        }

        IsConnecting = true;
        _errorMessageSent = false;
        cannotConnectMessageSent = false;

        DoConnect();
    }

    private void DoAutoConnect()
    {
        if (!client.IsServerRunning)
        {
            return;
        }

        // With no address, AutoConnect is turned off, and the first time this happens it is
        // reported and the attempt ends.
        if (string.IsNullOrEmpty(IPAddress))
        {
            AutoConnect = false;
            if (!cannotConnectMessageSent)
            {
                DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_SetPLCAddress"), true);
                cannotConnectMessageSent = true;
                HasError = true;
                IsConnecting = false;
                return;
            }
        }

        IsConnecting = true;
        _errorMessageSent = false;

        DoConnect();
    }

    /// <summary>
    /// Implemented by each PLC family to call client.Connect with its own protocol name. The result
    /// arrives through OnConnect.
    /// </summary>
    protected abstract void DoConnect();

    public override void Disconnect()
    {
        base.Disconnect();
        ResetToReadWriteData();
        // IsConnecting stays true until OnDisconnect clears it.
        IsConnecting = true;
        client.Disconnect();
    }
    #endregion

    #region Points I/O mapping
    protected override void BitInputCountChanged()
    {
        base.BitInputCountChanged();
        // Each count change resizes the matching chunk so its length follows the point count.
        BitInputData.Resize(BitInputCount);
    }

    protected override void BitOutputCountChanged()
    {
        base.BitOutputCountChanged();
        BitOutputData.Resize(BitOutputCount);
    }

    protected override void FloatInputCountChanged()
    {
        base.FloatInputCountChanged();
        FloatInputData.Resize(FloatInputCount);
    }

    protected override void FloatOutputCountChanged()
    {
        base.FloatOutputCountChanged();
        FloatOutputData.Resize(FloatOutputCount);
    }

    protected override void IntInputCountChanged()
    {
        base.IntInputCountChanged();
        IntInputData.Resize(IntInputCount);
    }

    protected override void IntOutputCountChanged()
    {
        base.IntOutputCountChanged();
        IntOutputData.Resize(IntOutputCount);
    }

    #endregion

    #region Serialization/Desserialization
    public override void ResetProperties()
    {
        base.ResetProperties();

        // Defaults CIP path "0" and the family's default prefixes.
        CIPPath = "0";
        BitInputPrefix    = DefaultBitInputPrefix;
        BitOutputPrefix   = DefaultBitOutputPrefix;
        FloatInputPrefix  = DefaultFloatInputPrefix;
        FloatOutputPrefix = DefaultFloatOutputPrefix;
        IntInputPrefix    = DefaultIntInputPrefix;
        IntOutputPrefix   = DefaultIntOutputPrefix;
        cannotConnectMessageSent = false;
    }

    protected override void ConfigPointIOCountLimits()
    {
        base.ConfigPointIOCountLimits();

        minBitInputCount = 0;
        // Bit points range from 0 to 256, float and int points from 0 to 64 in each direction.
        maxBitInputCount = 256;

        minBitOutputCount = 0;
        maxBitOutputCount = 256;

        minFloatInputCount = 0;
        maxFloatInputCount = 64;

        minFloatOutputCount = 0;
        maxFloatOutputCount = 64;

        minIntInputCount = 0;
        maxIntInputCount = 64;

        minIntOutputCount = 0;
        maxIntOutputCount = 64;
    }

    public override void ResetPointIOCount()
    {
        base.ResetPointIOCount();
        // Defaults of 16 bits and 4 floats and 4 ints in each direction.
        BitInputCount  = 16;
        BitOutputCount = 16;

        FloatInputCount  = 4;
        FloatOutputCount = 4;

        IntInputCount  = 4;
        IntOutputCount = 4;
    }

    public override void ResetPointIOOffset()
    {
        base.ResetPointIOOffset();
        BitInputOffset  = 0;
        BitOutputOffset = 0;

        FloatInputOffset  = 0;
        FloatOutputOffset = 0;

        IntInputOffset  = 0;
        IntOutputOffset = 0;
    }

    protected override void DoSerialization(XmlWriter writer)
    {
        base.DoSerialization(writer);

        writer.WriteStartElement("Properties");
        {
            writer.WriteAttributeString("BitInputPrefix",    BitInputPrefix);
            writer.WriteAttributeString("BitOutputPrefix",   BitOutputPrefix);
            writer.WriteAttributeString("FloatInputPrefix",  FloatInputPrefix);
            writer.WriteAttributeString("FloatOutputPrefix", FloatOutputPrefix);
            writer.WriteAttributeString("IntInputPrefix",    IntInputPrefix);
            writer.WriteAttributeString("IntOutputPrefix",   IntOutputPrefix);
        }
        writer.WriteEndElement();
    }

    protected override void DoDeserialization(XmlNode node, Version version)
    {
        base.DoDeserialization(node, version);

        XmlNode props = node.SelectSingleNode("Properties");
        if (props != null)
        {
            // Once Properties exists, all six attributes are required; a missing one throws when
            // .Value is read.
            BitInputPrefix    = props.Attributes["BitInputPrefix"].Value;
            BitOutputPrefix   = props.Attributes["BitOutputPrefix"].Value;
            FloatInputPrefix  = props.Attributes["FloatInputPrefix"].Value;
            FloatOutputPrefix = props.Attributes["FloatOutputPrefix"].Value;
            IntInputPrefix    = props.Attributes["IntInputPrefix"].Value;
            IntOutputPrefix   = props.Attributes["IntOutputPrefix"].Value;
        }
    }
    #endregion

    public override void ToCommandLines(StringBuilder sb)
    {
        // Emits lines such as drivers.allen_bradley_logix5000.ip_address = r'…', with AutoConnect
        // written as True or False.
        sb.AppendLine(string.Format("drivers.{0}.ip_address = r'{1}'", proxyName, IPAddress));
        sb.AppendLine(string.Format("drivers.{0}.cip_path = r'{1}'", proxyName, CIPPath));
        sb.AppendLine(string.Format("drivers.{0}.auto_connect = {1}", proxyName, AutoConnect.ToString()));
    }
}
