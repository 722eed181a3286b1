/*
 * Drives the OPC DA client settings panel against the driver manager's OPC client driver. A single
 * _working flag keeps one asynchronous action running at a time: browsing servers, browsing items,
 * or connecting from the server dropdown or its typed text. While the flag or the driver's Busy
 * state is set, Update disables every control each frame and shows a loading animation; otherwise
 * it enables controls according to whether the driver is connected. The server dropdown always
 * holds "None" at index 0, so dropdown entry i corresponds to _driver.Servers[i - 1]. Server
 * discovery runs in Awake, and the dropdown label is re-laid out on enable through a delayed
 * toggle.
 */
using FactoryIO;
using FactoryIO.Scripting;
using Cysharp.Threading.Tasks;
using UnityEngine;

public sealed class OPCClientDAPropertiesNG : DriverPropertiesNG
{
    private UIInput _machineNameInput;
    private UIInput _itemStartWithFilterInput;
    private UIInput _itemContainsFilterInput;
    private UIPopupList _serversDD;
    private UIButton _browseServersButton;
    private UIButton _browseItemsButton;
    private UIButton _defaultButton;
    private UIInput _itemLimitInput;

    /// <summary>
    /// The dropdown's own text input, where a user can type a server name or URL to submit.
    /// </summary>
    private UIInput _serverDDInput;

    private GameObject _workingGO;

    private OPCClientDriver _driver;
    /// <summary>
    /// Set for the length of each asynchronous action, and read by Update and by the handlers to
    /// skip overlapping calls.
    /// </summary>
    private bool _working = false;

    /// <summary>
    /// async void: Unity does not wait for it, so the panel can run Update and OnEnable before
    /// server discovery completes.
    /// </summary>
    protected override async void Awake()
    {
        base.Awake();
        _driver = DriverManager.Instance.OPCClientDADriver;
        driverProxy = new OPCClientDAProxy(_driver);
        // The display name is looked up as a localization key built from the driver's name.
        this.DriverName = Localization.Get(string.Format("$DW_DRIVER_{0}", _driver.DriverName));

        _machineNameInput = transform.Find("MachineNameInput").GetComponent<UIInput>();
        _itemStartWithFilterInput = transform.Find("ItemStartWithFilterInput").GetComponent<UIInput>();
        _itemContainsFilterInput = transform.Find("ItemContainsFilterInput").GetComponent<UIInput>();
        _serversDD = transform.Find("ServersDD").GetComponent<UIPopupList>();
        _browseServersButton = transform.Find("BrowseServersButton").GetComponent<UIButton>();
        _browseItemsButton = transform.Find("BrowseItemsButton").GetComponent<UIButton>();
        _defaultButton = transform.Find("DefaultButton").GetComponent<UIButton>();
        _itemLimitInput = transform.Find("ItemLimitInput").GetComponent<UIInput>();

        _serverDDInput = _serversDD.transform.Find("Input").GetComponent<UIInput>();

        _workingGO = transform.Find("LoadingContainer").transform.Find("LoadingAnim").gameObject;

        await FillServersCombo();

        HackMeDD();
        // FillServersCombo always puts "None" first, so the typed-text field starts as "None" once
        // discovery completes.
        _serverDDInput.value = _serversDD.items[0];
    }

    /// <summary>
    /// Turning the dropdown object off and on again makes it lay out its label, and marking the
    /// input selected keeps that label showing.
    /// </summary>
    private void HackMeDD()
    {
        // force label position
        _serversDD.gameObject.SetActive(false);
        _serversDD.gameObject.SetActive(true);
        _serverDDInput.isSelected = true;
    }

    protected override void Update()
    {
        base.Update();
        // The loading animation is shown exactly while a panel action is running.
        _workingGO.SetActive(_working);

        if (_working || _driver.Busy)
        {
            DisableAll();
            return;
        }

        // When connected, the machine name is locked and item browsing, limit and filters are
        // enabled; when disconnected, only the machine name and server selection stay usable.
        if (_driver.Connected)
        {
            this._machineNameInput.IsEnabled = false;
            this._browseServersButton.isEnabled = true;
            this._serverDDInput.IsEnabled = true;
            this._serversDD.IsEnabled = true;
            this._browseItemsButton.isEnabled = true;
            this._itemLimitInput.IsEnabled = true;
            this._itemStartWithFilterInput.IsEnabled = true;
            this._itemContainsFilterInput.IsEnabled = true;
            this._defaultButton.isEnabled = true;
        }
        else
        {
            this._machineNameInput.IsEnabled = true;
            this._browseServersButton.isEnabled = true;
            this._serverDDInput.IsEnabled = true;
            this._serversDD.IsEnabled = true;
            this._browseItemsButton.isEnabled = false;
            this._itemLimitInput.IsEnabled = false;
            this._itemStartWithFilterInput.IsEnabled = false;
            this._itemContainsFilterInput.IsEnabled = false;
            this._defaultButton.isEnabled = true;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ShowSelectedServer();
        // Invoke finds the method by its string name, so renaming HackMeDD would silently stop
        // this delayed label fix.
        Invoke("HackMeDD", 0.5f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void DisableAll()
    {
        this._machineNameInput.IsEnabled = false;
        this._itemStartWithFilterInput.IsEnabled = false;
        this._itemContainsFilterInput.IsEnabled = false;
        this._browseServersButton.isEnabled = false;
        this._browseItemsButton.isEnabled = false;
        this._itemLimitInput.IsEnabled = false;
        this._defaultButton.isEnabled = false;
        this._serverDDInput.IsEnabled = false;
        this._serversDD.IsEnabled = false;
    }

    private void ShowSelectedServer()
    {
        if (_driver.CurrentServer != null)
        {
            // Finds the connected server by display name and selects its first match. If no entry
            // matches, the selection stays as it was, but the typed-text field still shows the
            // name.
            for (int i = 0; i < _serversDD.items.Count; i++)
            {
                if (_serversDD.items[i] == _driver.CurrentServer.Name)
                {
                    _serversDD.SelectedIndex = i;
                    break;
                }
            }
            _serverDDInput.value = _driver.CurrentServer.Name;
        }
        else
        {
            // With no server connected, "None" is selected.
            _serversDD.SelectedIndex = 0;
        }
    }

    private async UniTask FillServersCombo()
    {
        // Discovery runs against the trimmed machine name text and must finish before the list is
        // rebuilt from _driver.Servers.
        await _driver.DiscoverServersAsync(_machineNameInput.value.Trim());

        _serversDD.items.Clear();
        // "None" at index 0 shifts every server by one, which is why the handlers below use
        // SelectedIndex - 1 and i - 1.
        _serversDD.items.Add("None");
        foreach (var server in _driver.Servers)
        {
            _serversDD.items.Add(server.Name);
        }

        // The selection is restored only when it is unset (negative). "None" is chosen with no
        // current server, and the connected server is chosen otherwise.
        if (_serversDD.SelectedIndex < 0 && _serversDD.items.Count > 0
            && _driver.CurrentServer == null)
        {
            _serversDD.SelectedIndex = 0;
        }
        else if (_serversDD.SelectedIndex < 0 && _serversDD.items.Count > 0
            && _driver.CurrentServer != null )
        {
            ShowSelectedServer();
        }
    }

    public async void BrowseServersClicked()
    {
        if (_working)
        {
            return;
        }

        _working = true;

        // disconnect to speed up things
        await _driver.DisconnectAsync(true);

        await FillServersCombo();

        _working = false;
    }

    public async UniTaskVoid BrowseItemsClicked()
    {
        if (_working)
        {
            return;
        }

        _working = true;

        // The filters are stored on the driver before discovery, so UpdateContents shows them
        // again later.
        _driver.StartsWithFilter = _itemStartWithFilterInput.value;
        _driver.ContainsFilter = _itemContainsFilterInput.value;

        await _driver.DiscoverItems(_driver.StartsWithFilter, _driver.ContainsFilter);

        _working = false;
    }

    public async UniTaskVoid ServersDDChanged()
    {
        if (_driver.Busy || _working)
        {
            return;
        }

        _working = true;

        // Index 0 is "None": it disconnects and clears the driver's HasUrl flag.
        if (_serversDD.SelectedIndex == 0)
        {
            await _driver.DisconnectAsync(true);
            _driver.HasUrl = false;
        }
        else
        {
            int index = _serversDD.SelectedIndex - 1;
            if (index >= 0)
            {
                if (_driver.CurrentServer == null)
                {
                    await _driver.ConnectAsync(_driver.Servers[index]);
                }
                else
                {
                    OPCServerID currentOPCServerID = _driver.CurrentServer;
                    OPCServerID selectedOPCServerID = _driver.Servers[index];
                    // Servers are compared by URL, so choosing the server that is already
                    // connected does not reconnect.
                    if (selectedOPCServerID.Url != currentOPCServerID.Url)
                    {
                        await _driver.ConnectAsync(selectedOPCServerID);
                    }
                }

                if (_driver.CurrentServer == null) // connect failed,
                    _serversDD.SelectedIndex = 0; // go back to none
                else
                    _serverDDInput.value = _driver.CurrentServer.Name;
            }
        }
        _working = false;
    }

    public async UniTaskVoid ServersDDSubmitted()
    {
        if (_driver.Busy || _working)
        {
            return;
        }

        _working = true;

        string text = _serverDDInput.value.Trim();
        // An empty entry or the literal "None" both mean disconnect, and the field is reset to
        // show "None".
        if (string.IsNullOrEmpty(text) || _serversDD.items[0] == text)
        {
            _serverDDInput.value = _serversDD.items[0];
            await _driver.DisconnectAsync(false);
        }
        else
        {
            // is it a known server? or simply the same as we are connected on?
            if (_driver.CurrentServer != null)
            {
                if (text == _driver.CurrentServer.Url
                    || text == _driver.CurrentServer.Name)
                {
                    // Text that matches the current server's name or URL reconnects to the current
                    // server through the no-argument overload.
                    await _driver.ConnectAsync();
                    _working = false;
                    return;
                }
            }

            // The search starts at 1 to skip "None"; the match at position i maps to
            // _driver.Servers[i - 1].
            for (int i = 1; i < _serversDD.items.Count; i++)
            {
                if (_serversDD.items[i] == text)
                {
                    await _driver.ConnectAsync(_driver.Servers[i - 1]);
                    _working = false;
                    return;
                }
            }

            // Nope, let's cook the OPC id and hope it's a valid url, (no COM!)
            var opcServerID = new OPCServerID
            {
                Name = text,
                Url = text
            };

            // Clearing the selection signals that the typed server is not one of the listed ones.
            _serversDD.SelectedIndex = -1;
            await _driver.ConnectAsync(opcServerID);
        }

        _working = false;
    }

    public override void CheckControls()
    {
        base.CheckControls();
        // The item limit is clamped to 0..256 before it is stored, e.g. "500" gives 256 and "-3"
        // gives 0. The text field itself is not rewritten, and unparsable text leaves ItemCount
        // unchanged.
        if (int.TryParse(_itemLimitInput.value, out int result))
        {
            _driver.ItemCount = Mathf.Clamp(result, 0, 256);
        }
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        _itemStartWithFilterInput.value = _driver.StartsWithFilter;
        _itemContainsFilterInput.value = _driver.ContainsFilter;
        _itemLimitInput.value = _driver.ItemCount.ToString();
    }
}
