/*
 * Coordinates the 2D user interface with the rest of the app. Awake gathers components from the
 * same GameObject, finds each UI panel by a fixed path under the "UI Root (2D)" object and
 * subscribes to scene, driver, license, feed, updater and localization events, which OnDestroy
 * unsubscribes again. Update runs the one-time welcome check, hotkeys, Escape handling and palette
 * deactivation each frame. Open windows are kept in WindowList as a stack, newest last. Moving
 * between no window and some window hides the camera panels and 3D tags, then later restores them
 * from cached values that ToCommandLines also reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting {

public partial class UI : MonoBehaviour {

    /// <summary>
    /// Holds a RadioGroupNG; when Escape is pressed with no window listed, its SelectedIndex is set
    /// to -1 to clear the selection.
    /// </summary>
    public GameObject groupIOsHolderNG;

    /// <summary>
    /// Sort key for the scene list; the chosen member's name is written by ToCommandLines as the
    /// value of ui.scene_list_order_by.
    /// </summary>
    public enum OrderCriteria {
        Name, Date
    };

    #region Private Fields

    GameObject _uiRoot2D;
    Instructor _instructor;
    FeedReader _feedReader;
    License _license;
    /// <summary>
    /// True until the first Update, so the welcome-window check runs exactly once, after Awake has
    /// set ShowWelcomeWindowAtStartup.
    /// </summary>
    bool _firstFrame = true;

    Scene _scene;
    App _app;
    SceneProxy _sceneProxy;
    CameraManager _cameraManager;
    Video _video;
    LocalizationProxy _localizationProxy;
    ContextMediator _contextMediator;
    EditContext _editContext;

    ToolbarNG _toolbar;
    PalettePanelNG _palettePanel;
    ContextMenuNG _contextMenu;
    MainMenuNG _mainMenu;
    AcknowledgeWindowNG _acknowledgeWindow;
    ConfirmationWindowNG _confirmationWindow;
    ConfirmationWithCancelWindowNG _confirmationWithCancelWindow;
    CameraNavPanelNG _cameraNavPanel;
    CameraPositionPanel _cameraPositionPanel;
    QuickTagsTableNG _quickTagsTable;
    MMFileTabNG _fileTab;
    StatusbarNG _statusbar;
    DriverWindowNG _driverWindow;
    WelcomeWindowNG _welcomeWindow;
    OptionsWindowNG _optionWindow;
    OpenWindowNG _openWindow;
    SaveWindowNG _saveWindow;

    UILabel _downloadLabel;

    /// <summary>
    /// Backing fields for SensorTagsVisible, ActuatorTagsVisible and TagsAddressVisible; their
    /// setters also raise events.
    /// </summary>
    bool _sensorNamesVisible;
    bool _actuatorNamesVisible;
    bool _tagsAddressVisible;
    /// <summary>
    /// Last WindowOpened value handled by WindowListChanged, which acts only when the list goes
    /// from empty to non-empty or back.
    /// </summary>
    bool _cachedWindowOpened;
    bool _cachedPaletteActive;
    /// <summary>
    /// Visibility saved when the first window opens; used to restore panels and tags when the last
    /// window closes and reported by ToCommandLines meanwhile.
    /// </summary>
    bool _cachedCameraNavPanelVisible;
    bool _cachedCameraPositionListVisible;
    bool _cachedSensorTagsVisible;
    bool _cachedActuatorTagsVisible;
    /// <summary>
    /// Last driver message, kept so ShowLastDriverMessage can show it again after the acknowledge
    /// window was closed or never popped up.
    /// </summary>
    string _cachedDriverTitleMessage;
    string _cachedDriverMessageMessage;

    #endregion Private Fields

    /// <summary>
    /// Every child name below must exist under OffsetGO; if one is missing, Find returns null and
    /// the following GetComponent call throws, stopping the rest of Awake, including the event
    /// subscriptions.
    /// </summary>
    void Awake() {
        // Created first because WindowOpened, Escape handling and the window methods all read this
        // list.
        WindowList = new List<IWindowNG>();

        // Get references to all components in 'Scripting' GameObject
        _instructor = GetComponent<Instructor>();
        _feedReader = GetComponent<FeedReader>();
        Updater = GetComponent<Updater>();
        _license = GetComponent<License>();
        InstructorProxy = new InstructorProxy(_instructor);
        _scene = GetComponent<Scene>();
        _app = GetComponent<App>();
        _sceneProxy = new SceneProxy(_scene);
        _cameraManager = GetComponent<CameraManager>();
        _video = GetComponent<Video>();
        _localizationProxy = new LocalizationProxy(GetComponent<LocalizationManager>());
        _contextMediator = GetComponent<ContextMediator>();
        _editContext = GetComponent<EditContext>();

        // Absolute path, so the root must be a top-level object with exactly this name;
        // GameObject.Find only finds active objects.
        _uiRoot2D = GameObject.Find("/UI Root (2D)");
        Transform offsetGoTransform = _uiRoot2D.transform.Find("OffsetGO");
        _toolbar = offsetGoTransform.Find("Toolbar").GetComponent<ToolbarNG>();
        _contextMenu = offsetGoTransform.Find("ContextMenu").GetComponent<ContextMenuNG>();
        _mainMenu = offsetGoTransform.Find("MainMenu").GetComponent<MainMenuNG>();
        _palettePanel = offsetGoTransform.Find("PalettePanel").GetComponent<PalettePanelNG>();
        _acknowledgeWindow = offsetGoTransform.Find("AcknowledgeWindow").GetComponent<AcknowledgeWindowNG>();
        _confirmationWindow = offsetGoTransform.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();
        _confirmationWithCancelWindow = offsetGoTransform.Find("ConfirmationWithCancelWindow").GetComponent<ConfirmationWithCancelWindowNG>();
        _cameraNavPanel = offsetGoTransform.Find("CameraNavPanel").GetComponent<CameraNavPanelNG>();
        _cameraPositionPanel = offsetGoTransform.Find("CameraPositionPanel").GetComponent<CameraPositionPanel>();
        _quickTagsTable = offsetGoTransform.Find("QuickTagsTable").GetComponent<QuickTagsTableNG>();
        // The file tab is taken from the main menu's first tab button rather than by path, and the
        // cast throws if that tab is not an MMFileTabNG.
        _fileTab = (MMFileTabNG)_mainMenu.tabButtons[0].tab;
        _statusbar = offsetGoTransform.Find("StatusBar").GetComponent<StatusbarNG>();
        _driverWindow = offsetGoTransform.Find("DriverWindow").GetComponent<DriverWindowNG>();
        _welcomeWindow = offsetGoTransform.Find("WelcomeWindow").GetComponent<WelcomeWindowNG>();
        _optionWindow = offsetGoTransform.Find("OptionsWindow").GetComponent<OptionsWindowNG>();
        _openWindow = offsetGoTransform.Find("OpenWindow").GetComponent<OpenWindowNG>();
        _saveWindow = offsetGoTransform.Find("SaveWindow").GetComponent<SaveWindowNG>();

        // Status-bar label that shows download progress and is cleared once the update has
        // downloaded.
        _downloadLabel = _statusbar.transform.Find("SceneNameContainer/DownloadLabel").GetComponent<UILabel>();

        // Each handler attached here has a matching removal in OnDestroy; a new subscription needs
        // one there too.
        _instructor.OnPermissionsChanged += OnInstructorPermissionsChanged;
        DriverManager.Instance.DriverMessageSent += OnDriverMessageSent;
        DriverManager.Instance.CloseDriverMessage += CloseDriverMessage;
        _scene.OnSceneReset += OnSceneReset;
        _scene.OnLoadFailed += OnSceneLoadFailed;
        _app.OnStartingSceneLoaded += OnStartingSceneLoaded;
        _feedReader.UpdateInfoLoaded += OnUpdateFeedLoaded;
        _feedReader.ResourceLinksLoaded += OnResourcesLinksLoaded;
        _feedReader.ManualLinksLoaded += OnManualLinksLoaded;
        _feedReader.LearnResourcesLoaded += OnLearnResourcesLoaded;
        _feedReader.FailedToRetrieveFeed += OnFailedToRetrieveFeed;
        Updater.UpdateDownloadProgressChanged += OnUpdateDownloadProgressChanged;
        Updater.UpdateDownloaded += OnUpdateDownloaded;
        _localizationProxy.register_in_language_changed(OnLanguageChanged);

        // Defaults go through the properties, so the tag setters already raise
        // GroupIOVisibilityChanged; PaletteVisible only becomes true if the current context is
        // Edit at this point.
        ShowWelcomeWindowAtStartup = true;
        SensorTagsVisible = true;
        ActuatorTagsVisible = true;
        PaletteVisible = true;
    }

    /// <summary>
    /// Subscribes to undo/redo on the edit context's command holder and records the starting panel
    /// and tag visibility as the first cached values for WindowListChanged and ToCommandLines.
    /// </summary>
    void Start() {
        _editContext.CommandHolder.UndoFired += OnUndoFired;
        _editContext.CommandHolder.RedoFired += OnRedoFired;

        _cachedPaletteActive = PaletteActive;
        _cachedCameraNavPanelVisible = CameraNavigationVisible;
        _cachedCameraPositionListVisible = CameraPositionListVisible;
        _cachedActuatorTagsVisible = ActuatorTagsVisible;
        _cachedSensorTagsVisible = SensorTagsVisible;
        _license.LicenseChanged += OnLicenseChange;

    }

    void Update() {
        if (_firstFrame) {
            // No welcome window if the app started with a scene already loaded.
            if (ShowWelcomeWindowAtStartup && !_app.StartedWithSceneLoaded) {
                _welcomeWindow.Show();
            }
            _firstFrame = false;
        }


        // Hotkeys act only while no window is listed and no text input has focus, so typing in a
        // field does not toggle tags or the palette.
        bool inputUIIsNotFocused = !WindowOpened && !InputUIFocused;
        if (inputUIIsNotFocused) {
            if (cInput.GetKeyDownHT("toggle_sensor_tags")) {
                SensorTagsVisible = !SensorTagsVisible;
            }
            if (cInput.GetKeyDownHT("toggle_actuator_tags")) {
                ActuatorTagsVisible = !ActuatorTagsVisible;
            }
            if (cInput.GetKeyDownHT("toggle_palette")) {
                PaletteVisible = !PaletteVisible;
            }
            if (cInput.GetKeyDownHT("toggle_sensor_range")) {
                _sceneProxy.debug_sensor_range = !_sceneProxy.debug_sensor_range;
            }
        }
        // New, Open and Save also need the edit context's modifier key; holding either Shift key
        // with Save picks Save As.
        if (inputUIIsNotFocused && _editContext.ModifierDown()) {
            bool shiftDown = UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);

            if (cInput.GetKeyDown("new")) {
                _fileTab.NewClicked();
            }
            if (cInput.GetKeyDown("open")) {
                _fileTab.OpenClicked();
            }
            if (cInput.GetKeyDown("save")) {
                if (shiftDown) {
                    _fileTab.SaveAsClicked();
                } else {
                    _fileTab.SaveClicked();
                }
            }
        }
        // Each Escape press hides only the newest listed window; with none listed it clears the IO
        // group selection instead.
        if (!InputUIFocused && cInput.GetKeyDown("escape")) {
            if (WindowList.Count > 0) {
                WindowList[WindowList.Count - 1].Hide();
            } else {
                this.groupIOsHolderNG.GetComponent<RadioGroupNG>().SelectedIndex = -1;
            }
        }

        // Deactivates the palette every frame while any of these windows is visible or the Run
        // context is current; in Edit context, Show is called only while the palette is inactive.
        if (_driverWindow.IsVisible || _welcomeWindow.IsVisible || _optionWindow.IsVisible || _openWindow.IsVisible
             || _saveWindow.IsVisible || _acknowledgeWindow.IsVisible || _confirmationWindow.IsVisible || _confirmationWithCancelWindow.IsVisible
             || _contextMediator.Current == Contexts.Run) {
                _palettePanel.SetDeactive();
        } else if (_contextMediator.Current == Contexts.Edit && !PaletteActive) {
            _palettePanel.Show();
        }
    }

    /// <summary>
    /// Each source is tested first because destroyed Unity objects compare as false and teardown
    /// order is not fixed; only the localization proxy is unsubscribed without a check.
    /// </summary>
    void OnDestroy() {
        if (_instructor) {
            _instructor.OnPermissionsChanged -= OnInstructorPermissionsChanged;
        }
        if (_editContext && _editContext.CommandHolder != null) {
            _editContext.CommandHolder.UndoFired -= OnUndoFired;
            _editContext.CommandHolder.RedoFired -= OnRedoFired;
        }
        if (_license) {
            _license.LicenseChanged -= OnLicenseChange;
        }
        if (DriverManager.Instance) {
            DriverManager.Instance.DriverMessageSent -= OnDriverMessageSent;
            DriverManager.Instance.CloseDriverMessage -= CloseDriverMessage;
        }
        if (_scene) {
            _scene.OnSceneReset -= OnSceneReset;
            _scene.OnLoadFailed -= OnSceneLoadFailed;
        }
        if (_app) {
            _app.OnStartingSceneLoaded -= OnStartingSceneLoaded;
        }
        if (_feedReader) {
            _feedReader.UpdateInfoLoaded -= OnUpdateFeedLoaded;
            _feedReader.ResourceLinksLoaded -= OnResourcesLinksLoaded;
            _feedReader.ManualLinksLoaded -= OnManualLinksLoaded;
            _feedReader.LearnResourcesLoaded -= OnLearnResourcesLoaded;
            _feedReader.FailedToRetrieveFeed -= OnFailedToRetrieveFeed;
        }
        if (Updater) {
            Updater.UpdateDownloadProgressChanged -= OnUpdateDownloadProgressChanged;
            Updater.UpdateDownloaded -= OnUpdateDownloaded;
        }
        _localizationProxy.unregister_from_language_changed(OnLanguageChanged);
    }

    /// <summary>
    /// Activates the root and replays the first TweenAlpha from its start; returns early if the
    /// root is already active, so a running fade-in is not restarted.
    /// </summary>
    public void Show() {
        if (_uiRoot2D.activeSelf) {
            return;
        }
        _uiRoot2D.SetActive(true);
        _uiRoot2D.GetComponents<TweenAlpha>()[0].ResetToBeginning();
        _uiRoot2D.GetComponents<TweenAlpha>()[0].PlayForward();
    }

    /// <summary>
    /// Plays the second TweenAlpha but leaves the root active, so Enabled stays true until
    /// SetDeactive is called; does nothing if the root is already inactive.
    /// </summary>
    public void Hide() {
        if (!_uiRoot2D.activeSelf) {
            return;
        }
        _uiRoot2D.GetComponents<TweenAlpha>()[1].ResetToBeginning();
        _uiRoot2D.GetComponents<TweenAlpha>()[1].PlayForward();
    }

    public void SetDeactive() {
        _uiRoot2D.SetActive(false);
    }

    /// <summary>
    /// Writes UI settings as assignment lines. While a window is open the live tag and camera-nav
    /// values are forced off, so the cached pre-window values are written instead. Booleans print
    /// as True or False, for example "ui.show_sensors = True".
    /// </summary>
    public string ToCommandLines() {
        bool cameraNavigationVisible = WindowOpened ? _cachedCameraNavPanelVisible : CameraNavigationVisible;
        bool sensorTagVisible = WindowOpened ? _cachedSensorTagsVisible : SensorTagsVisible;
        bool actuatorTagVisible = WindowOpened ? _cachedActuatorTagsVisible : ActuatorTagsVisible;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine(string.Format("ui.show_camera_navigation = {0}", cameraNavigationVisible));
        sb.AppendLine(string.Format("ui.show_sensors = {0}", sensorTagVisible));
        sb.AppendLine(string.Format("ui.show_actuators = {0}", actuatorTagVisible));
        sb.AppendLine(string.Format("ui.show_addresses = {0}", TagsAddressVisible));
        sb.AppendLine(string.Format("ui.show_welcome_window = {0}", ShowWelcomeWindowAtStartup));
        sb.AppendLine(string.Format("ui.scene_list_order_by = r'{0}'", OrderSceneListBy));
        sb.AppendLine(string.Format("ui.scene_list_reverse_order = {0}", ReverseSceneListOrder));
        return sb.ToString();
    }

    /// <summary>
    /// Makes sure the UI is shown, then asks about the unsaved scene. Yes calls the file tab's
    /// SaveClicked, No runs proceedHandler at once, and No and Cancel both call clear_on_save.
    /// </summary>
    public void ConfirmUnsavedScene(Action proceedHandler) {
        if (!Enabled) {
            Enabled = true;
        }
        _confirmationWithCancelWindow.Show();
        _confirmationWithCancelWindow.SetNewWindow(
            Localization.Get("$MM_ConfirmationWindow_UNSAVED_TITLE"),
            Localization.Get("$MM_ConfirmationWindow_UNSAVED_DESCR"),
            Localization.Get("$MM_ConfirmationWindow_UNSAVED_YES"),
            Localization.Get("$MM_ConfirmationWindow_UNSAVED_NO"),
            Localization.Get("$MM_ConfirmationWindow_UNSAVED_CANCEL")
        );

        // The proxy keeps proceedHandler for the Yes path, which here only calls SaveClicked; No
        // and Cancel clear it again.
        _sceneProxy.on_save = proceedHandler;

        _confirmationWithCancelWindow.onYes += _fileTab.SaveClicked;
        _confirmationWithCancelWindow.onNo += proceedHandler;
        _confirmationWithCancelWindow.onNo += _sceneProxy.clear_on_save;
        _confirmationWithCancelWindow.onCancel += _sceneProxy.clear_on_save;
    }

    /// <summary>
    /// Undo and redo both close the main menu tabs and the context menu, so no menu stays open on a
    /// changed scene.
    /// </summary>
    void OnUndoFired(CommandHolder commandHolder, Command undoCommand) {
        CloseMainContextMenu();
    }

    void OnRedoFired(CommandHolder commandHolder, Command redoCommand) {
        CloseMainContextMenu();
    }

    /// <summary>
    /// Quick-tag permissions are refreshed whenever the instructor's permissions change, whatever
    /// the onOpen value.
    /// </summary>
    void OnInstructorPermissionsChanged(Instructor sender, bool onOpen) {
        _quickTagsTable.UpdatePermissions();
    }

    void OnFeedsLoaded(string[] feed) {
        if (feed.Length < 1) {
            return;
        }

        _welcomeWindow.Show();
    }

    void OnLicenseLost(string message) {
        _acknowledgeWindow.Show();
        _acknowledgeWindow.SetNewWindow(Localization.Get("$MM_OptionsWindow_LICENSING_AW_TITLE"),
                                        message,
                                        Localization.Get("$MM_OptionsWindow_LICENSING_AW_OK"));
    }

    /// <summary>
    /// A license change can alter the scene label and the list of available drivers, so both are
    /// refreshed.
    /// </summary>
    void OnLicenseChange(object sender, LicenseEventArgs e) {
        _statusbar.UpdateSceneLabel();
        _driverWindow.UpdateDrivers();
    }

    /// <summary>
    /// The message is always written into the acknowledge window, but the window is shown only when
    /// popup is true; either way it is cached for ShowLastDriverMessage.
    /// </summary>
    void OnDriverMessageSent(string title, string message, bool popup) {
        if (popup) {
            _acknowledgeWindow.Show();
        }
        _acknowledgeWindow.SetNewWindow(title, message, Localization.Get("$MM_OptionsWindow_LICENSING_AW_OK"));

        _cachedDriverTitleMessage = title;
        _cachedDriverMessageMessage = message;
    }

    void CloseDriverMessage() {
        _acknowledgeWindow.Hide();
    }

    /// <summary>
    /// Scene resets are shown on the toolbar.
    /// </summary>
    void OnSceneReset(Scene scene) {
        _toolbar.IndicateReset();
    }

    void OnSceneLoadFailed(Scene scene, string message) {
        _acknowledgeWindow.Show();
        _acknowledgeWindow.SetNewWindow(Localization.Get("$SCENE_LoadFailed_AW_TITLE"),
                                        message,
                                        Localization.Get("$SCENE_LoadFailed_AW_OK"));
    }

    /// <summary>
    /// Once the starting scene has loaded, the welcome window is closed.
    /// </summary>
    void OnStartingSceneLoaded(object sender, EventArgs e) {
        _welcomeWindow.Hide();
    }

    /// <summary>
    /// Feed results are passed on to the welcome window, except manual links, which go to the
    /// driver window.
    /// </summary>
    void OnUpdateFeedLoaded(UpdateInfo info) {
        _welcomeWindow.OnUpdateFeedLoaded(info);
    }

    void OnResourcesLinksLoaded(ResourceLink[] resourceLinks) {
        _welcomeWindow.OnResourcesLinksLoaded(resourceLinks);
    }

    /// <summary>
    /// Manual links arriving count as a successful feed and stop the repeating UpdateFeed calls
    /// started by OnLanguageChanged.
    /// </summary>
    void OnManualLinksLoaded(ManualLink[] manualLinks) {
        FeedSuccessfullyRetrieved = true;
        CancelInvoke("UpdateFeed");
        _driverWindow.OnManualLinksLoaded(manualLinks);
    }

    void OnLearnResourcesLoaded(LearnResourceInfo[] resourcesInfo) {
        _welcomeWindow.OnLearnResourcesLoaded(resourcesInfo);
    }

    /// <summary>
    /// Failure only clears the flag; polling is not stopped here, so a repeating UpdateFeed call
    /// keeps retrying.
    /// </summary>
    void OnFailedToRetrieveFeed() {
        FeedSuccessfullyRetrieved = false;
        _welcomeWindow.OnFailedToRetrieveFeed();
    }

    /// <summary>
    /// The progress percentage is shown in the status bar in parentheses, for example progress 42
    /// gives "(" + the localized text formatted with "42" + ")".
    /// </summary>
    void OnUpdateDownloadProgressChanged(int progress) {
        _welcomeWindow.OnUpdateDownloadProgressChanged(progress);
        _downloadLabel.text = "(" + Localization.Format("$MM_WelcomeWindow_UPDATER_DownloadProgress",  progress.ToString()) + ")";

    }

    /// <summary>
    /// Assigns onYes rather than adding to it, so Yes runs only Updater.InstallUpdate; the download
    /// label is cleared because the download has finished.
    /// </summary>
    void OnUpdateDownloaded() {
        _confirmationWindow.SetNewWindow(
            Localization.Get("$MM_WelcomeWindow_UPDATER_Confirmation_INSTALL_TITLE"),
            Localization.Get("$MM_WelcomeWindow_UPDATER_Confirmation_INSTALL_DESCR_LATER"),
            Localization.Get("$MM_WelcomeWindow_UPDATER_Confirmation_YES"),
            Localization.Get("$MM_WelcomeWindow_UPDATER_Confirmation_NOTNOW")
        );
        _confirmationWindow.onYes = Updater.InstallUpdate;
        _confirmationWindow.Show();
        _welcomeWindow.OnUpdateDownloaded();
        _downloadLabel.text = string.Empty;
    }
    
    /// <summary>
    /// Restarts feed polling in the new language: UpdateFeed runs now and then every 10 seconds
    /// until OnManualLinksLoaded cancels it or the language changes again.
    /// </summary>
    void OnLanguageChanged(LocalizationManager sender) {
        CancelInvoke("UpdateFeed");
        InvokeRepeating("UpdateFeed", 0f, 10f);

    }

    /// <summary>
    /// Shows the cached driver message again; both strings are null if no driver message has
    /// arrived yet.
    /// </summary>
    public void ShowLastDriverMessage() {
        _acknowledgeWindow.Show();
        _acknowledgeWindow.SetNewWindow(_cachedDriverTitleMessage, _cachedDriverMessageMessage, Localization.Get("$MM_OptionsWindow_LICENSING_AW_OK"));
    }

    public void CloseMainContextMenu() {
        _mainMenu.HideAllTabs();
        _contextMenu.Hide();
    }

    /// <summary>
    /// The palette is made active only when none of these windows is visible, the same rule Update
    /// uses to deactivate it.
    /// </summary>
    public void SwitchToEdit() {
        _mainMenu.SwitchToEdit();
        if (!_driverWindow.IsVisible && !_welcomeWindow.IsVisible && !_optionWindow.IsVisible &&
            !_openWindow.IsVisible && !_saveWindow.IsVisible && !_acknowledgeWindow.IsVisible &&
            !_confirmationWindow.IsVisible && !_confirmationWithCancelWindow.IsVisible) {
            _palettePanel.IsActive = true;
        }
    }

    /// <summary>
    /// The context menu is closed on entering Run.
    /// </summary>
    public void SwitchToRun() {
        _mainMenu.SwitchToRun();
        _contextMenu.Hide();
    }

    public void SetContextMenuVisibility(bool val) {
        if (val) {
            _contextMenu.Show();
        } else {
            _contextMenu.Hide();
        }
    }

    /// <summary>
    /// Only raises AddAllQuickTagFired; listeners do the work, and nothing happens if none are
    /// attached.
    /// </summary>
    public void AddAllQuickTags() {
        AddAllQuickTagFired?.Invoke();
    }

    public void ClearQuickTags() {
        _quickTagsTable.ClearAllTags();
    }

    public void UpdateFeed() {
        _feedReader.GetFeed();
    }

    /// <summary>
    /// Walks backward so that if Hide removes the window from WindowList, the remaining indexes
    /// stay valid.
    /// </summary>
    public void CloseAllWindows() {
        for (int i = WindowList.Count - 1; i >= 0; --i) {
            WindowList[i].Hide();
        }
    }

    /// <summary>
    /// A window already in the list is moved to the end, so the list holds no duplicates and its
    /// last element is the one Escape hides.
    /// </summary>
    public void AddToWindowList(IWindowNG window) {
        if (WindowList.Contains(window)) {
            WindowList.Remove(window);
        }

        WindowList.Add(window);

        WindowListChanged();
    }

    /// <summary>
    /// A window that is not listed is ignored and raises no change.
    /// </summary>
    public void RemoveFromWindowList(IWindowNG window) {
        if (!WindowList.Contains(window)) {
            return;
        }

        WindowList.Remove(window);

        WindowListChanged();
    }

    /// <summary>
    /// While any window is open the camera panels and the 3D tags are hidden; closing the last one shows again what was
    /// shown before (the values ToCommandLines keeps meanwhile).
    /// </summary>
    void WindowListChanged() {
        // Acts only on transitions between no window and some window; opening a second window or
        // closing one of two changes nothing here.
        if (WindowOpened == _cachedWindowOpened) {
            return;
        }
        _cachedWindowOpened = WindowOpened;
        // States are saved only on opening, so the values from before the first window survive
        // while windows are open.
        if (WindowOpened) {
            _cachedCameraNavPanelVisible = CameraNavigationVisible;
            _cachedCameraPositionListVisible = CameraPositionListVisible;
            _cachedSensorTagsVisible = SensorTagsVisible;
            _cachedActuatorTagsVisible = ActuatorTagsVisible;
        }
        // Example: nav panel shown, first window opens: cached = true, set to !true && true =
        // false; last window closes: !false && true = true, so it reappears.
        CameraNavigationVisible = !WindowOpened && _cachedCameraNavPanelVisible;
        CameraPositionListVisible = !WindowOpened && _cachedCameraPositionListVisible;
        SensorTagsVisible = !WindowOpened && _cachedSensorTagsVisible;
        ActuatorTagsVisible = !WindowOpened && _cachedActuatorTagsVisible;
    }

    /// <summary>
    /// The driver window's visualize mode shows the scene's 3D tags as they were before the window opened.
    /// </summary>
    public void DriversWindowVisualizeChanged() {
        SensorTagsVisible = _driverWindow.VisualizeSceneValue && _cachedSensorTagsVisible;
        ActuatorTagsVisible = _driverWindow.VisualizeSceneValue && _cachedActuatorTagsVisible;
    }

    /// <summary>
    /// Sets the height before Show, so the grid appears at the target height.
    /// </summary>
    public void ShowEditContextGrid(float targetHeight) {
        _editContext.GridTool.SetHeight(targetHeight);
        _editContext.GridTool.Show();
    }

    public void HideContextGrid() {
        _editContext.GridTool.Hide();
    }

    public void AddEditPlaceCommand(string prefabName) {
        _editContext.CommandHolder.AddCommand(new PlaceCommand(_editContext, prefabName, true));
    }

    public void AddClearSelectionCommand() {
        _editContext.CommandHolder.AddCommand(new ClearSelectionCommand(_editContext));
    }

    /// <summary>
    /// In Run context the command is initialized and executed at once, dropped without a record if
    /// ToCancel is set, and otherwise marked ChainUndoRedo before it is added. In other contexts it
    /// is only added to the holder.
    /// </summary>
    public void AddChangePointIOCommand(PointIO point, PointIOProxy newState, string message = null) {
        ChangePointIOCommand command = new ChangePointIOCommand(_editContext, point, newState, message);
        if (_contextMediator.Current == Contexts.Run) {
            command.Initialize();
            if (command.ToCancel) {
                return;
            } else {
                command.Execute();
                command.ChainUndoRedo = true;
            }
        }
        _editContext.CommandHolder.AddCommand(command);
    }

    public void AddChangeOperatingModeCommand(ComponentIO component, int operatingMode) {
        _editContext.CommandHolder.AddCommand(new ChangeOperatingModeCommand(_editContext, component, operatingMode));
    }

    public void AddUseEncoderCommand(ComponentIO component, bool useEncoder) {
        _editContext.CommandHolder.AddCommand(new UseEncoderCommand(_editContext, component, useEncoder));
    }

    public void AddChangeColorCommand(ComponentIO[] components, int colorIndex) {
        _editContext.CommandHolder.AddCommand(new ChangeColorCommand(_editContext, components, colorIndex));
    }

    /// <summary>
    /// The target of the current camera model, read directly from the camera manager.
    /// </summary>
    public Vector3 GetCameraTarget() {
        return _cameraManager.CurrentCameraModel.Target;
    }

    public List<GameObject> GetEditContextPrefabList() {
        return _editContext.prefabsList;
    }

    #region Properties

    /// <summary>
    /// Getter returns false if the panel reference is missing; the setter has no such check and
    /// needs the panel.
    /// </summary>
    public bool CameraPositionListVisible {
        get {
            if (_cameraPositionPanel == null) {
                return false;
            }
            return _cameraPositionPanel.IsVisible;
        }
        set {
            _cameraPositionPanel.IsVisible = value;
        }
    }

    /// <summary>
    /// Same pattern: null-guarded getter, direct setter.
    /// </summary>
    public bool QuickTagsTableVisible {
        get {
            if (_quickTagsTable == null) {
                return false;
            }
            return _quickTagsTable.IsVisible;
        }
        set {
            _quickTagsTable.IsVisible = value;
        }
    }

    public bool CameraNavigationVisible {
        get {
            if (_cameraNavPanel == null) {
                return false;
            }
            return _cameraNavPanel.IsVisible;
        }
        set {
            _cameraNavPanel.IsVisible = value;
        }
    }

    /// <summary>
    /// Setting raises GroupIOVisibilityChanged every time, even when the value does not change.
    /// </summary>
    public bool SensorTagsVisible {
        get {
            return _sensorNamesVisible;
        }
        set {
            _sensorNamesVisible = value;
            GroupIOVisibilityChanged?.Invoke();
        }
    }

    public bool ActuatorTagsVisible {
        get {
            return _actuatorNamesVisible;
        }
        set {
            _actuatorNamesVisible = value;
            GroupIOVisibilityChanged?.Invoke();
        }
    }

    /// <summary>
    /// Setting raises TagFormatChanged every time the value is assigned.
    /// </summary>
    public bool TagsAddressVisible {
        get {
            return _tagsAddressVisible;
        }
        set {
            _tagsAddressVisible = value;
            TagFormatChanged?.Invoke();
        }
    }

    /// <summary>
    /// Can only be set true in Edit context; in any other context, setting true hides the palette.
    /// </summary>
    public bool PaletteVisible {
        get {
            if (_palettePanel == null) {
                return false;
            }
            return _palettePanel.IsVisible;
        }
        set {
            _palettePanel.IsVisible = value && _contextMediator.Current == Contexts.Edit;
        }
    }

    /// <summary>
    /// Active state is separate from visibility; Update and SwitchToEdit drive it from the open
    /// windows and the current context.
    /// </summary>
    public bool PaletteActive {
        get {
            if (_palettePanel == null) {
                return false;
            }
            return _palettePanel.IsActive;
        }
        set {
            _palettePanel.IsActive = value;
        }
    }

    /// <summary>
    /// Reads the root's own active flag. Setting false only starts the fade-out through Hide, so
    /// the getter keeps returning true until SetDeactive runs.
    /// </summary>
    public bool Enabled {
        get {
            if (_uiRoot2D == null) {
                return false;
            }
            return _uiRoot2D.activeSelf;
        }
        set {
            if (value) Show();
            else Hide();
        }
    }

    /// <summary>
    /// True while at least one window is listed.
    /// </summary>
    public bool WindowOpened {
        get {
            return WindowList.Count > 0;
        }
    }

    public bool InputUIFocused {
        get {
            return UICamera.IsInputUISelected();
        }
    }

    public InstructorProxy InstructorProxy { get; private set; }

    /// <summary>
    /// Ordered from oldest to newest shown; changed only through AddToWindowList and
    /// RemoveFromWindowList.
    /// </summary>
    public List<IWindowNG> WindowList { get; private set; }
    public bool ShowWelcomeWindowAtStartup { get; set; }
    public bool WelcomeWindowNeedsAttention { get; set; }
    /// <summary>
    /// Set true by OnManualLinksLoaded and false by OnFailedToRetrieveFeed.
    /// </summary>
    public bool FeedSuccessfullyRetrieved { get; private set; }

    public UI.OrderCriteria OrderSceneListBy { get; set; }
    public bool ReverseSceneListOrder { get; set; }

    /// <summary>
    /// Taken from the same GameObject in Awake; the UI subscribes to its progress and completion
    /// events.
    /// </summary>
    public Updater Updater { get; private set; }
    public AcknowledgeWindowNG AcknowledgeWindow { get { return _acknowledgeWindow; } }
    public ConfirmationWindowNG ConfirmationWindow { get { return _confirmationWindow; } }

    #endregion Properties

    #region Events

    /// <summary>
    /// Raised by the SensorTagsVisible and ActuatorTagsVisible setters.
    /// </summary>
    public FioEvent GroupIOVisibilityChanged = new FioEvent();
    public FioEvent AddAllQuickTagFired = new FioEvent();
    /// <summary>
    /// Raised by the TagsAddressVisible setter.
    /// </summary>
    public FioEvent TagFormatChanged = new FioEvent();

    #endregion Events

}

} // namespace FactoryIO.Scripting
