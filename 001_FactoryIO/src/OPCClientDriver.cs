/*
 * Connects simulated input and output points to items on an OPC server, reached either through a
 * UA client or a DA client, and copies values both ways on every IO update. Items, InputPointIO
 * and OutputPointIO are parallel arrays: index i of each describes one server item and the points
 * bound to it. Discovery, connection and XML loading replace those arrays together. While one of
 * these operations is running, the Busy flag makes UpdateIO return without touching them.
 * Connection state lives in _client, Connected and HasError, and UpdateIO stays idle until a
 * successful ConnectAsync clears HasError.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;

public class OPCClientDriver : DriverBase
{
    /// <summary>
    /// Serves two limits: the clamp for ItemCount, and the number of characters kept from an error
    /// message in ShowMessageToUser.
    /// </summary>
    public const int MaxItemCount = 256;
    /// <summary>
    /// Copied to DAClient.Debug once, in Awake, so later changes to this field do not reach the
    /// client.
    /// </summary>
    public bool debug;
    FactoryIO.Scripting.App _app;
    /// <summary>
    /// Points at either UAClient or DAClient while a connection exists, and is set back to null by
    /// DisconnectAsync; UpdateIO treats null as not connected.
    /// </summary>
    OPCClient _client;
    /// <summary>
    /// Found once in Awake, including inactive objects, and read only during deserialization; the
    /// other members use DriverManager.Instance.
    /// </summary>
    DriverManager _driverManager;

    /// <summary>
    /// Backing field for ItemCount, so every assignment passes through the clamp in the property.
    /// </summary>
    int _itemCount;
    protected override void Awake()
    {
        base.Awake();

        // Needs a GameObject tagged "Scripting" that carries the App component, because both
        // clients are built from its paths a few lines below.
        _app = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.App>();
        _driverManager = FindAnyObjectByType<DriverManager>(FindObjectsInactive.Include);

        // Empty arrays rather than null let Clear, serialization and UpdateIO loop zero times
        // before anything is loaded.
        Items = new OPCItem[0];
        InputPointIO = new PointIO[0];
        OutputPointIO = new PointIO[0];
        AutoConnect = false;
        EnableConnect = true;
        Started = false;

        ResetProperties();

        DAClient = new DAClient(_app.ExternalDriversPath);
        UAClient = new UAClient(_app.FilesPath);
        Servers = new List<OPCServerID>();

        // UAClient gets no matching debug setting here.
        DAClient.Debug = debug;
    }

    protected override async void OnEnable()
    {
        base.OnEnable();

        // The DA client is started before any connection attempt. ConnectAsync without an argument
        // returns at once while CurrentServer is null, so enabling only reconnects a server that
        // was loaded or connected earlier.
        DAClient.Startup();

        if(!Connected)
        {
            await ConnectAsync();
        }
    }

    protected override async void OnDisable()
    {
        base.OnDisable();

        // Passes false so the items, bindings and CurrentServer survive, which lets OnEnable
        // reconnect to the same server later.
        if (Connected)
            await DisconnectAsync(false);

        // Called without await, after the disconnect has finished.
        DAClient.ShutdownHostAsync();
    }

    protected override async void OnDestroy()
    {
        base.OnDestroy();

        // Disconnects with clearAll true, which resets every bound point value. Any exception is
        // swallowed so teardown goes on.
        try
        {
            if (Connected)
                await DisconnectAsync(true);
        }
        catch { }
    }

    protected override async void UpdateIO()
    {
        // AutoConnect stays true only until the first ConnectAsync finishes, because its finally
        // block sets HasUrl regardless of the result.
        AutoConnect = !HasUrl;

        // Skips the cycle while another update is awaiting the server, while discovery, loading or
        // connecting holds Busy, and after a failure until a reconnect clears HasError.
        if (_client == null || !_client.Connected || HasError || UpdatingIO || Busy)
            return;

        try
        {
            UpdatingIO = true;

            // copy inputs to items and convert types
            OPCUpdateRequest updateRequest = new OPCUpdateRequest(Items.Length);
            // Relies on InputPointIO being at least as long as Items. Unbound inputs leave their
            // slot in the request at its default.
            for (int i = 0; i < updateRequest.Size; i++)
            {
                if (InputPointIO[i] != null)
                {
                    if (InputPointIO[i].Type == PointIO.DataType.Bit)
                        updateRequest.Values[i] = ((BitIO)InputPointIO[i]).Value;
                    else if (InputPointIO[i].Type == PointIO.DataType.Int)
                        updateRequest.Values[i] = ((IntIO)InputPointIO[i]).Value;
                    else if (InputPointIO[i].Type == PointIO.DataType.Float)
                        updateRequest.Values[i] = ((FloatIO)InputPointIO[i]).Value;
                }
            }

            // read the inputs from plc and send outputs to item
            OPCUpdateResponse updateResponse = await _client.UpdateIOAsync(updateRequest);

            // The item arrays can be replaced during the await above. A response whose size no
            // longer matches Items is dropped, so values are never written to the wrong index.
            bool updated = Items != null && Items.Length != 0 && updateResponse.Size == Items.Length;

            // copy items to outputs and convert types
            if (updated)
            {
                for (int i = 0; i < updateResponse.Size; i++)
                {
                    Items[i].Status = updateResponse.Status[i];
                    Items[i].InputError = updateResponse.InputErrors[i];
                    Items[i].OutputError = updateResponse.OutputErrors[i];

                    // Status and errors are still copied for unbound items; only the value is
                    // skipped.
                    if (OutputPointIO[i] == null)  // if the output is not connected to a PLC input, skip..
                        continue;

                    // A conversion failure, such as a string that is not a number, is stored on
                    // that item's OutputError. The loop goes on with the next item instead of
                    // failing the cycle.
                    try
                    {
                        switch (OutputPointIO[i].Type)
                        {
                            case PointIO.DataType.Bit:
                                ((BitIO)OutputPointIO[i]).Value = Convert.ToBoolean(updateResponse.Values[i]);
                                break;

                            case PointIO.DataType.Int:
                                ((IntIO)OutputPointIO[i]).Value = Convert.ToInt32(updateResponse.Values[i]);
                                break;

                            case PointIO.DataType.Float:
                                ((FloatIO)OutputPointIO[i]).Value = Convert.ToSingle(updateResponse.Values[i]);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Items[i].OutputError = ex.Message;
                    }
                }
            }
        }
        catch (ArgumentNullException)  // can happen when changing items on runtime, just ignore
        {
        }
        catch (IndexOutOfRangeException)  // can happen when changing items on runtime, just ignore
        {
        }
        catch (Exception ex)
        {
            // Any other failure marks the driver errored and disconnected. This blocks further
            // updates until ConnectAsync succeeds again.
            Debug.Log(ex.ToString());
            ShowMessageToUser(ex);
            HasError = true;
            Connected = false;
        }
        finally
        {
            // Released in every case so the next frame can start an update.
            UpdatingIO = false;
        }
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        base.ToCommandLines(sb);

        // Each setting is written as a "drivers.opc_client.*" assignment line. Paths, names and
        // credentials go inside r'...' quotes, while the timeouts are written bare.
        sb.AppendLine(string.Format("drivers.opc_client.ua_session_name = r'{0}'", UAClient.SessionName));
        sb.AppendLine(string.Format("drivers.opc_client.ua_session_timeout = {0}", UAClient.SessionTimeout));
        sb.AppendLine(string.Format("drivers.opc_client.ua_operation_timeout = {0}", UAClient.OperationTimeout));
        sb.AppendLine(string.Format("drivers.opc_client.ua_disconnect_timeout = {0}", UAClient.DisconnectTimeout));
        sb.AppendLine(string.Format("drivers.opc_client.ua_reconnect_timeout = {0}", UAClient.ReconnectTimeout));

        sb.AppendLine(string.Format("drivers.opc_client.ua_cert_app_path = r'{0}'", UAClient.AppCertificatesPath));
        sb.AppendLine(string.Format("drivers.opc_client.ua_cert_rejected_path = r'{0}'", UAClient.RejectedCertificatesPath));
        sb.AppendLine(string.Format("drivers.opc_client.ua_cert_trusted_issuer_path = r'{0}'", UAClient.TrustedIssuerCertificatesPath));
        sb.AppendLine(string.Format("drivers.opc_client.ua_cert_trusted_peer_path = r'{0}'", UAClient.TrustedPeerCertificatesPath));
        sb.AppendLine(string.Format("drivers.opc_client.ua_cert_path = r'{0}'", UAClient.CertificatePath));

        sb.AppendLine(string.Format("drivers.opc_client.ua_username = r'{0}'", UAClient.Username));
        sb.AppendLine(string.Format("drivers.opc_client.ua_password = r'{0}'", UAClient.Password));
        sb.AppendLine(string.Format("drivers.opc_client.ua_user_identity_cert_path = r'{0}'", UAClient.UserIdentityCertificatePath));
    }

    protected override void DoSerialization(XmlWriter writer)
    {
        writer.WriteStartElement("Server");
        // Without a current server, Url and Name are written as empty strings. DoDeserialization
        // then finds an empty url and neither builds a server nor connects.
        writer.WriteAttributeString("Url", CurrentServer != null ? CurrentServer.Url : string.Empty);
        writer.WriteAttributeString("Name", CurrentServer != null ? CurrentServer.Name : string.Empty);
        // The names are crossed on purpose relative to the properties: "ItemCount" holds the real
        // number of items, while "MaxItemCount" holds the ItemCount discovery limit.
        // DoDeserialization reads them back the same way.
        writer.WriteAttributeString("ItemCount", Items.Length.ToString());
        writer.WriteAttributeString("MaxItemCount", ItemCount.ToString());
        writer.WriteAttributeString("StartsWithFilter", StartsWithFilter);
        writer.WriteAttributeString("ContainsFilter", ContainsFilter);
        writer.WriteEndElement();

        for (int i = 0; i < Items.Length; i++)
        {
            // Items are stored as elements Item0, Item1 and so on, with no shared parent. Loading
            // looks them up by the same generated names.
            writer.WriteStartElement("Item" + i.ToString());
            // An unbound point is written as Guid.Empty, which keeps the attribute present and
            // parseable on load.
            writer.WriteAttributeString("InputPointIOKey", InputPointIO[i] != null ? InputPointIO[i].Key.ToString() : Guid.Empty.ToString());
            writer.WriteAttributeString("OutputPointIOKey", OutputPointIO[i] != null ? OutputPointIO[i].Key.ToString() : Guid.Empty.ToString());
            writer.WriteAttributeString("ItemName", Items[i].ID);
            writer.WriteAttributeString("ItemDisplayName", Items[i].DisplayName);
            writer.WriteAttributeString("ItemDataType", Items[i].DataType.ToString());

            writer.WriteEndElement();
        }
    }

    string GetDisplayName(string itemID)
    {
        // Keeps only the text after the last dot: "Plant.Tank.Level" gives "Level". A name without
        // a dot is returned unchanged, and a trailing dot gives an empty string.
        int i = itemID.LastIndexOf('.');
        if (i > -1)
            return itemID.Substring(i + 1, itemID.Length - i - 1);
        return itemID;
    }

    protected override async void DoDeserialization(XmlNode node, Version version)
    {
        // Held for the whole load, including the awaited disconnect and connect, so UpdateIO does
        // not read half-built arrays.
        Busy = true;

        try
        {
            // Clears items, bindings and CurrentServer before the new data is read.
            await DisconnectAsync(true);

            string url = null;
            string serverName = null;
            bool IsDA = false;

            // Two layouts are accepted, and a ProgID attribute on Server selects the first. That
            // layout has no Url, Name, MaxItemCount or ItemDataType attributes.
            if (node.SelectSingleNode("Server").Attributes["ProgID"] != null) // v2.2.7.0 or older
            {
                // DA only driver
                url = node.SelectSingleNode("Server").Attributes["ProgID"].Value;
                serverName = url;
                IsDA = (!url.ToLower().StartsWith("opc.tcp") && !url.ToLower().StartsWith("http") && !url.ToLower().StartsWith("ua:")) || url.ToLower().StartsWith("opcda") || url.ToLower().StartsWith("da:");

                StartsWithFilter = node.SelectSingleNode("Server").Attributes["StartsWithFilter"].Value;
                ContainsFilter = node.SelectSingleNode("Server").Attributes["ContainsFilter"].Value;
                // In this layout ItemCount is only the number of Item elements to scan, clamped to
                // 0..256 by the property.
                ItemCount = int.Parse(node.SelectSingleNode("Server").Attributes["ItemCount"].Value);

                List<OPCItem> items = new List<OPCItem>();
                List<Guid> inputPointIOKeys = new List<Guid>();
                List<Guid> outputPointIOKeys = new List<Guid>();

                for (int i = 0; i < ItemCount; i++)
                {
                    XmlNode itemNode = node.SelectSingleNode("Item" + i.ToString());

                    string itemName = itemNode.Attributes["ItemName"].Value;
                    // Items with an empty name are skipped. The kept items are therefore
                    // renumbered, and their keys go into parallel lists so the bindings follow the
                    // renumbered indices.
                    if (!string.IsNullOrEmpty(itemName))
                    {
                        if (itemName.StartsWith("nsu"))
                        {
                            // Removes everything up to the first ';'. "nsu=urn:x;s=Tank.Level"
                            // becomes "s=Tank.Level". Without a ';', IndexOf gives -1 and the
                            // whole name is kept.
                            int j = itemName.IndexOf(';');
                            itemName = itemName.Substring(j + 1, itemName.Length - 1 - j);
                        }
                        items.Add(new OPCItem
                        {
                            ID = itemName,
                            DisplayName = itemName
                        });
                        inputPointIOKeys.Add(new Guid(itemNode.Attributes["InputPointIOKey"].Value));
                        outputPointIOKeys.Add(new Guid(itemNode.Attributes["OutputPointIOKey"].Value));
                    }
                }

                Items = items.ToArray();
                InputPointIO = new PointIO[items.Count];
                OutputPointIO = new PointIO[items.Count];

                for (int i = 0; i < items.Count; i++)
                {
                    InputPointIO[i] = DriverManager.Instance.GetPointIO(inputPointIOKeys[i]);
                    OutputPointIO[i] = DriverManager.Instance.GetPointIO(outputPointIOKeys[i]);
                }
            }
            else
            {
                url = node.SelectSingleNode("Server").Attributes["Url"].Value;
                serverName = node.SelectSingleNode("Server").Attributes["Name"].Value;
                IsDA = (!url.ToLower().StartsWith("opc.tcp") && !url.ToLower().StartsWith("http") && !url.ToLower().StartsWith("ua:")) || url.ToLower().StartsWith("opcda") || url.ToLower().StartsWith("da:");

                StartsWithFilter = node.SelectSingleNode("Server").Attributes["StartsWithFilter"].Value;
                ContainsFilter = node.SelectSingleNode("Server").Attributes["ContainsFilter"].Value;

                // Here MaxItemCount restores the discovery limit and ItemCount sizes the arrays,
                // mirroring DoSerialization.
                ItemCount = int.Parse(node.SelectSingleNode("Server").Attributes["MaxItemCount"].Value);
                int itemCount = int.Parse(node.SelectSingleNode("Server").Attributes["ItemCount"].Value);

                Items = new OPCItem[itemCount];
                InputPointIO = new PointIO[itemCount];
                OutputPointIO = new PointIO[itemCount];

                for (int i = 0; i < itemCount; i++)
                {
                    XmlNode itemNode = node.SelectSingleNode("Item" + i.ToString());

                    OPCDataType dataType = OPCDataType.Undefined;
                    // A missing ItemDataType attribute leaves the type Undefined.
                    if(itemNode.Attributes["ItemDataType"] != null)
                        Enum.TryParse(itemNode.Attributes["ItemDataType"].Value, out dataType);

                    Items[i] = new OPCItem
                    {
                        DataType = dataType,
                        ID = itemNode.Attributes["ItemName"].Value,
                        DisplayName = itemNode.Attributes["ItemDisplayName"].Value
                    };

                    Guid key = new Guid(itemNode.Attributes["InputPointIOKey"].Value);
                    InputPointIO[i] = DriverManager.Instance.GetPointIO(key);

                    key = new Guid(itemNode.Attributes["OutputPointIOKey"].Value);
                    OutputPointIO[i] = DriverManager.Instance.GetPointIO(key);
                }
            }

            // DA display names are shortened to the text after their last dot, in both layouts.
            if(IsDA)
            {
                foreach (var item in Items)
                {
                    item.DisplayName = GetDisplayName(item.DisplayName);
                }
            }

            if (!string.IsNullOrEmpty(url))
            {
                // fix url from text fields
                if (url.ToLower().StartsWith("ua:") || url.ToLower().StartsWith("da:"))
                    url = url.Substring(4).Trim();

                if (url.ToLower().StartsWith("opcda"))
                    url = url.Substring(8).Trim().Split('/', StringSplitOptions.None).Last();

                if (serverName.ToLower().StartsWith("ua:") || serverName.ToLower().StartsWith("da:"))
                    serverName = serverName.Substring(4).Trim();


                CurrentServer = new OPCServerID { Url = url, Name = serverName, IsDA = IsDA };
                // A server is always recorded, but connecting happens only while this driver is
                // the active one in the manager.
                if (_driverManager.CurrentDriver == DriverManager.Driver.OPCClientDA)
                {
                    await ConnectAsync();
                }
            }
        }
        catch (Exception ex)
        {
            ShowMessageToUser(ex);
        }
        finally
        {
            Busy = false;
        }
    }

    public override void Clear()
    {
        // Bound points get their values reset before the arrays are dropped, so outputs do not
        // keep the last values read from the server.
        for (int i = 0; i < Items.Length; i++)
        {
            if (InputPointIO[i] != null)
                InputPointIO[i].ValueReset();

            if (OutputPointIO[i] != null)
                OutputPointIO[i].ValueReset();

        }
        Items = new OPCItem[0];
        InputPointIO = new PointIO[0];
        OutputPointIO = new PointIO[0];

        base.Clear();
    }

    public override void ResetProperties()
    {
        base.ResetProperties();
        // Default discovery limit of 32 items, inside the 0..256 clamp.
        ItemCount = 32;
        StartsWithFilter = string.Empty;
        ContainsFilter = string.Empty;
    }

    public void DiscoverServers(string url)
    {
        // Each discovery helper catches its own exception and returns an empty array. A UA failure
        // therefore still lets DA discovery run when both are tried.
        OPCServerID[] DiscoverUA(string u)
        {
            try
            {
                return UAClient.DiscoverUAServers(u);
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                ShowMessageToUser(ex);
                HasError = true;
            }
            return Array.Empty<OPCServerID>();
        }

        OPCServerID[] DiscoverDA(string u)
        {
            try
            {
                return DAClient.DiscoverDAServers(u);
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                ShowMessageToUser(ex);
                HasError = true;
            }
            return Array.Empty<OPCServerID>();
        }

        Busy = true;
        // Results always replace earlier ones, even when both discoveries fail.
        Servers.Clear();

        bool emptyAddress = string.IsNullOrEmpty(url);
        // An empty address searches both kinds of server. A URL with opc.tcp, http or https
        // searches UA only, and anything else is handed to DA discovery.
        bool ua_isOpc = url.ToLower().StartsWith("opc.tcp://") || url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://");

        if (emptyAddress
             || ua_isOpc)
            Servers.AddRange(DiscoverUA(url));
        if (emptyAddress
            || !ua_isOpc)
            Servers.AddRange(DiscoverDA(url));

        Busy = false;
    }

    public async UniTask DiscoverServersAsync(string url)
    {
        // Runs the blocking discovery on a thread-pool thread, so Servers, Busy and HasError are
        // changed off the main thread.
        await UniTask.RunOnThreadPool(() =>
        {
            DiscoverServers(url);
        });
    }

    public async UniTask ConnectAsync()
    {
        if (CurrentServer == null)
            return;

        await ConnectAsync(CurrentServer);
    }

    public async UniTask ConnectAsync(OPCServerID serverId)
    {
        Busy = true;
        Connected = false;
        IsConnecting = true;

        try
        {
            if (CurrentServer != null)
            {
                // Reconnecting to the same URL while healthy only restores Connected; the finally
                // block still resets the flags.
                if (_client != null && _client.Connected && CurrentServer.Url == serverId.Url && !HasError)
                {
                    Connected = true;
                    return;
                }
                // The disconnect clears all, so Items are empty when the new server is connected
                // and the items must be discovered again.
                if (CurrentServer.Url != serverId.Url) // new url, so disconnect before connecting to the new server
                    await DisconnectAsync(true);
            }

            _client = !serverId.IsDA ? UAClient : DAClient;
            // The item array is passed to the client. The UA or DA client is chosen from the
            // server id, not from the URL text.
            await _client.ConnectAsync(serverId.Url, Items);

            Connected = true;
            // CurrentServer changes only after a successful connect. After a failure the earlier
            // value is kept, unless the URL changed, because in that case the disconnect above has
            // already cleared it.
            CurrentServer = serverId;
            HasError = false;
        }
        catch (Exception ex)
        {
            ShowMessageToUser(ex);
            Connected = false;
            HasError = true;
        }
        finally
        {
            // Set even on failure, which turns AutoConnect off at the next UpdateIO.
            HasUrl = true;
            Busy = false;
            IsConnecting = false;
        }
    }

    public async UniTask DisconnectAsync(bool clearAll)
    {
        // The clear happens even when no client exists, so loading and destruction always start
        // from empty arrays.
        if (clearAll)
        {
            Clear();
            CurrentServer = null;
        }

        if (_client == null)
            return;

        Busy = true;
        Connected = false;
        IsConnecting = true;

        try
        {
            if (_client.Connected)
                await _client.DisconnectAsync();

            HasError = false;
        }
        catch (Exception ex)
        {
            ShowMessageToUser(ex);
            HasError = true;
        }
        finally
        {
            // The client reference is always dropped, even when the disconnect throws, so the next
            // ConnectAsync picks a client again.
            _client = null;
            Busy = false;
            Connected = false;
            IsConnecting = false;
        }
    }

    public async UniTask DiscoverItems(string startWithFilter, string containsFilter)
    {
        Busy = true;
        try
        {
            Dictionary<string, PointIO> _cachedInputs = new Dictionary<string, PointIO>();
            Dictionary<string, PointIO> _cachedOutputs = new Dictionary<string, PointIO>();



            // Remembers the current bindings by item ID. An ID that appears twice makes Add throw,
            // which ends in the catch below with HasError set.
            for (int i = 0; i < Items.Length; i++)
            {
                if (InputPointIO[i] != null)
                    _cachedInputs.Add(Items[i].ID, InputPointIO[i]);
                if (OutputPointIO[i] != null)
                    _cachedOutputs.Add(Items[i].ID, OutputPointIO[i]);
            }


            // Asks the connected client for at most ItemCount items that match both filters.
            List<OPCItem> newItems = await _client.DiscoverItemsAsync(startWithFilter, containsFilter, ItemCount);
            if (newItems != null)
            {
                // Items the server returns again keep their bound points, and items no longer
                // returned lose them. A null result leaves the current items untouched.
                Items = newItems.ToArray();
                InputPointIO = new PointIO[Items.Length];
                OutputPointIO = new PointIO[Items.Length];

                for (int i = 0; i < Items.Length; i++)
                {
                    if (_cachedInputs.ContainsKey(Items[i].ID))
                        InputPointIO[i] = _cachedInputs[Items[i].ID];

                    if (_cachedOutputs.ContainsKey(Items[i].ID))
                        OutputPointIO[i] = _cachedOutputs[Items[i].ID];
                }
            }

            // An empty result still replaces the items with an empty set. The user gets a message
            // naming the filters, but HasError stays false.
            if (newItems != null && newItems.Count == 0)
            {
                ShowMessageToUser(new Exception("No items/nodes found on server '" + CurrentServer.Name + "' using filters: \n" +
                    "    Start with: '" + startWithFilter + "'\n" +
                    "    Contains: '" + containsFilter + "'"));
            }

            HasError = false;
        }
        catch (Exception ex)
        {
            ShowMessageToUser(ex);
            HasError = true;
        }
        finally
        {
            Busy = false;
        }
    }

    public void SetPointIOInput(int index, PointIO pointIO)
    {
        // An index outside the array is silently ignored, and a null pointIO unbinds that slot.
        if (index >= 0 && index < InputPointIO.Length)
            InputPointIO[index] = pointIO;
    }

    public void SetPointIOOutput(int index, PointIO pointIO)
    {
        if (index >= 0 && index < OutputPointIO.Length)
            OutputPointIO[index] = pointIO;
    }

    public void ShowMessageToUser(Exception ex)
    {
        string msg = ex.Message;
        // Only the shown text is shortened: a 300-character message becomes its first 256
        // characters plus "...", while the log keeps the full exception.
        if (msg.Length > MaxItemCount)
            msg = msg.Substring(0, MaxItemCount) + "...";
        Debug.Log(ex.ToString());
        // The title comes from the localization key built from DriverName, and the message is sent
        // to the driver manager's listeners.
        DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), msg, true);
    }

    public override string DriverName => "OPCClientDA";
    public override bool IsServer => false;
    /// <summary>
    /// Clamps every assignment to 0..256: 300 becomes 256 and -5 becomes 0.
    /// </summary>
    public int ItemCount { get => _itemCount; set => _itemCount = Mathf.Clamp(value, 0, MaxItemCount); }

    public DAClient DAClient { get; private set; }
    public UAClient UAClient { get; private set; }
    public List<OPCServerID> Servers { get; private set; }
    public OPCServerID CurrentServer { get; set; }
    public string StartsWithFilter { get; set; }
    public string ContainsFilter { get; set; }
    public OPCItem[] Items { get; set; }
    public PointIO[] InputPointIO { get; set; }
    public PointIO[] OutputPointIO { get; set; }
    /// <summary>
    /// Set by discovery, loading, connecting and disconnecting; UpdateIO returns while it is set.
    /// </summary>
    public bool Busy { get; private set; }
    public bool UpdatingIO { get; private set; }
    /// <summary>
    /// Set by ConnectAsync after any attempt, and drives AutoConnect in UpdateIO.
    /// </summary>
    public bool HasUrl { get; set; }
}
