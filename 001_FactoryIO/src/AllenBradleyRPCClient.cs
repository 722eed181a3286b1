/*
 * Sends four kinds of named request to a driver process through a FastRPC Client bound to a Guid,
 * and turns the replies into events. Each public request method fills a Message with keyed fields
 * and hands it to the client. Client_OnMessageReceived dispatches each reply by its Name to a
 * Process method, which reads "ok" and an optional "error" and raises the matching event. A null
 * reply raises OnServerUnavailable instead. Update forwards to the client's own Update, and
 * ReconnectToDriver swaps in a new client that keeps the same handler subscription.
 */
using FastRPC;
using System;

/// <summary>
/// Client side of the request/response link to a separate driver process; each request is a
/// named Message and each reply is routed by name to the matching event.
/// </summary>
public class AllenBradleyRPCClient
{
    #region Public Delegates

    /// <summary>
    /// Raised with the "ok" flag of a Connect reply and its "error" text, or with an empty string
    /// when the reply has no "error" field.
    /// </summary>
    public delegate void ConnectHandler(bool success, string error);

    public delegate void DisconnectHandler(bool success, string error);

    /// <summary>
    /// Read chunks carry values from the driver, while write chunks carry only per-item results and
    /// infos. A chunk is null when the reply was not ok or had no keys for that area.
    /// </summary>
    public delegate void ReadWriteHandler(bool success, DataChunk<bool> readBoolData, DataChunk<float> readFloatData, DataChunk<int> readIntData, DataChunk<bool> writeBoolData, DataChunk<float> writeFloatData, DataChunk<int> writeIntData, string error);

    public delegate void ServerUnavailableHandler();

    public delegate void ShutdownHandler(bool success, string error);

    #endregion

    #region Public Events

    /// <summary>
    /// Every event here uses explicit accessors that add or remove handlers on a private delegate
    /// field while holding a lock on this instance. The Process methods invoke those fields
    /// directly.
    /// </summary>
    public event ServerUnavailableHandler OnServerUnavailable
    {
        add
        {
            lock (this)
            {
                _serverUnavailableHandler += value;
            }
        }

        remove
        {
            lock (this)
            {
                _serverUnavailableHandler -= value;
            }
        }
    }

    public event ConnectHandler OnConnect
    {
        add
        {
            lock (this)
            {
                _connectHandler += value;
            }
        }

        remove
        {
            lock (this)
            {
                _connectHandler -= value;
            }
        }
    }

    public event DisconnectHandler OnDisconnect
    {
        add
        {
            lock (this)
            {
                _disconnectHandler += value;
            }
        }

        remove
        {
            lock (this)
            {
                _disconnectHandler -= value;
            }
        }
    }

    public event ReadWriteHandler OnReadWrite
    {
        add
        {
            lock (this)
            {
                _readWriteHandler += value;
            }
        }

        remove
        {
            lock (this)
            {
                _readWriteHandler -= value;
            }
        }
    }

    public event ShutdownHandler OnShutdown
    {
        add
        {
            lock (this)
            {
                _shutdownHandler += value;
            }
        }

        remove
        {
            lock (this)
            {
                _shutdownHandler -= value;
            }
        }
    }

    #endregion

    #region Public Classes
    
    /// <summary>
    /// Holds three parallel arrays for one data area: the values, a per-item result flag and a
    /// per-item info string.
    /// </summary>
    public class DataChunk<T>
    {
        #region Public Constructors
    
        public DataChunk(T[] values, bool[] results, string[] infos)
        {
            Values = values;
    
            Results = results;
    
            Infos = infos;
        }

        #endregion

        #region Public Fields
        
        public T[] Values;
    
        public bool[] Results;
    
        public string[] Infos;

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Resizes all three arrays to the same length through DriverUtils.ResizeArray and keeps
        /// the returned arrays, so the arrays stay aligned index by index after a count change.
        /// </summary>
        public void Resize(int newLength)
        {
            Values = DriverUtils.ResizeArray(Values, newLength);
    
            Results = DriverUtils.ResizeArray(Results, newLength);
    
            Infos = DriverUtils.ResizeArray(Infos, newLength);
        }

        #endregion
    }
    
    #endregion
    
    #region Public Constructors
    
    /// <summary>
    /// The client is created and subscribed first. The four request messages are built after it and
    /// reused by later calls, except the ReadWrite one, which DoReadWrite replaces on each call.
    /// </summary>
    public AllenBradleyRPCClient(Guid newiid)
    {
        ReconnectToDriver(newiid);
    
        _connectRequest = new Message("Connect");
    
        _disconnectRequest = new Message("Disconnect");
    
        _readWriteRequest = new Message("ReadWrite");
    
        _shutdownRequest = new Message("Shutdown");
    }
    
    #endregion

    #region Public Properties
    
    /// <summary>
    /// These properties forward to the current client, so they follow whichever client
    /// ReconnectToDriver installed last.
    /// </summary>
    public bool IsBusy => _client.IsBusy;

    public bool IsServerRunning => _client.IsServerRunning;

    public bool Cancelling => _client.Cancelling;
    
    #endregion

    #region Public Methods
    
    /// <summary>
    /// Returns quietly when there is no client; otherwise the client's own Update runs here.
    /// </summary>
    public void Update()
    {
        if (_client == null)
            return;
    
	    _client.Update();
    }
    
    /// <summary>
    /// Fills "ip", "path" and "driver" on the shared Connect message. This overload sets no "eni"
    /// field.
    /// </summary>
    public void Connect(string ipAddress, string cipPath, string driver)
    {
        _connectRequest.SetString("ip", ipAddress);
    
        _connectRequest.SetString("path", cipPath);
    
        _connectRequest.SetString("driver", driver);
    
        _client.Send(_connectRequest);
    }
    
    /// <summary>
    /// Same as the three-argument overload, plus an "eni" bool on the same shared message object.
    /// </summary>
    public void Connect(string ipAddress, string cipPath, string driver, bool eni)
    {
        _connectRequest.SetString("ip", ipAddress);
    
        _connectRequest.SetString("path", cipPath);
    
        _connectRequest.SetString("driver", driver);
    
        _connectRequest.SetBool("eni", eni);
    
        _client.Send(_connectRequest);
    }
    
    public void Disconnect()
    {
        _client.Send(_disconnectRequest);
    }
    
    /// <summary>
    /// Each chunk and its Values array must be non-null, since Values.Length is read without a
    /// check. Keys have the form direction/type/field: r or w, then b for bool, r for float or i
    /// for int, as the Set calls show. A read area sends count, prefix and offset, and a write area
    /// also sends its values. Example: 16 bool reads at prefix P and offset 0 give r/b/count 16,
    /// r/b/prefix P and r/b/offset 0, while an empty float chunk adds no r/r keys.
    /// </summary>
    public void DoReadWrite(DataChunk<bool> writeBoolData, string writeBoolPrefix, int writeBoolOffset, DataChunk<float> writeFloatData, string writeFloatPrefix, int writeFloatOffset, DataChunk<int> writeIntData, string writeIntPrefix, int writeIntOffset, DataChunk<bool> readBoolData, string readBoolPrefix, int readBoolOffset, DataChunk<float> readFloatData, string readFloatPrefix, int readFloatOffset, DataChunk<int> readIntData, string readIntPrefix, int readIntOffset) 
    {
        // A fresh request message is built for each call, so an area set in an earlier call does
        // not stay in the request when its chunk is now empty.
        _readWriteRequest = new Message("ReadWrite");
    
        if (readBoolData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("r/b/count", readBoolData.Values.Length);
    
            _readWriteRequest.SetString("r/b/prefix", readBoolPrefix);
    
            _readWriteRequest.SetInt("r/b/offset", readBoolOffset);
        }
    
        if (readFloatData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("r/r/count", readFloatData.Values.Length);
    
            _readWriteRequest.SetString("r/r/prefix", readFloatPrefix);
    
            _readWriteRequest.SetInt("r/r/offset", readFloatOffset);
        }
    
        if (readIntData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("r/i/count", readIntData.Values.Length);
    
            _readWriteRequest.SetString("r/i/prefix", readIntPrefix);
    
            _readWriteRequest.SetInt("r/i/offset", readIntOffset);
        }
    
        if (writeBoolData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("w/b/count", writeBoolData.Values.Length);
    
            _readWriteRequest.SetString("w/b/prefix", writeBoolPrefix);
    
            _readWriteRequest.SetInt("w/b/offset", writeBoolOffset);
    
            _readWriteRequest.SetBoolArray("w/b/values", writeBoolData.Values);
        }
    
        if (writeFloatData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("w/r/count", writeFloatData.Values.Length);
    
            _readWriteRequest.SetString("w/r/prefix", writeFloatPrefix);
    
            _readWriteRequest.SetInt("w/r/offset", writeFloatOffset);
    
            _readWriteRequest.SetFloatArray("w/r/values", writeFloatData.Values);
        }
    
        if (writeIntData.Values.Length != 0)
        {
            _readWriteRequest.SetInt("w/i/count", writeIntData.Values.Length);
    
            _readWriteRequest.SetString("w/i/prefix", writeIntPrefix);
    
            _readWriteRequest.SetInt("w/i/offset", writeIntOffset);
    
            _readWriteRequest.SetIntArray("w/i/values", writeIntData.Values);
        }
    
        _client.Send(_readWriteRequest);
    }

    public void Shutdown()
    {
        _client.Send(_shutdownRequest);
    }
    
    /// <summary>
    /// The old client is cancelled and unsubscribed before it is disposed, so later callbacks from
    /// it are no longer routed to this instance. The new client is then built for the given Guid
    /// and subscribed to the same handler. The constructor also creates the first client through
    /// this method.
    /// </summary>
    public void ReconnectToDriver(Guid newiid)
    {
        _iid = newiid;
    
        if (_client != null)
        {
            _client.Cancel();
    
            _client.OnMessageReceived -= Client_OnMessageReceived;
    
            _client.Dispose();
    
            _client = null;
        }
    
        _client = new Client(_iid);

        _client.OnMessageReceived += Client_OnMessageReceived;
    }
    
    public void Cancel()
    {
        _client.Cancel();
    }
    
    #endregion

    #region Private Methods

    /// <summary>
    /// A null message is treated as the server being unavailable, and only OnServerUnavailable
    /// fires. A reply whose name matches none of the four request names falls through the switch
    /// and raises nothing.
    /// </summary>
    private void Client_OnMessageReceived(Message message)
    {
        if (message == null)
        {
            _serverUnavailableHandler?.Invoke();

            return;
        }

        switch (message.Name)
        {
            case "Connect":
                {
                    ProcessConnect(message);
    
                    break;
                }
    
            case "Disconnect":
                {
                    ProcessDisconnect(message);
    
                    break;
                }
    
            case "ReadWrite":
                {
                    ProcessReadWrite(message);
    
                    break;
                }
    
            case "Shutdown":
                {
                    ProcessShutdown(message);
    
                    break;
                }
        }
    }
    
    /// <summary>
    /// Reads "ok" and, when present, "error". A reply without "error" passes an empty string. The
    /// Disconnect and Shutdown handlers below follow the same pattern, each with its own event.
    /// </summary>
    private void ProcessConnect(Message message)
    {
        if (message == null)
        {
            _connectHandler?.Invoke(false, "Getting a null message from server.");
    
            return;
        }
    
        bool ok = message.GetBool("ok");
    
        string err = message.Contains("error") ? message.GetString("error") : string.Empty;
    
        _connectHandler?.Invoke(ok, err);
    }
    
    private void ProcessDisconnect(Message message)
    {
        if (message == null)
        {
            _disconnectHandler?.Invoke(false, "Getting a null message from server.");
    
            return;
        }
    
        bool ok = message.GetBool("ok");
    
        string err = message.Contains("error") ? message.GetString("error") : string.Empty;
    
        _disconnectHandler?.Invoke(ok, err);
    }
    
    /// <summary>
    /// When "ok" is false, every chunk stays null, and only the flag and the error text reach the
    /// handler.
    /// </summary>
    private void ProcessReadWrite(Message message)
    {
        if (message == null)
        {
            _readWriteHandler?.Invoke(false, null, null, null, null, null, null, "Getting a null message from server.");
    
            return;
        }
    
        bool ok = message.GetBool("ok");
    
        string err = message.Contains("error") ? message.GetString("error") : string.Empty;
    
        DataChunk<bool> r_b_d = null;
    
        DataChunk<float> r_r_d = null;
    
        DataChunk<int> r_i_d = null;
    
        DataChunk<bool> w_b_d = null;
    
        DataChunk<float> w_r_d = null;
    
        DataChunk<int> w_i_d = null;
    
        if (ok)
        {
            // A read area is built only when its values key is present. Its results and infos
            // arrays come from the matching keys of the same area.
            if (message.Contains("r/b/values"))
            {
                bool[] values = message.GetBoolArray("r/b/values");
    
                bool[] results = message.GetBoolArray("r/b/results");
    
                string[] infos = message.GetStringArray("r/b/infos");
    
                r_b_d = new DataChunk<bool>(values, results, infos);
            }
    
            if (message.Contains("r/r/values"))
            {
                float[] values = message.GetFloatArray("r/r/values");
    
                bool[] results = message.GetBoolArray("r/r/results");
    
                string[] infos = message.GetStringArray("r/r/infos");
    
                r_r_d = new DataChunk<float>(values, results, infos);
            }
    
            if (message.Contains("r/i/values"))
            {
                int[] values = message.GetIntArray("r/i/values");
    
                bool[] results = message.GetBoolArray("r/i/results");
    
                string[] infos = message.GetStringArray("r/i/infos");
    
                r_i_d = new DataChunk<int>(values, results, infos);
            }
    
            // Write replies carry no values, so a Values array with the same length as results is
            // filled with the type's default. Example: three w/b results give Values {false,
            // false, false}.
            if (message.Contains("w/b/results"))
            {
                bool[] results = message.GetBoolArray("w/b/results");
    
                bool[] values = new bool[results.Length];
    
                string[] infos = message.GetStringArray("w/b/infos");
    
                w_b_d = new DataChunk<bool>(values, results, infos);
            }
    
            if (message.Contains("w/r/results"))
            {
                bool[] results = message.GetBoolArray("w/r/results");
    
                float[] values = new float[results.Length];
    
                string[] infos = message.GetStringArray("w/r/infos");
    
                w_r_d = new DataChunk<float>(values, results, infos);
            }
    
            if (message.Contains("w/i/results"))
            {
                bool[] results = message.GetBoolArray("w/i/results");
    
                int[] values = new int[results.Length];
    
                string[] infos = message.GetStringArray("w/i/infos");
    
                w_i_d = new DataChunk<int>(values, results, infos);
            }
        }
    
        _readWriteHandler?.Invoke(ok, r_b_d, r_r_d, r_i_d, w_b_d, w_r_d, w_i_d, err);
    }
    
    private void ProcessShutdown(Message message)
    {
        if (message == null)
        {
            _shutdownHandler?.Invoke(false, "Getting a null message from server.");
    
            return;
        }
    
        bool ok = message.GetBool("ok");
    
        string err = message.Contains("error") ? message.GetString("error") : string.Empty;
    
        _shutdownHandler?.Invoke(ok, err);
    }
    
    #endregion

    #region Private Fields
    
    private ServerUnavailableHandler _serverUnavailableHandler;
    
    private ConnectHandler _connectHandler;
    
    private DisconnectHandler _disconnectHandler;
    
    private ReadWriteHandler _readWriteHandler;
    
    private ShutdownHandler _shutdownHandler;

    /// <summary>
    /// The Guid last passed to ReconnectToDriver; each new Client is built from it.
    /// </summary>
    private Guid _iid;
    
    private Client _client;
    
    /// <summary>
    /// The Connect, Disconnect and Shutdown messages are shared across calls. The ReadWrite message
    /// is rebuilt by each DoReadWrite call.
    /// </summary>
    private Message _connectRequest, _disconnectRequest, _readWriteRequest, _shutdownRequest;
    
    #endregion
}
