/*
 * Drives the driver configuration window. It lists the drivers as localization keys in a
 * drop-down, shows the settings panel of the selected driver, and keeps the input and output tag
 * grids in step with the driver manager's IO points. The active driver is held by the driver
 * proxy: `Update` polls its index and, when the index differs from the last one applied, rebuilds
 * the panel and the status indicators. Picking a drop-down entry writes the matching enum value
 * back to the proxy, but only while the window is shown, because the change handler is attached at
 * the end of `COShow` and detached in `Hide`. Screen-size changes trigger a few frames of NGUI
 * anchor refreshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EngineIO;
using FactoryIO.Scripting;

public class DriverWindowNG : WindowBaseNG
{
    /// <summary>
    /// Pairs a driver enum value with the localization key shown in the drop-down and an optional
    /// help link. `HelpUri` stays null until `OnManualLinksLoaded` supplies one.
    /// </summary>
    private struct DriverInfo
    {
        public DriverManager.Driver Driver;
        public string Name;
        public Uri HelpUri;

        public DriverInfo(DriverManager.Driver driver, string name)
        {
            this.Driver = driver;
            this.Name = name;
            this.HelpUri = null;
        }
    }

    public bool showTagsWhenNoDriverSelected = true;

    public GameObject inputTagPrefab;
    public GameObject outputTagPrefab;
    public GameObject inputDockedTagPrefab;
    public GameObject outputDockedTagPrefab;
    public GameObject inputSocketPrefab;
    public GameObject outputSocketPrefab;

    private SceneProxy sceneProxy = null;
    private LicenseProxy licenseProxy = null;
    private DriversProxy driverProxy = null;
    private UIProxy uiProxy = null;

    public MouseScrollUI[] mouseScrolls;

    /// <summary>
    /// Tag rows already created, one dictionary per data type, keyed by the IO point's `Key`.
    /// `UpdateTags&lt;T&gt;` diffs each dictionary against the current points.
    /// </summary>
    private Dictionary<Guid, DWTagItemNG> bitTagsDic = new Dictionary<Guid, DWTagItemNG>();
    private Dictionary<Guid, DWTagItemNG> floatTagsDic = new Dictionary<Guid, DWTagItemNG>();
    private Dictionary<Guid, DWTagItemNG> intTagsDic = new Dictionary<Guid, DWTagItemNG>();

    /// <summary>
    /// Several enum values share one key, so key-to-driver lookups return the first entry in table
    /// order. For example, "$DW_DRIVER_None" resolves to `None` and never to `Open`, and the three
    /// LOGO entries all resolve to `SiemensLOGOTCP`.
    /// </summary>
    private DriverInfo[] driverInfo =
    {
        new DriverInfo( DriverManager.Driver.None,                  "$DW_DRIVER_None" ),
        new DriverInfo( DriverManager.Driver.Open,                  "$DW_DRIVER_None" ),
        new DriverInfo( DriverManager.Driver.Advantech4704and4750,  "$DW_DRIVER_Advantech4704and4750" ),
        new DriverInfo( DriverManager.Driver.Advantech4750,         "$DW_DRIVER_Advantech4704and4750" ),
        new DriverInfo( DriverManager.Driver.Advantech4704,         "$DW_DRIVER_Advantech4704and4750" ),
        new DriverInfo( DriverManager.Driver.AllenBradleyLogix5000, "$DW_DRIVER_AllenBradleyLogix5000" ),
        new DriverInfo( DriverManager.Driver.AllenBradleyMicro800,  "$DW_DRIVER_AllenBradleyMicro800" ),
        new DriverInfo( DriverManager.Driver.AllenBradleyMicroLogix,"$DW_DRIVER_AllenBradleyMicroLogix" ),
        new DriverInfo( DriverManager.Driver.AllenBradleySLC5,      "$DW_DRIVER_AllenBradleySLC5" ),
        new DriverInfo( DriverManager.Driver.Automgen,              "$DW_DRIVER_Automgen" ),
        new DriverInfo( DriverManager.Driver.ControlIO,             "$DW_DRIVER_ControlIO" ),
        new DriverInfo( DriverManager.Driver.DORRERIX,                   "$DW_DRIVER_DORRERIX" ),
        new DriverInfo( DriverManager.Driver.ModbusTCPClient,       "$DW_DRIVER_ModbusTCPClient" ),
        new DriverInfo( DriverManager.Driver.ModbusTCPServer,       "$DW_DRIVER_ModbusTCPServer" ),
        new DriverInfo( DriverManager.Driver.OPCClientDA,           "$DW_DRIVER_OPCClientDA" ),
        new DriverInfo( DriverManager.Driver.SiemensLOGOTCP,        "$DW_DRIVER_SiemensLOGOTCP" ),
        new DriverInfo( DriverManager.Driver.SiemensLOGO0BA7TCP,    "$DW_DRIVER_SiemensLOGOTCP" ),
        new DriverInfo( DriverManager.Driver.SiemensLOGO0BA8TCP,    "$DW_DRIVER_SiemensLOGOTCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS7300S7400TCP,  "$DW_DRIVER_SiemensS7300S7400TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS7300TCP,       "$DW_DRIVER_SiemensS7300S7400TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS7400TCP,       "$DW_DRIVER_SiemensS7300S7400TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS71200S71500TCP,"$DW_DRIVER_SiemensS71200S71500TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS71200TCP,      "$DW_DRIVER_SiemensS71200S71500TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS71500TCP,      "$DW_DRIVER_SiemensS71200S71500TCP" ),
        new DriverInfo( DriverManager.Driver.SiemensS7PLCSIM,       "$DW_DRIVER_SiemensS7PLCSIM" ),

    };

    /// <summary>
    /// Linear search by localization key. Returns the first matching entry's driver, or `None` when
    /// no entry uses the key.
    /// </summary>
    private DriverManager.Driver GetDriver(string name)
    {
        foreach (DriverInfo info in driverInfo)
        {
            if (info.Name == name)
            {
                return info.Driver;
            }
        }

        return DriverManager.Driver.None;
    }

    /// <summary>
    /// Returns the key of the first entry for the driver, or null when the driver has no entry.
    /// Variants sharing a combined key, such as `SiemensS71200TCP`, map to that combined key, so
    /// they select the combined drop-down item.
    /// </summary>
    public string GetDriverName(DriverManager.Driver driver)
    {
        foreach (DriverInfo info in driverInfo)
        {
            if (info.Driver == driver)
            {
                return info.Name;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the help link of the first table entry for the driver. The result is null if the
    /// driver is absent or no manual link has been loaded for its key.
    /// </summary>
    private Uri GetDriverHelpUri(DriverManager.Driver driver)
    {
        foreach (DriverInfo info in driverInfo)
        {
            if (info.Driver == driver)
            {
                return info.HelpUri;
            }
        }

        return null;
    }

    /// <summary>
    /// Properties subwindow; `PropertiesClicked` opens it and `OnPropertiesWindowClosed` applies
    /// its result.
    /// </summary>
    private DWPropertiesWindowNG propertiesWindow;
    private Advantech4750and4704ContentsNG advantech4750and4704Contents;
    private AllenBradleyLogix5000ContentsNG allenBradleyLogix5000Contents;
    private AllenBradleyMicro800ContentsNG allenBradleyMicro800Contents;
    private AllenBradleyMicroLogixContentsNG allenBradleyMicroLogixContents;
    private AllenBradleySLC5ContentsNG allenBradleySLC5Contents;
    private AutomgenContentsNG automgenContents;
    private ControlIOContentsNG controlIOContents;
    private DORRERIXContentsNG dorrerixContents;
    private ModbusTCPClientContentsNG modbusTCPClientContents;
    private ModbusTCPServerContentsNG modbusTCPServerContents;
    private OPCClientDAContentsNG opcClientDAContents;
    private SiemensLOGOContentsNG siemensLOGOTCPContents;
    private SiemensS7300S7400ContentsNG siemensS7300S7400TCPContents;
    private SiemensS71200S71500ContentsNG siemensS71200S71500TCPContents;
    private S7PLCSIMContents s7PLCSIMContents;
    /// <summary>
    /// Panel of the driver now shown, or null when the active driver has no panel. Set only by
    /// `UpdateContents`.
    /// </summary>
    private DriverContentsNG currentDriverContents = null;
    private UIPopupList currentDriverDD;
    private UIScrollBar contentsScrollbar;
    private UIButton clearButton;
    private UIButton connectButton;
    private UIButton propertiesButton;
    private UISprite connectedIcon;
    private UISprite warningIcon;
    private UISprite loadingAnim;
    private UISprite contentsBg;
    private UISprite contentsAlternateBg;
    private GameObject helpButton;
    private UIToggle visualizeToggle;
    private GameObject exportButton;

    // tags container
    private GameObject inputsGridContainer;
    private UIScrollView inputsScrollView;
    private UIGrid inputsGrid;

    private GameObject outputsGridContainer;
    private UIScrollView outputsScrollView;
    private UIGrid outputsGrid;

    /// <summary>
    /// Driver index last applied by `UpdateContents`. Starting at -1 makes the first `Update` apply
    /// the proxy's index, unless the proxy also reports -1.
    /// </summary>
    private int currentDriverIndex = -1;

    private bool visualizeScene = false;
    
    /// <summary>
    /// Hack to get around lifecycle issue where Awake is not called so no driver contents is initialized
    /// </summary>
    private DriverContentsNG[] contentsList = null;

    /// <summary>
    /// Resolves every child widget by hierarchy path, so renaming a child in the prefab makes
    /// `Find` return null and the chained call throw. Event subscriptions made here are undone in
    /// `OnDestroy`.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Requires an object tagged "Scripting" carrying the `Scene`, `License` and `UI`
        // components that the proxies wrap.
        GameObject ScriptingObject = GameObject.FindWithTag("Scripting");

        sceneProxy = new SceneProxy(ScriptingObject.GetComponent<Scene>());
        driverProxy = new DriversProxy(DriverManager.Instance);
        licenseProxy = new LicenseProxy(ScriptingObject.GetComponent<License>());
        uiProxy = new UIProxy(ScriptingObject.GetComponent<UI>());

        // The contents panels also fill `contentsList`, which exists only so the loop below can
        // visit each panel; the ControlIO panel is included even though `GetContentsFor` never
        // returns it.
        Transform backgroundTrans = background.transform;

        // hack for awake lifecycle
        contentsList = new DriverContentsNG[]{
            advantech4750and4704Contents = backgroundTrans.Find("Advantech4750and4704Contents").GetComponent<Advantech4750and4704ContentsNG>(),
            allenBradleyLogix5000Contents = backgroundTrans.Find("AllenBradleyLogix5000Contents").GetComponent<AllenBradleyLogix5000ContentsNG>(),
            allenBradleyMicro800Contents = backgroundTrans.Find("AllenBradleyMicro800Contents").GetComponent<AllenBradleyMicro800ContentsNG>(),
            allenBradleyMicroLogixContents = backgroundTrans.Find("AllenBradleyMicroLogixContents").GetComponent<AllenBradleyMicroLogixContentsNG>(),
            allenBradleySLC5Contents =backgroundTrans.Find("AllenBradleySLC5Contents").GetComponent<AllenBradleySLC5ContentsNG>(),
            automgenContents = backgroundTrans.Find("AutomgenContents").GetComponent<AutomgenContentsNG>(),
            controlIOContents = backgroundTrans.Find("ControlIOContents").GetComponent<ControlIOContentsNG>(),
            dorrerixContents = backgroundTrans.Find("DORRERIXContents").GetComponent<DORRERIXContentsNG>(),
            modbusTCPClientContents = backgroundTrans.Find("ModbusTCPClientContents").GetComponent<ModbusTCPClientContentsNG>(),
            modbusTCPServerContents = backgroundTrans.Find("ModbusTCPServerContents").GetComponent<ModbusTCPServerContentsNG>(),
            opcClientDAContents = backgroundTrans.Find("OPCClientDAContents").GetComponent<OPCClientDAContentsNG>(),
            siemensLOGOTCPContents = backgroundTrans.Find("SiemensLOGOTCPContents").GetComponent<SiemensLOGOContentsNG>(),
            siemensS7300S7400TCPContents = backgroundTrans.Find("SiemensS7300S7400TCPContents").GetComponent<SiemensS7300S7400ContentsNG>(),
            siemensS71200S71500TCPContents = backgroundTrans.Find("SiemensS71200S71500TCPContents").GetComponent<SiemensS71200S71500ContentsNG>(),
            s7PLCSIMContents = backgroundTrans.Find("SiemensS7PLCSIMContents").GetComponent<S7PLCSIMContents>(),
        };
        // The remaining lookups all start from the background, so every child path is relative to
        // it.
        propertiesWindow = backgroundTrans.Find("PropertiesWindow").GetComponent<DWPropertiesWindowNG>();

        currentDriverDD = backgroundTrans.Find("CurrentDriverDDPanel/CurrentDriverDD").GetComponent<UIPopupList>();

        contentsScrollbar = backgroundTrans.Find("ContentsScrollbar").GetComponent<UIScrollBar>();

        clearButton = backgroundTrans.Find("ClearButtonContainer/ClearButton").GetComponent<UIButton>();
        connectButton = backgroundTrans.Find("ConnectButtonContainer/ConnectButton").GetComponent<UIButton>();
        propertiesButton = backgroundTrans.Find("PropertiesButtonContainer/PropertiesButton").GetComponent<UIButton>();

        connectedIcon = backgroundTrans.Find("ConnectedIcon").GetComponent<UISprite>();
        warningIcon = backgroundTrans.Find("WarningIcon").GetComponent<UISprite>();
        loadingAnim = backgroundTrans.Find("LoadingContainer/LoadingAnim").GetComponent<UISprite>();

        // tags container
        inputsGridContainer = backgroundTrans.Find("InputsGridContainer").gameObject;
        inputsScrollView = inputsGridContainer.transform.Find("TagsGridPanel").GetComponent<UIScrollView>();
        inputsGrid = inputsGridContainer.transform.Find("TagsGridPanel/Grid").GetComponent<UIGrid>();

        contentsBg = backgroundTrans.Find("ContentsBg").GetComponent<UISprite>();
        contentsAlternateBg = backgroundTrans.Find("ContentsAlternateBg").GetComponent<UISprite>();

        helpButton = backgroundTrans.Find("StatusbarBg/HelpButton").gameObject;
        visualizeToggle = backgroundTrans.Find("StatusbarBg/VisualizeToggle").GetComponent<UIToggle>();
        exportButton = backgroundTrans.Find("StatusbarBg/ExportButton").gameObject;

        // tags container
        outputsGridContainer = backgroundTrans.Find("OutputsGridContainer").gameObject;
        outputsScrollView = outputsGridContainer.transform.Find("TagsGridPanel").GetComponent<UIScrollView>();
        outputsGrid = outputsGridContainer.transform.Find("TagsGridPanel/Grid").GetComponent<UIGrid>();

        // event handlers
        DriverManager.Instance.IONamesChanged += UpdateTags;
        DriverManager.Instance.DriverStatusChanged += OnDriverStatusChanged;
        sceneProxy.register_in_current_savedscene_changed(OnCurrentSavedSceneChanged);
        inputsGrid.onReposition += OnGridRepositioned;
        outputsGrid.onReposition += OnGridRepositioned;
        propertiesWindow.WindowClosed += OnPropertiesWindowClosed;

        // The window starts with the normal contents background; `VisualizeSceneValue` swaps these
        // two later.
        contentsBg.gameObject.SetActive(true);
        contentsAlternateBg.gameObject.SetActive(false);

        // setup contents
        propertiesWindow.SetContext(this);
        foreach (DriverContentsNG contents in contentsList)
        {
            contents.Context = this;
            // ensure contents gets awoken even if it is disabled
            contents.gameObject.SetActive(true);
            contents.gameObject.SetActive(false);
        }

        // setup event delegates
        onComboChanged = new EventDelegate(this, "OnComboChanged");
    }

    /// <summary>
    /// Copies each link onto every table entry whose key equals the link's type, so all variants
    /// sharing a key get the same link. Indexing the array is needed because `driverInfo` holds
    /// structs and a `foreach` copy would not keep the change. Links whose type matches no key are
    /// ignored.
    /// </summary>
    public void OnManualLinksLoaded(ManualLink[] manualLinks)
    {
        foreach (ManualLink manualLink in manualLinks)
        {
            for (int i = 0, imax = driverInfo.Length; i < imax; i++)
            {
                if (driverInfo[i].Name == manualLink.Type)
                {
                    driverInfo[i].HelpUri = manualLink.Uri;
                }
            }
        }
    }

    /// <summary>
    /// Maps the chosen key back to a driver enum through `GetDriver`. It writes the proxy only when
    /// the value differs, so re-selecting the current driver does not reset it. The proxy change is
    /// then picked up by `Update`.
    /// </summary>
    public void OnComboChanged()
    {
        // don't set any driver when the combo returns a null value (eg. "$DW_DRIVER_None")
        if (string.IsNullOrEmpty(currentDriverDD.value))
        {
            return;
        }

        // Unknown keys map to `None`, which becomes index 0 once cast to an integer.
        int newDriverIndex = ((int)GetDriver(currentDriverDD.value));

        if (newDriverIndex != driverProxy.current_index)
        {
            driverProxy.@set(newDriverIndex);
        }
    }

    /// <summary>
    /// Runs every frame and polls rather than subscribing to the driver index.
    /// </summary>
    private void Update()
    {
        // When the window is hidden, `UpdateContents` returns early without updating
        // `currentDriverIndex`, so this branch repeats each frame until the window is shown.
        if (currentDriverIndex != driverProxy.current_index)
        {
            UpdateContents();
            OnDriverStatusChanged();
        }

        // The shortcut opens the window only when no other window is open. It closes the window
        // only when this window is the sole open one, so it never closes a stack of windows.
        if (cInput.GetKeyDown("driver_config"))
        {
            if (!ui.WindowOpened)
            {
                Show();
            }
            else if (ui.WindowList.Count == 1 && ui.WindowList[0] == this)
            {
                Hide();
            }
        }

        // A connected icon is shown for a running server (`Started`) or a connected client
        // (`Connected`), but never alongside an error.
        if (currentDriverContents)
        {
            connectButton.gameObject.SetActive(currentDriverContents && currentDriverContents.EnableConnect);
            warningIcon.gameObject.SetActive(currentDriverContents && currentDriverContents.HasError);
            connectedIcon.gameObject.SetActive(currentDriverContents && (currentDriverContents.Connected || currentDriverContents.Started) && !currentDriverContents.HasError);
            loadingAnim.gameObject.SetActive(currentDriverContents && currentDriverContents.IsConnecting);
        }
        else
        {
            connectButton.gameObject.SetActive(false);
            loadingAnim.gameObject.SetActive(false);

            if (controlIOContents.awoke)
            {
                warningIcon.gameObject.SetActive(controlIOContents.HasError);
                connectedIcon.gameObject.SetActive(controlIOContents.Connected);
            }
            else
            {
                warningIcon.gameObject.SetActive(false);
                connectedIcon.gameObject.SetActive(false);
            }
            
        }
        // The button is clickable only for drivers that allow manual connection, do not connect
        // automatically and are not already connecting.
        connectButton.isEnabled = currentDriverContents && currentDriverContents.EnableConnect
            && !currentDriverContents.AutoConnect && !currentDriverContents.IsConnecting;

        // Driver changes are blocked while the properties window is open, so the edited driver
        // cannot be swapped underneath it.
        currentDriverDD.IsEnabled = !this.propertiesWindow.IsVisible;

        // Pushes the stored flag to the toggle every frame, so the toggle always mirrors
        // `VisualizeSceneValue`.
        this.visualizeToggle.value = this.visualizeScene;

        // -- in case the screen resized
        if(this.resizeScreenOnce && this.background.activeSelf && Screen.height < 800)
        {
            this.resizeScreenOnce = false;
            Screen.SetResolution(Screen.width, Screen.height + 1, Screen.fullScreen);
            Screen.SetResolution(Screen.width, Screen.height - 1, Screen.fullScreen);
        }

        // `screenWidth` and `screenHeight` start at 0, so the first `Update` always enters this
        // branch and schedules the anchor refresh.
        if(Screen.width != screenWidth || Screen.height != screenHeight)
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;

            // A count of 2 makes `UpdateAllAnchors` run on this frame and the next one.
            this.updateAllAnchorsCount = 2;
        }
        if(this.updateAllAnchorsCount > 0)
        {
            this.updateAllAnchorsCount--;
            this.UpdateAllAnchors();
        }
    }

    /// <summary>
    /// Cleared after the one-time resolution nudge in `Update`.
    /// </summary>
    private bool resizeScreenOnce = true;

    /// <summary>
    /// Frames of anchor refresh still pending; `Update` sets it to 2 when the screen size changes
    /// and counts it down.
    /// </summary>
    private int updateAllAnchorsCount = -1;

    /// <summary>
    /// Updates the anchors of every active NGUI rect under this window three times in a row. Rects
    /// are processed in list order, so a rect anchored to one later in the list only sees that
    /// rect's new position on a following pass; the repeats let such chains settle.
    /// </summary>
    private void UpdateAllAnchors()
    {
        var anchors = new List<UIRect>();
        anchors.AddRange(this.GetComponentsInChildren<UIRect>());
        for (int i = 0; i < anchors.Count; i++)
        {
            anchors[i].UpdateAnchors();
        }

        for (int i = 0; i < anchors.Count; i++)
        {
            anchors[i].UpdateAnchors();
        }

        for (int i = 0; i < anchors.Count; i++)
        {
            anchors[i].UpdateAnchors();
        }
    }

    /// <summary>
    /// Each unsubscription is guarded because the singleton, the proxy or the widgets may already
    /// be gone or never set when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (DriverManager.Instance)
        {
            DriverManager.Instance.IONamesChanged -= UpdateTags;
            DriverManager.Instance.DriverStatusChanged -= OnDriverStatusChanged;
        }

        if (this.sceneProxy != null)
        {
            sceneProxy.unregister_from_current_savedscene_changed(OnCurrentSavedSceneChanged);
        }

        if (inputsGrid)
        {
            inputsGrid.onReposition -= OnGridRepositioned;
        }

        if (outputsGrid)
        {
            outputsGrid.onReposition -= OnGridRepositioned;
        }

        if (propertiesWindow)
        {
            propertiesWindow.WindowClosed -= OnPropertiesWindowClosed;
        }
    }

    /// <summary>
    /// Refreshes the panel's property display and relabels the connect button. Servers toggle
    /// between `$DW_START` and `$DW_STOP` on `Started`; clients toggle between `$DW_CONNECT` and
    /// `$DW_DISCONNECT` on `Connected`.
    /// </summary>
    private void OnDriverStatusChanged()
    {
        if( currentDriverContents )
        {
            currentDriverContents.UpdateProperties();
        }

        if (currentDriverContents)
        {
            if (currentDriverContents.IsServer)
            {
                connectButton.GetComponent<UILocalize>().SetKey(currentDriverContents.Started ? "$DW_STOP" : "$DW_START");
            }
            else
            {
                connectButton.GetComponent<UILocalize>().SetKey(currentDriverContents.Connected ? "$DW_DISCONNECT" : "$DW_CONNECT");
            }
        }
    }

    /// <summary>
    /// Rebuilds the drop-down from the license, reselects the active driver, then refreshes the
    /// panel, the tags and the button label in that order.
    /// </summary>
    public void UpdateDrivers()
    {
        int index = driverProxy.current_index;

        currentDriverDD.items.Clear();

        // In this mode only licensed drivers are listed, so item positions vary with the license
        // and every listed item is enabled.
        if (licenseProxy.hide_locked_drivers)
        {
            // The no-driver entry is always listed and is never disabled in either mode.
            currentDriverDD.items.Add("$DW_DRIVER_None");

            // The combined item appears if either of the two drivers it covers is licensed; the
            // same rule applies to the combined item further down.
            if (licenseProxy.lic_advantech_4750_driver || licenseProxy.lic_advantech_4704_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_Advantech4704and4750");
            }

            if (licenseProxy.lic_allenbradley_logix5000_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyLogix5000");
            }

            if (licenseProxy.lic_allenbradley_micro800_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyMicro800");
            }

            if (licenseProxy.lic_allenbradley_micrologix_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyMicroLogix");
            }

            if (licenseProxy.lic_allenbradley_slc5_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_AllenBradleySLC5");
            }

            if (this.licenseProxy.lic_automgen_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_Automgen");
            }

            if (this.licenseProxy.lic_controlio_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_ControlIO");
            }

            if (licenseProxy.lic_dorrerix_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_DORRERIX");
            }

            if (this.licenseProxy.lic_modbustcp_client_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_ModbusTCPClient");
            }

            if (this.licenseProxy.lic_modbustcp_server_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_ModbusTCPServer");
            }

            if (this.licenseProxy.lic_opc_clientda_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_OPCClientDA");
            }

            if (licenseProxy.lic_siemens_logo_tcp_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_SiemensLOGOTCP");
            }

            if (this.licenseProxy.lic_siemens_s7300_s7400_tcp_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_SiemensS7300S7400TCP");
            }

            if (this.licenseProxy.lic_siemens_s71200_tcp_driver || licenseProxy.lic_siemens_s71500_tcp_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_SiemensS71200S71500TCP");
            }

            if (licenseProxy.lic_siemens_s7plcsim_driver)
            {
                this.currentDriverDD.items.Add("$DW_DRIVER_SiemensS7PLCSIM");
            }

            for (int i = 0; i < this.currentDriverDD.items.Count; i++)
            {
                this.currentDriverDD.DisableItem(i, false);
            }
        }
        else
        {
            // In this mode every driver is listed and unlicensed ones are greyed out. The fixed
            // positions 1 to 15 below must match the order of these `Add` calls.
            currentDriverDD.items.Add("$DW_DRIVER_None");
            currentDriverDD.items.Add("$DW_DRIVER_Advantech4704and4750");
            currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyLogix5000");
            currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyMicro800");
            currentDriverDD.items.Add("$DW_DRIVER_AllenBradleyMicroLogix");
            currentDriverDD.items.Add("$DW_DRIVER_AllenBradleySLC5");
            currentDriverDD.items.Add("$DW_DRIVER_Automgen");
            currentDriverDD.items.Add("$DW_DRIVER_ControlIO");
            currentDriverDD.items.Add("$DW_DRIVER_DORRERIX");
            currentDriverDD.items.Add("$DW_DRIVER_ModbusTCPClient");
            currentDriverDD.items.Add("$DW_DRIVER_ModbusTCPServer");
            currentDriverDD.items.Add("$DW_DRIVER_OPCClientDA");
            currentDriverDD.items.Add("$DW_DRIVER_SiemensLOGOTCP");
            currentDriverDD.items.Add("$DW_DRIVER_SiemensS7300S7400TCP");
            currentDriverDD.items.Add("$DW_DRIVER_SiemensS71200S71500TCP");
            currentDriverDD.items.Add("$DW_DRIVER_SiemensS7PLCSIM");


            currentDriverDD.DisableItem( 1, !licenseProxy.lic_advantech_4750_driver && !licenseProxy.lic_advantech_4704_driver );
            currentDriverDD.DisableItem( 2, !licenseProxy.lic_allenbradley_logix5000_driver );
            currentDriverDD.DisableItem( 3, !licenseProxy.lic_allenbradley_micro800_driver );
            currentDriverDD.DisableItem( 4, !licenseProxy.lic_allenbradley_micrologix_driver ); 
            currentDriverDD.DisableItem( 5, !licenseProxy.lic_allenbradley_slc5_driver );
            currentDriverDD.DisableItem( 6, !licenseProxy.lic_automgen_driver );
            currentDriverDD.DisableItem( 7, !licenseProxy.lic_controlio_driver );
            currentDriverDD.DisableItem( 8, !licenseProxy.lic_dorrerix_driver );
            currentDriverDD.DisableItem( 9, !licenseProxy.lic_modbustcp_client_driver );
            currentDriverDD.DisableItem( 10, !licenseProxy.lic_modbustcp_server_driver );
            currentDriverDD.DisableItem( 11, !licenseProxy.lic_opc_clientda_driver );
            currentDriverDD.DisableItem( 12, !licenseProxy.lic_siemens_logo_tcp_driver );
            currentDriverDD.DisableItem( 13, !licenseProxy.lic_siemens_s7300_s7400_tcp_driver );
            currentDriverDD.DisableItem( 14, !licenseProxy.lic_siemens_s71200_tcp_driver && !licenseProxy.lic_siemens_s71500_tcp_driver );
            currentDriverDD.DisableItem( 15, !licenseProxy.lic_siemens_s7plcsim_driver );
        }

        // Selects by key rather than by position, so it works in both modes. When the active
        // driver's key is not among the items, for example a hidden unlicensed driver, `IndexOf`
        // gives -1.
        ComboBox.SelectedIndex = ComboBox.items.IndexOf(GetDriverName((DriverManager.Driver)index));

        UpdateContents();
        UpdateTags();
        OnDriverStatusChanged();
    }

    /// <summary>
    /// Cached and reused for each yield in `COShow`.
    /// </summary>
    private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// Shows the window over two frames with the scene paused, then restores the caller's pause
    /// state. `coShowRunning` keeps `Show` from starting a second run meanwhile.
    /// </summary>
    public IEnumerator COShow()
    {
        this.coShowRunning = true;
        this.scenePaused = sceneProxy.pause;
        sceneProxy.pause = true;
        yield return this.waitForEndOfFrame;
        // Captured before `UpdateDrivers` so the reselection below uses the driver active when
        // showing began.
        int index = driverProxy.current_index;
        base.Show();
        UpdateDrivers();
        ui.QuickTagsTableVisible = false;
        // Opening the window always leaves visualize mode off; the setter does nothing if it was
        // already off.
        VisualizeSceneValue = false;
        ComboBox.SelectedIndex = ComboBox.items.IndexOf(GetDriverName((DriverManager.Driver)index));
        yield return waitForEndOfFrame;
        sceneProxy.pause = this.scenePaused;
        this.coShowRunning = false;
        // Attached last so the selection changes made above do not call `OnComboChanged` and write
        // a driver back to the proxy.
        currentDriverDD.onChange.Add(onComboChanged);
    }

    /// <summary>
    /// Starts `COShow` by name instead of showing at once; calls made while it is still running are
    /// ignored.
    /// </summary>
    public override void Show()
    {
        if (!this.coShowRunning)
        {
            base.StartCoroutine("COShow");
        }
    }

    /// <summary>
    /// Hides the tag grids and destroys every active object under the dragged-tags panel. The list
    /// from `GetComponentsInChildren` includes the panel itself, so the panel is removed from the
    /// list before the loop.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        this.inputsGridContainer.SetActive(false);
        this.outputsGridContainer.SetActive(false);

        var draggedContainer = background.transform.Find("DraggedTagsPanel");
        var childs = new List<Transform>(draggedContainer.GetComponentsInChildren<Transform>());
        childs.Remove(draggedContainer);
        for (int i = 0; i < childs.Count; i++)
        {
            Destroy(childs[i].gameObject);
        }

        // Detaching the handler means the drop-down cannot change the driver while the window is
        // hidden.
        currentDriverDD.onChange.Remove( onComboChanged );
    }

    public override void SetDeactive()
    {
        base.SetDeactive();
    }

    /// <summary>
    /// Maps a driver to its settings panel. Variants such as the 4704 and 4750 entries share one
    /// combined panel. ControlIO returns null, so it is treated like no driver. Values not listed
    /// here, including `None` and `Open`, reach the default branch and also return null.
    /// </summary>
    public DriverContentsNG GetContentsFor(DriverManager.Driver driver)
    {
        switch (driver)
        {
            case DriverManager.Driver.Advantech4704:            return advantech4750and4704Contents;
            case DriverManager.Driver.Advantech4750:            return advantech4750and4704Contents;
            case DriverManager.Driver.Advantech4704and4750:     return advantech4750and4704Contents;
            case DriverManager.Driver.AllenBradleyLogix5000:    return allenBradleyLogix5000Contents;
            case DriverManager.Driver.AllenBradleyMicro800:     return allenBradleyMicro800Contents;
            case DriverManager.Driver.AllenBradleyMicroLogix:   return allenBradleyMicroLogixContents;
            case DriverManager.Driver.AllenBradleySLC5:         return allenBradleySLC5Contents;
            case DriverManager.Driver.Automgen:                 return automgenContents;
            case DriverManager.Driver.ControlIO:                return null;
            case DriverManager.Driver.DORRERIX:                      return dorrerixContents;
            case DriverManager.Driver.ModbusTCPClient:          return modbusTCPClientContents;
            case DriverManager.Driver.ModbusTCPServer:          return modbusTCPServerContents;
            case DriverManager.Driver.OPCClientDA:              return opcClientDAContents;
            case DriverManager.Driver.SiemensLOGOTCP:           return siemensLOGOTCPContents;
            case DriverManager.Driver.SiemensS7300S7400TCP:     return siemensS7300S7400TCPContents;
            case DriverManager.Driver.SiemensS71200S71500TCP:   return siemensS71200S71500TCPContents;
            case DriverManager.Driver.SiemensS7PLCSIM:          return s7PLCSIMContents;
            default:                                            return null;
        }
    }

    /// <summary>
    /// Applies the proxy's driver to the window: it swaps the visible panel, points the mouse
    /// scroll helpers at that panel, and enables the widgets that need a driver. It does nothing
    /// while the background is inactive, so `Update` retries once the window is shown.
    /// </summary>
    private void UpdateContents()
    {
        if (!background.activeSelf)
        {
            return;
        }

        DriverContentsNG newDriver = GetContentsFor((DriverManager.Driver)driverProxy.current_index);

        // The old panel is deactivated before the reference is replaced, so at most one panel is
        // visible.
        if (newDriver != currentDriverContents)
        {
            if(this.currentDriverContents != null)
            {
                this.currentDriverContents.gameObject.SetActive(false);
            }
            currentDriverContents = newDriver;
        }

        bool CurrentDriverValid = (currentDriverContents != null);

        if (CurrentDriverValid && !currentDriverContents.gameObject.activeSelf)
        {
            currentDriverContents.gameObject.SetActive(true);
        }

        for (int i = 0; i < mouseScrolls.Length; i++)
        {
            // With no panel, the scroll helpers get null so mouse scrolling has no target.
            mouseScrolls[i].scrollView = (CurrentDriverValid ? currentDriverContents.scrollView : null);
        }

        contentsScrollbar.gameObject.SetActive(CurrentDriverValid);
        // When no driver has a panel, the tag grids stay visible only if
        // `showTagsWhenNoDriverSelected` is set.
        inputsGridContainer.SetActive(CurrentDriverValid || showTagsWhenNoDriverSelected);
        outputsGridContainer.SetActive(CurrentDriverValid || showTagsWhenNoDriverSelected);

        clearButton.isEnabled = CurrentDriverValid;
        propertiesButton.isEnabled = CurrentDriverValid;

        // Recording the index here is what stops `Update` from calling this method again until the
        // proxy changes.
        currentDriverIndex = driverProxy.current_index;

        helpButton.SetActive(GetDriverHelpUri((DriverManager.Driver)currentDriverIndex) != null);
        // Export is offered only for panels of type `GenericDriverContentsNG`.
        exportButton.SetActive(this.currentDriverContents is GenericDriverContentsNG);
    }

    /// <summary>
    /// Also runs whenever the driver manager raises `IONamesChanged`. Setting `repositionNow` makes
    /// the grids lay out again, and their `onReposition` event then calls `OnGridRepositioned`.
    /// </summary>
    private void UpdateTags()
    {
        UpdateTags(DriverManager.Instance.GetBitIO(), bitTagsDic, PointIO.DataType.Bit);
        UpdateTags(DriverManager.Instance.GetFloatIO(), floatTagsDic, PointIO.DataType.Float);
        UpdateTags(DriverManager.Instance.GetIntIO(), intTagsDic, PointIO.DataType.Int);

        inputsGrid.repositionNow = true;
        outputsGrid.repositionNow = true;
    }

    /// <summary>
    /// Diffs the existing rows against the current points. `toRemoveList` starts with every known
    /// key, and each point's key is struck from it, so the keys left at the end belong to points
    /// that no longer exist. For example, if the rows are A and B and the points are A and C, A is
    /// refreshed, a row for C is created and B's row is destroyed.
    /// </summary>
    private void UpdateTags<T>(IEnumerable<T> points, Dictionary<Guid, DWTagItemNG> tags, PointIO.DataType dataType) where T : PointIO
    {
        GameObject newTag = null;

        toRemoveList.Clear();
        toRemoveList.AddRange(tags.Keys);

        foreach (T point in points)
        {
            // Known points keep their row object and only refresh its value, so existing rows are
            // not rebuilt.
            if (toRemoveList.Contains(point.Key))
            {
                tags[point.Key].UpdateMemory();
            }
            else
            {
                UIScrollView dragPanel = null;
                // The point's memory type decides the grid and the scroll view the new row drags,
                // inputs on one side and outputs on the other.
                switch (point.MemoryType)
                {
                    case MemoryType.Input:
                        newTag = NGUITools.AddChild(inputsGrid.gameObject, inputTagPrefab);
                        dragPanel = inputsScrollView;
                        break;
                    case MemoryType.Output:
                        newTag = NGUITools.AddChild(outputsGrid.gameObject, outputTagPrefab);
                        dragPanel = outputsScrollView;
                        break;
                }

                newTag.GetComponent<MouseScrollUI>().scrollView = dragPanel;

                DWTagItemNG dwTagUI = newTag.AddComponent<DWTagItemNG>();
                dwTagUI.Initialize(point, point.MemoryType, dataType);

                tags.Add(point.Key, dwTagUI);
            }

            toRemoveList.Remove(point.Key);
        }

        // Destroys the row objects first and then drops their entries, so no dictionary entry
        // outlives its row.
        for (int i = 0; i < toRemoveList.Count; i++)
        {
            Destroy(tags[toRemoveList[i]].gameObject);
            tags.Remove(toRemoveList[i]);
        }
    }

    /// <summary>
    /// Shared scratch list; it is cleared at the start of each `UpdateTags&lt;T&gt;` call, and the
    /// three calls in `UpdateTags` run one after another.
    /// </summary>
    private List<Guid> toRemoveList = new List<Guid>();

    /// <summary>
    /// Either grid's reposition resets both scroll views to their start and forces their scroll bar
    /// visibility to be recomputed.
    /// </summary>
    private void OnGridRepositioned()
    {
        inputsScrollView.ResetPosition();
        inputsScrollView.ForceScrollBarsAlphaUpdate = true;

        outputsScrollView.ResetPosition();
        outputsScrollView.ForceScrollBarsAlphaUpdate = true;
    }

    /// <summary>
    /// Applies the edited settings by reconfiguring chunks and then memories and refreshing the
    /// properties. It then shows the panel again, undoing the hide done by `PropertiesClicked`.
    /// </summary>
    private void OnPropertiesWindowClosed(WindowBaseNG sender)
    {
        if (!currentDriverContents)
        {
            return;
        }

        currentDriverContents.ConfigChunks();
        currentDriverContents.ConfigMemories();

        currentDriverContents.UpdateProperties();

        currentDriverContents.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reconfigures the shown panel in the same order when another saved scene becomes current.
    /// </summary>
    private void OnCurrentSavedSceneChanged(Scene sender)
    {
        if (currentDriverContents)
        {
            currentDriverContents.ConfigChunks();
            currentDriverContents.ConfigMemories();
            currentDriverContents.UpdateProperties();
        }
    }

    public void ClearClicked()
    {
        if (currentDriverContents)
        {
            currentDriverContents.Clear();
        }
    }

    /// <summary>
    /// The properties window is given the proxy's index, and the panel is hidden while that window
    /// is open.
    /// </summary>
    public void PropertiesClicked()
    {
        propertiesWindow.ShowDriver(driverProxy.current_index);
        if (currentDriverContents)
        {
            currentDriverContents.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles the connection: a running server is stopped and a connected client is disconnected;
    /// in any other state it connects.
    /// </summary>
    public void ConnectClicked()
    {
        if (currentDriverContents)
        {
            if ((currentDriverContents.IsServer && currentDriverContents.Started) || (!currentDriverContents.IsServer && currentDriverContents.Connected))
            {
                currentDriverContents.Disconnect();
            }
            else
            {
                currentDriverContents.Connect();
            }
        }
    }

    public void WarningPopupIconClicked()
    {
        uiProxy.show_last_driver_message();
    }

    public void ExportClicked()
    {
        driverProxy.export_mapping_internal();
    }

    /// <summary>
    /// Uses the index last applied by `UpdateContents`, which matches the panel on screen, rather
    /// than the proxy's index.
    /// </summary>
    public void HelpClicked()
    {
        Uri helpUri = GetDriverHelpUri((DriverManager.Driver)currentDriverIndex);
        if (helpUri != null)
        {
            Application.OpenURL(helpUri.ToString());
        }
    }

    public void VisualizeSceneClicked()
    {
        this.VisualizeSceneValue = !this.VisualizeSceneValue;
    }

    public bool Lock { get; set; }

    /// <summary>
    /// Setting a new value swaps between the two contents backgrounds and notifies the UI proxy and
    /// the driver manager. Setting the current value does nothing.
    /// </summary>
    public bool VisualizeSceneValue
    {
        get { return visualizeScene; }

        set
        {
            if (visualizeScene == value)
            {
                return;
            }
            this.visualizeScene = value;

            this.contentsBg.gameObject.SetActive(!this.visualizeScene);
            this.contentsAlternateBg.gameObject.SetActive(this.visualizeScene);

            this.uiProxy.driverwindow_visualize_changed();
            DriverManager.Instance.FireOnIONameChanged();
        }
    }

    /// <summary>
    /// Exposes the driver drop-down; `UpdateDrivers` and `COShow` use it to reselect the active
    /// driver.
    /// </summary>
    public UIPopupList ComboBox
    {
        get { return this.currentDriverDD; }
    }

    /// <summary>
    /// Last screen size seen by `Update`; any change schedules the anchor refresh.
    /// </summary>
    private int screenWidth, screenHeight;

    private EventDelegate onComboChanged = null;

    /// <summary>
    /// Pause state saved by `COShow` before it pauses the scene, and restored when it finishes.
    /// </summary>
    private bool scenePaused = false;

    /// <summary>
    /// True while `COShow` runs; `Show` checks it to avoid starting a second run.
    /// </summary>
    private bool coShowRunning = false;
}
