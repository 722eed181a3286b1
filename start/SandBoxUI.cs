using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main scene's 2D interface, "/UI Root (2D)/OffsetGO" (tagged UiBase) with the panels and windows that UI.Awake
/// takes, as the scene held them: each with its own component and only the named children and widgets that the
/// program's Awake, Start, OnEnable and Update calls find, and the field values its code reads (the items a panel
/// clones are bare objects kept in an inactive holder, as prefabs). Windows and panels start hidden; a window's hide
/// tween ends in its SetDeactive, as the scene's tweens did. The widgets' click, change and submit delegates are
/// not wired: they were scene data too.
/// </summary>
public static partial class SandBox
{
    static GameObject _prefabs;

    static void BuildWindows()
    {
        GameObject root = new GameObject("UI Root (2D)");
        GameObject uiCamera = Child(root, "Camera");
        Add<Camera>(uiCamera).orthographic = true;
        Add<UICamera>(uiCamera);
        Tweens(root, new EventDelegate(() => GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.UI>().SetDeactive()));
        GameObject offset = Child(root, "OffsetGO");
        offset.tag = "UiBase";
        _prefabs = new GameObject("UI Prefabs");
        _prefabs.SetActive(false);

        BuildDialogs(offset);
        BuildOpenWindow(offset);
        BuildSaveWindow(offset);
        BuildOptionsWindow(offset);
        BuildWelcomeWindow(offset);
        BuildDriverWindow(offset);
        BuildMainMenu(offset);
        BuildToolbar(offset);
        BuildStatusBar(offset);
        BuildPalette(offset);
        BuildContextMenu(offset);
        BuildCameraPanels(offset);
        BuildQuickTagsTable(offset);
    }

    // The object at a path under the parent, made where missing.
    static GameObject Node(GameObject parent, string path)
    {
        GameObject go = parent;
        foreach (string name in path.Split('/'))
        {
            Transform found = go.transform.Find(name);
            go = found != null ? found.gameObject : Child(go, name);
        }
        return go;
    }

    static T Node<T>(GameObject parent, string path) where T : Component => Add<T>(Node(parent, path));

    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    // A bare object to clone, kept where nothing wakes it.
    static GameObject Prefab(string name) => Child(_prefabs, name);

    static UIButton Button(GameObject parent, string path)
    {
        GameObject go = Node(parent, path);
        Add<BoxCollider>(go);
        return Add<UIButton>(go);
    }

    static UIToggle Toggle(GameObject parent, string path)
    {
        GameObject go = Node(parent, path);
        Add<BoxCollider>(go);
        Add<UIButton>(go);
        return Add<UIToggle>(go);
    }

    // The show and the hide tween, in that order, not playing; the hide tween ends in the given call.
    static void Tweens(GameObject go, EventDelegate hidden)
    {
        Add<TweenAlpha>(go).enabled = false;
        TweenAlpha hide = Add<TweenAlpha>(go);
        hide.enabled = false;
        hide.onFinished.Add(hidden);
    }

    static T Window<T>(GameObject offset, string name, out GameObject background) where T : WindowBaseNG
    {
        GameObject window = Child(offset, name);
        background = Child(window, "Background");
        Add<BoxCollider>(background);
        T component = Add<T>(window);
        Tweens(background, new EventDelegate(component, "SetDeactive"));
        Hidden(background);
        return component;
    }

    // A window with a sidebar of tabs; each tab's contents are looked up by the window's own code.
    static T SidebarWindow<T>(GameObject parent, string name, int tabs, out GameObject background) where T : WindowSidebarContentNG
    {
        T window = Window<T>(parent, name, out background);
        window.contentsMouseScroll = Add<MouseScrollUI>(background);
        GameObject sidebar = Node(background, "Sidebar");
        Add<UIWidget>(sidebar);
        RadioGroupNG group = Add<RadioGroupNG>(sidebar);
        Node<UIScrollView>(sidebar, "TabsGridPanel");
        Node<UIGrid>(sidebar, "TabsGridPanel/Grid");
        for (int i = 0; i < tabs; i++)
        {
            UIToggle tab = Toggle(sidebar, "TabsGridPanel/Grid/Tab" + i);
            Add<MouseScrollUI>(tab.gameObject);
            group.items.Add(tab);
        }
        return window;
    }

    static T Contents<T>(GameObject background, string name) where T : Component
    {
        GameObject go = Hidden(Node(background, name));
        Add<UIScrollView>(go);
        Add<UIPanel>(go);
        return Add<T>(go);
    }

    static void BuildDialogs(GameObject offset)
    {
        Window<AcknowledgeWindowNG>(offset, "AcknowledgeWindow", out GameObject acknowledge);
        DialogLabels(acknowledge, "Ok");
        Window<ConfirmationWindowNG>(offset, "ConfirmationWindow", out GameObject confirmation);
        DialogLabels(confirmation, "Yes", "No");
        Window<ConfirmationWithCancelWindowNG>(offset, "ConfirmationWithCancelWindow", out GameObject withCancel);
        DialogLabels(withCancel, "Yes", "No", "Cancel");
    }

    static void DialogLabels(GameObject background, params string[] buttons)
    {
        Node<UILabel>(background, "TitleLabel");
        Node<UILabel>(background, "ContentLabel");
        foreach (string button in buttons)
        {
            GameObject label = Node(background, button + "ButtonContainer/" + button + "Button");
            Add<UILabel>(label);
            Add<BoxCollider>(label);
        }
    }

    static void BuildOpenWindow(GameObject offset)
    {
        OpenWindowNG window = SidebarWindow<OpenWindowNG>(offset, "OpenWindow", 2, out GameObject background);
        ScenePreviewManagerNG previews = Add<ScenePreviewManagerNG>(window.gameObject);
        previews._sceneItemPrefab = SceneItemPrefab();
        ScenesTab<OWMyscenesTabNG>(background, "MyScenesContents", previews);
        Node<UILabel>(background, "MyScenesContents/TitleLabel");
        UIPopupList order = Node<UIPopupList>(background, "MyScenesContents/OrderByDD");
        Add<OrderByOptionsNG>(order.gameObject).popup = order;
        ScenesTab<OWPrebuiltScenesTabNG>(background, "PrebuiltScenesContents", previews);
        Node<UILabel>(background, "PrebuiltScenesContents/TitleLabel");
    }

    static T ScenesTab<T>(GameObject background, string name, ScenePreviewManagerNG previews) where T : ScenesTabNG
    {
        T tab = Contents<T>(background, name);
        tab._previewManager = previews;
        Node<UIWidget>(tab.gameObject, "ScenesContainer");
        Node<UIGrid>(tab.gameObject, "ScenesContainer/Grid");
        return tab;
    }

    static GameObject SceneItemPrefab()
    {
        GameObject item = Prefab("SceneItem");
        Add<BoxCollider>(item);
        Add<UIButton>(item);
        Add<UIEventTrigger>(item);
        Add<MouseScrollUI>(item);
        Add<TooltipTriggerNG>(item);
        Add<SceneItemNG>(item);
        Button(item, "DeleteButton");
        Node<UITexture>(item, "Texture");
        Node<UILabel>(item, "TitleLabel");
        Node<UILabel>(item, "ContentLabel");
        Node<UILabel>(item, "DateLabel");
        return item;
    }

    static void BuildSaveWindow(GameObject offset)
    {
        SaveWindowNG window = SidebarWindow<SaveWindowNG>(offset, "SaveWindow", 1, out GameObject background);
        ScenePreviewManagerNG previews = Add<ScenePreviewManagerNG>(window.gameObject);
        previews._sceneItemPrefab = SceneItemPrefab();
        SWMyscenesTabNG tab = ScenesTab<SWMyscenesTabNG>(background, "SaveContents", previews);
        Node<UIInput>(tab.gameObject, "NameInput");
        Node<UITexture>(tab.gameObject, "ScreenshotTexture");
        Node<UIInput>(tab.gameObject, "DescriptionInput");
        Button(tab.gameObject, "SaveButton");
    }

    static void BuildOptionsWindow(GameObject offset)
    {
        OptionsWindowNG window = SidebarWindow<OptionsWindowNG>(offset, "OptionsWindow", 7, out GameObject background);
        GameObject sidebar = background.transform.Find("Sidebar").gameObject;
        Button(sidebar, "CloseButton");

        GameObject general = Contents<OWGeneralTabNG>(background, "GeneralContents").gameObject;
        Node<UIPopupList>(general, "LookInvertDD");
        Node<UIPopupList>(general, "LanguageDD");

        GameObject video = Contents<OWVideoTabNG>(background, "VideoContents").gameObject;
        Button(video, "ResolutionDD");
        Node<UIPopupList>(video, "ResolutionDD");
        Node<UIPopupList>(video, "DisplayModeDD");
        Node<UIPopupList>(video, "QualityDD");
        Node<UILabel>(video, "ResolutionWarningLabel");
        Button(video, "ApplyButton");
        Button(video, "DefaultButton");

        GameObject audio = Contents<OWAudioTabNG>(background, "AudioContents").gameObject;
        Node<UISlider>(audio, "VolumeSlider");

        OWControlsTabNG controls = Contents<OWControlsTabNG>(background, "ControlsContents");
        controls.optionsTabRadioGroup = sidebar.GetComponent<RadioGroupNG>();
        Node<UILabel>(controls.gameObject, "MessageWindow/ContentLabel");
        Button(controls.gameObject, "DefaultButton");
        // One key button per action the user binds (the ones Input keeps in config.cfg).
        foreach (string action in new[] { "move_forward", "move_backward", "move_right", "move_left",
            "vertical_translation", "edit_run", "camera_reset", "zoom", "jump", "yaw", "roll", "pitch", "console",
            "toggle_sensor_tags", "toggle_actuator_tags", "toggle_palette", "toggle_sensor_range", "apply_timescale",
            "pause_scene", "reset_scene" })
        {
            UIToggle key = Toggle(controls.gameObject, "Keys/" + action);
            UIButton keyButton = Button(key.gameObject, "KeyButton");
            Add<UISprite>(keyButton.gameObject);
            OWInputKeyNG input = Add<OWInputKeyNG>(key.gameObject);
            input.inputAction = action;
            input.inputLabel = Node<UILabel>(key.gameObject, "Label");
            input.buttonLabel = Node<UILabel>(keyButton.gameObject, "Label");
            input.buttons = new[] { key.GetComponent<UIButton>(), keyButton };
        }

        GameObject instructor = Contents<OWInstructorTabNG>(background, "InstructorContents").gameObject;
        Node<UIInput>(instructor, "PasswordInput");
        Button(instructor, "LockButton");
        Node<UILabel>(instructor, "LockButton/Label");
        Button(instructor, "LockCurrentPartsCB");
        Button(instructor, "RunModeOnlyCB");
        Button(instructor, "HideFailuresCB");

        GameObject licensing = Contents<OWLicensingTabNG>(background, "LicensingContents").gameObject;
        foreach (string container in new[] { "CurrentContainer", "ActivateContainer", "DeactivateContainer", "ProxyConfigContainer", "TrialContainer", "BottomWidget" })
            Node<UIWidget>(licensing, container);
        Node<UILabel>(licensing, "CurrentContainer/CurrentDescriptionLabel");
        Button(licensing, "CurrentContainer/CurrentButton");
        Button(licensing, "ActivateContainer/ActivateButton");
        Node<UIInput>(licensing, "ActivateContainer/ActivateInput");
        Button(licensing, "DeactivateContainer/DeactivateButton");
        Add<UIWidget>(Toggle(licensing, "UseProxyCB").gameObject);
        foreach (string input in new[] { "ProxyServerInput", "ProxyPortInput", "ProxyUserInput", "ProxyPasswordInput" })
            Node<UIInput>(licensing, "ProxyConfigContainer/" + input);

        GameObject about = Contents<OWAboutTabNG>(background, "AboutContents").gameObject;
        Node<UILabel>(about, "TitleLabel");
        Node<UILabel>(about, "SystemLabel");
    }

    static void BuildWelcomeWindow(GameObject offset)
    {
        WelcomeWindowNG window = SidebarWindow<WelcomeWindowNG>(offset, "WelcomeWindow", 6, out GameObject background);
        List<UIToggle> tabs = background.transform.Find("Sidebar").GetComponent<RadioGroupNG>().items;
        window.sidebarDocumentationAttention = Attention(tabs[0].gameObject);
        window.sidebarUpdaterAttention = Attention(tabs[4].gameObject);
        window.sidebarTrialAttention = Attention(tabs[5].gameObject);
        Add<UILabel>(Node(tabs[5].gameObject, "Label"));
        window.sidebarTrialTabLocalize = Add<UILocalize>(Node(tabs[5].gameObject, "Label"));

        WMDocumentationContentsNG learn = Contents<WMDocumentationContentsNG>(background, "DocumentationContents");
        learn.gridItemPrefab = LearnItemPrefab();
        foreach (string container in new[] { "DocumentationContainer", "TutorialsContainer" })
        {
            Node<UIWidget>(learn.gameObject, container);
            Node<UIGrid>(learn.gameObject, container + "/Grid");
            Node<UILabel>(learn.gameObject, container + "/ConnectionLabel");
            Node<UILocalize>(learn.gameObject, container + "/ConnectionLabel");
        }
        Node<UIWidget>(learn.gameObject, "BottomWidget");

        GameObject updater = Contents<WMUpdaterContentsNG>(background, "UpdaterContents").gameObject;
        Node<UILabel>(updater, "ContentLabelWidget/ContentLabel");
        Button(updater, "ReleaseNotesWidget/Button");
        Button(updater, "UpdateButton");
        Node<UILabel>(updater, "UpdateButton/Label");
    }

    // A marker on a tab that an animation shows while it needs attention.
    static GameObject Attention(GameObject tab)
    {
        UISprite marker = Node<UISprite>(tab, "Attention");
        Add<AnimateNG>(tab).targetSprite = marker;
        return marker.gameObject;
    }

    static GameObject LearnItemPrefab()
    {
        GameObject item = Prefab("LearnItem");
        Add<BoxCollider>(item);
        Add<UIButton>(item);
        Add<AnimateOnHoverNG>(item);
        WMLearnItemNG learn = Add<WMLearnItemNG>(item);
        UISprite popupIcon = Node<UISprite>(item, "PopupIcon");
        learn.popupAnimate = Add<AnimateNG>(popupIcon.gameObject);
        learn.popupAnimate.targetSprite = popupIcon;
        Node<UITexture>(item, "Texture");
        Node<UILabel>(item, "TitleLabel");
        Node<UILabel>(item, "ContentLabel");
        Hidden(Node(item, "PopupWidget"));
        Node<UIWidget>(item, "PopupWidget");
        Node<UILabel>(item, "PopupWidget/Label");
        Node<UISprite>(item, "LoadingAnim");
        return item;
    }

    static void BuildMainMenu(GameObject offset)
    {
        GameObject menu = Child(offset, "MainMenu");
        MainMenuNG mainMenu = Add<MainMenuNG>(menu);
        GameObject file = Hidden(Child(menu, "FileTab"));
        Add<MMFileTabNG>(file);
        MenuItem(file, "SaveButton", "save");
        MenuItem(file, "SaveAsButton", "save");
        GameObject edit = Hidden(Child(menu, "EditTab"));
        Add<MMEditTabNG>(edit);
        MenuItem(edit, "UndoButton", "undo");
        MenuItem(edit, "RedoButton", "redo");
        MenuItem(edit, "CopyButton", "copy");
        MenuItem(edit, "PasteButton", "paste");
        MenuItem(edit, "SelectAllButton", "select_all");
        GameObject view = Hidden(Child(menu, "ViewTab"));
        Add<MMViewTabNG>(view);
        MenuItem(view, "PaletteCB", "toggle_palette");

        var buttons = new List<MainMenuTabButtonNG>();
        foreach (GameObject tab in new[] { file, edit, view })
        {
            MainMenuTabButtonNG button = Add<MainMenuTabButtonNG>(Toggle(menu, tab.name + "Button").gameObject);
            button.tab = tab.GetComponent<MMTabNG>();
            buttons.Add(button);
        }
        mainMenu.tabButtons = buttons.ToArray();
    }

    static MMItemButtonNG MenuItem(GameObject tab, string name, string shortcut)
    {
        UIButton button = Button(tab, name);
        Node<UILabel>(button.gameObject, "ShortcutLabel");
        MMItemButtonNG item = Add<MMItemButtonNG>(button.gameObject);
        item.shortcutInputAction = shortcut;
        return item;
    }

    static void PlusLessItem(GameObject parent, string name, string shortcut)
    {
        UIButton button = Button(parent, name);
        Node<UILabel>(button.gameObject, "ShortcutLabel");
        Button(button.gameObject, "MoreButton");
        Button(button.gameObject, "LessButton");
        Add<MMItemPlusLessButtonNG>(button.gameObject).shortcutInputAction = shortcut;
    }

    static void BuildToolbar(GameObject offset)
    {
        GameObject toolbar = Child(offset, "Toolbar");
        GameObject run = Toggle(toolbar, "RunButton").gameObject;
        Add<UISprite>(run);
        Node<UISprite>(run, "Icon");
        Node<UISprite>(run, "LockedIcon");
        Toggle(toolbar, "PauseButton");
        Button(toolbar, "ResetButton");
        UIToggle timeScale = Toggle(toolbar, "TimeScaleButton");
        Add<UISprite>(timeScale.gameObject);
        Node<UILabel>(timeScale.gameObject, "Label");
        RadioGroupNG cameraModels = Node<RadioGroupNG>(toolbar, "CameraModelRadioGroup");
        foreach (string model in new[] { "OrbitCameraButton", "FlyCameraButton", "FPSCameraButton" })
            cameraModels.items.Add(Toggle(cameraModels.gameObject, model));
        Toggle(toolbar, "FollowButton");
        Toggle(toolbar, "CameraPositionPanelButton");
        Toggle(toolbar, "SensorTagsButton");
        Toggle(toolbar, "ActuatorTagsButton");
        Toggle(toolbar, "PaletteButton");
        Node(toolbar, "FollowTooltip");
        GameObject welcome = Button(toolbar, "WelcomeWindowButton").gameObject;
        UISprite attention = Node<UISprite>(welcome, "AttentionIcon");
        Add<AnimateNG>(welcome).targetSprite = attention;
        ToolbarNG component = Add<ToolbarNG>(toolbar);
        component.welcomeMenuAttentionIcon = attention.gameObject;

        GameObject panel = Child(toolbar, "TimeScalePanel");
        Add<UISprite>(panel);
        Node<TimeScaleSliderNG>(panel, "Slider");
        Add<TimeScalePanelNG>(panel)._button = timeScale.GetComponent<UIButton>();
    }

    static void BuildStatusBar(GameObject offset)
    {
        GameObject bar = Child(offset, "StatusBar");
        Node<UILabel>(bar, "SceneNameContainer/SceneNameLabel");
        Add<UIWidget>(Button(bar, "SceneNameContainer/Button").gameObject);
        Node<UILabel>(bar, "SceneNameContainer/DownloadLabel");
        Node<UILabel>(bar, "CurrentDriverContainer/CurrentDriverLabel");
        Node<UISprite>(bar, "CurrentDriverContainer/ConnectedSprite");
        Node<UISprite>(bar, "CurrentDriverContainer/WarningSprite");
        Add<StatusbarNG>(bar);
    }

    static void BuildPalette(GameObject offset)
    {
        GameObject palette = Child(offset, "PalettePanel");
        GameObject background = Child(palette, "Background");
        Add<UIWidget>(background);
        Node<UIScrollView>(background, "GridView");
        Node<UIGrid>(background, "GridView/Grid");
        Node<UIInput>(background, "SearchInput");
        Node<UIPopupList>(background, "DDPanel/ComponentTypeDD");
        Node<UILabel>(background, "SelectedItemLabel");
        PalettePanelNG panel = Add<PalettePanelNG>(palette);
        Tweens(background, new EventDelegate(panel, "SetDeactive"));
        Hidden(background);

        GameObject item = Prefab("PaletteItem");
        Add<BoxCollider>(item);
        Add<UIButton>(item);
        Add<MouseScrollUI>(item);
        Add<TooltipTriggerNG>(item);
        Add<PaletteItemNG>(item);
        Node<UISprite>(item, "Sprite");
        panel.itemPrefab = item;
    }

    static void BuildContextMenu(GameObject offset)
    {
        GameObject menu = Child(offset, "ContextMenu");
        GameObject main = Child(menu, "MainView");
        Add<UIWidget>(main);
        PlusLessItem(main, "YawButton", "yaw");
        PlusLessItem(main, "RollButton", "roll");
        PlusLessItem(main, "PitchButton", "pitch");
        PlusLessItem(main, "FineRotateButton", "");
        MenuItem(main, "ResetFineButton", "");
        MenuItem(main, "ConfigurationButton", "");
        MenuItem(main, "GroupButton", "group");
        Node<UILabel>(main, "GroupButton/NameLabel");
        Add<CMMainViewNG>(main);

        GameObject choice = Child(main, "ItemChoiceView");
        foreach (string button in new[] { "BaseToEmitButton", "PartToEmitButton" })
        {
            Button(choice, button);
            Node<UILabel>(choice, button + "/NameLabel");
            Node<UILocalize>(choice, button + "/NameLabel");
        }
        Add<CMItemChoiceView>(choice);

        GameObject color = Child(main, "ColorView");
        Node<UIGrid>(color, "Grid");
        GameObject swatch = Prefab("ColorItem");
        Add<BoxCollider>(swatch);
        Add<UIButton>(swatch);
        Node<UISprite>(swatch, "Sprite");
        Add<CMColorView>(color).itemPrefab = swatch;
        Add<CMEmitterViewNG>(Child(main, "EmitterView"));
        Add<CMEncoderViewNG>(Child(main, "EncoderView"));

        GameObject configuration = Child(menu, "ConfigurationView");
        Add<UISprite>(configuration);
        Add<RadioGroupNG>(configuration);
        Node<UIGrid>(configuration, "Grid");
        Add<CMConfigurationViewNG>(configuration).itemPrefab = ChoiceItemPrefab("OperatingModeItem");
        foreach (string view in new[] { "BaseToEmitView", "PartToEmitView" })
        {
            GameObject go = Child(menu, view);
            Add<UIWidget>(go);
            Node<UIGrid>(go, "Grid");
            Add<CMPartToEmitViewNG>(go).itemPrefab = ChoiceItemPrefab("ChoiceItem");
        }
        Add<ContextMenuNG>(menu);
    }

    static GameObject ChoiceItemPrefab(string name)
    {
        GameObject item = Prefab(name);
        Add<BoxCollider>(item);
        Add<UIButton>(item);
        Add<UIToggle>(item);
        Node<UILabel>(item, "Label");
        return item;
    }

    static void BuildCameraPanels(GameObject offset)
    {
        GameObject nav = Child(offset, "CameraNavPanel");
        Hidden(Child(nav, "Background"));
        Add<CameraNavPanelNG>(nav);

        GameObject positions = Child(offset, "CameraPositionPanel");
        GameObject background = Child(positions, "Background");
        Node<UIGrid>(background, "Grid");
        Hidden(background);
        GameObject item = Prefab("CameraPositionItem");
        Add<UIButton>(item);
        GameObject name = Node(item, "NameInput");
        Add<UILabel>(name);
        Add<UIInput>(name);
        Add<BoxCollider>(name);
        Node<UISprite>(item, "Icon");
        Add<CameraPositionItem>(item);
        Add<CameraPositionPanel>(positions).itemPrefab = item;
    }

    static void BuildQuickTagsTable(GameObject offset)
    {
        GameObject table = Child(offset, "QuickTagsTable");
        GameObject container = Child(table, "Container");
        Node<UISprite>(container, "Background");
        Node<UIScrollView>(container, "GridPanel");
        Node<UIGrid>(container, "GridPanel/Grid");
        Node<RadioGroupNG>(container, "GridPanel/Grid");
        Hidden(container);
        QuickTagsTableNG quickTags = Add<QuickTagsTableNG>(table);
        quickTags.quickTagBinarySensorPrefab = QuickTagPrefab<QuickTagBinaryNG>("QuickTagBinarySensor");
        quickTags.quickTagBinaryActuatorPrefab = QuickTagPrefab<QuickTagBinaryNG>("QuickTagBinaryActuator");
        quickTags.quickTagAnalogueSensorPrefab = QuickTagPrefab<QuickTagAnalogueNG>("QuickTagAnalogueSensor");
        quickTags.quickTagAnalogueActuatorPrefab = QuickTagPrefab<QuickTagAnalogueNG>("QuickTagAnalogueActuator");
        quickTags.quickTagIntSensorPrefab = QuickTagPrefab<QuickTagIntNG>("QuickTagIntSensor");
        quickTags.quickTagIntActuatorPrefab = QuickTagPrefab<QuickTagIntNG>("QuickTagIntActuator");
    }

    static GameObject QuickTagPrefab<T>(string name) where T : QuickTagNG
    {
        GameObject row = Prefab(name);
        Add<BoxCollider>(row);
        Add<UIToggle>(row);
        Add<MouseScrollUI>(row);
        foreach (string input in new[] { "NameInput", "AddressInput" })
        {
            Node<UIInput>(row, input);
            Node<BoxCollider>(row, input);
        }
        Node<UISprite>(row, "Background");
        Node<UISprite>(row, "Checkmark");
        foreach (string button in new[] { "ShortCircuitButton", "OpenCircuitButton", "NoneFailureButton", "UseForcedButton" })
            Add<UISprite>(Button(row, button).gameObject);
        Node<UILocalize>(row, "UseForcedButton");
        Node<UILabel>(row, "SeparatorLabel");
        if (typeof(T) == typeof(QuickTagBinaryNG))
        {
            Add<UISprite>(Button(row, "ValueButton").gameObject);
        }
        else if (typeof(T) == typeof(QuickTagAnalogueNG))
        {
            UISliderBothWaysNG slider = Node<UISliderBothWaysNG>(row, "ValueSlider");
            slider.foregroundWidget = Node<UISprite>(slider.gameObject, "Foreground");
            Node<UILabel>(slider.gameObject, "Label");
            Node<UISprite>(slider.gameObject, "Origin");
        }
        else
        {
            Node<UIInput>(row, "ValueInput");
            Node<PropertyBinding>(row, "ValueInput");
        }
        Add<T>(row);
        return row;
    }

    static void BuildDriverWindow(GameObject offset)
    {
        DriverWindowNG window = Window<DriverWindowNG>(offset, "DriverWindow", out GameObject background);
        window.inputTagPrefab = TagPrefab("InputTag");
        window.outputTagPrefab = TagPrefab("OutputTag");
        window.inputDockedTagPrefab = TagPrefab("InputDockedTag");
        window.outputDockedTagPrefab = TagPrefab("OutputDockedTag");
        window.inputSocketPrefab = SocketPrefab("InputSocket");
        window.outputSocketPrefab = SocketPrefab("OutputSocket");

        Node<UIPopupList>(background, "CurrentDriverDDPanel/CurrentDriverDD");
        Node<UIScrollBar>(background, "ContentsScrollbar");
        Button(background, "ClearButtonContainer/ClearButton");
        Add<UILocalize>(Button(background, "ConnectButtonContainer/ConnectButton").gameObject);
        Button(background, "PropertiesButtonContainer/PropertiesButton");
        Node<UISprite>(background, "ConnectedIcon");
        Node<UISprite>(background, "WarningIcon");
        Node<UISprite>(background, "LoadingContainer/LoadingAnim");
        foreach (string grid in new[] { "InputsGridContainer", "OutputsGridContainer" })
        {
            Node<UIScrollView>(background, grid + "/TagsGridPanel");
            Node<UIGrid>(background, grid + "/TagsGridPanel/Grid");
        }
        Node<UISprite>(background, "ContentsBg");
        Node<UISprite>(background, "ContentsAlternateBg");
        Button(background, "StatusbarBg/HelpButton");
        Toggle(background, "StatusbarBg/VisualizeToggle");
        Button(background, "StatusbarBg/ExportButton");
        Node(background, "DraggedTagsPanel");

        DriverContents<Advantech4750and4704ContentsNG>(background, "Advantech4750and4704Contents").chunkPrefab = AdvantechChunkPrefab();
        DriverContents<AllenBradleyLogix5000ContentsNG>(background, "AllenBradleyLogix5000Contents", true);
        DriverContents<AllenBradleyMicro800ContentsNG>(background, "AllenBradleyMicro800Contents", true);
        DriverContents<AllenBradleyMicroLogixContentsNG>(background, "AllenBradleyMicroLogixContents", true);
        DriverContents<AllenBradleySLC5ContentsNG>(background, "AllenBradleySLC5Contents", true);
        DriverContents<AutomgenContentsNG>(background, "AutomgenContents", true);
        DriverContents<ControlIOContentsNG>(background, "ControlIOContents");
        DriverContents<DORRERIXContentsNG>(background, "DORRERIXContents", true);
        DriverContents<ModbusTCPClientContentsNG>(background, "ModbusTCPClientContents", true);
        DriverContents<ModbusTCPServerContentsNG>(background, "ModbusTCPServerContents", true);
        DriverContents<SiemensLOGOContentsNG>(background, "SiemensLOGOTCPContents", true);
        DriverContents<SiemensS7300S7400ContentsNG>(background, "SiemensS7300S7400TCPContents", true);
        DriverContents<SiemensS71200S71500ContentsNG>(background, "SiemensS71200S71500TCPContents", true);
        DriverContents<S7PLCSIMContents>(background, "SiemensS7PLCSIMContents", true);
        OPCClientDAContentsNG opc = DriverContents<OPCClientDAContentsNG>(background, "OPCClientDAContents");
        Chunk<OPCClientDAChunkNG>(Node(opc.gameObject, "MainChunk"));
        Node<UISprite>(opc.gameObject, "MainChunk/LoadingContainer/LoadingAnim");
        Node<UILabel>(opc.gameObject, "PoweredByLabel");
        opc.opcSocketPrefab = OPCSocketPrefab();
        opc.driverNG = window;

        opc.propsNG = BuildDriverProperties(background);
    }

    // A driver's panel in the driver window: a scroll view with its top and bottom widgets and, for most drivers, the
    // chunk that holds its slots.
    static T DriverContents<T>(GameObject background, string name, bool mainChunk = false) where T : DriverContentsNG
    {
        GameObject go = Hidden(Node(background, name));
        Add<UIScrollView>(go);
        Add<UIPanel>(go);
        Node<UIWidget>(go, "TopWidget");
        Node<UIWidget>(go, "BottomWidget");
        if (mainChunk)
        {
            Chunk<GenericDriverChunkNG>(Node(go, "MainChunk"));
            Node<UILabel>(go, "PoweredByLabel");
        }
        return Add<T>(go);
    }

    static T Chunk<T>(GameObject chunk) where T : MonoBehaviour
    {
        Add<UISprite>(chunk);
        Node<UIWidget>(chunk, "ControlsTopWidget");
        Node<UILabel>(chunk, "DescriptionLabel");
        Node<UIInput>(chunk, "DescriptionLabel");
        return Add<T>(chunk);
    }

    static GameObject AdvantechChunkPrefab()
    {
        GameObject chunk = Prefab("AdvantechChunk");
        Node<UIPopupList>(chunk, "DeviceNumberDD");
        Button(chunk, "ConnectButton");
        Node<UILabel>(chunk, "ConnectButton/Label");
        Node<UISprite>(chunk, "ConnectedIcon");
        Node<UISprite>(chunk, "WarningIcon");
        Node<TooltipTriggerNG>(chunk, "InvertLabel");
        Add<TooltipTriggerNG>(Toggle(chunk, "InvertInputsCB").gameObject);
        Add<TooltipTriggerNG>(Toggle(chunk, "InvertOutputsCB").gameObject);
        Chunk<AdvantechChunkNG>(chunk);
        return chunk;
    }

    // A point that the driver window lists or docks; the window adds its DWTagItemNG.
    static GameObject TagPrefab(string name)
    {
        GameObject tag = Prefab(name);
        Add<UISprite>(tag);
        Add<BoxCollider>(tag);
        Add<UIButton>(tag);
        Add<TooltipTriggerNG>(tag);
        Add<MouseScrollUI>(tag);
        Add<UIDragDropItem>(tag).cloneOnDrag = true;
        Node<UILabel>(tag, "Label");
        Node<UISprite>(tag, "Icon");
        Hidden(Node(tag, "Frame"));
        Node<UISprite>(tag, "Frame");
        Node<UISprite>(tag, "Warning");
        return tag;
    }

    // A driver slot; the chunk adds its socket component.
    static GameObject SocketPrefab(string name)
    {
        GameObject socket = Prefab(name);
        Add<UISprite>(socket);
        Add<TooltipTriggerNG>(socket);
        Add<MouseScrollUI>(socket);
        Node<UILabel>(socket, "Label");
        Node<UISprite>(socket, "Socket/Icon");
        Node<UISprite>(socket, "Warning");
        Node<TooltipTriggerNG>(socket, "Warning");
        return socket;
    }

    static GameObject OPCSocketPrefab()
    {
        GameObject socket = Prefab("OPCSocket");
        Add<UISprite>(socket);
        Add<TooltipTriggerNG>(socket);
        Node<UILabel>(socket, "Label");
        foreach (string side in new[] { "Input", "Output" })
        {
            Node<UIWidget>(socket, side);
            Node<UISprite>(socket, side + "/Icon");
            Node<UISprite>(socket, side + "Warning");
            Node<TooltipTriggerNG>(socket, side + "Warning");
        }
        return socket;
    }

    static DWPropertiesWindowNG BuildDriverProperties(GameObject driverBackground)
    {
        DWPropertiesWindowNG window = SidebarWindow<DWPropertiesWindowNG>(driverBackground, "PropertiesWindow", 15, out GameObject background);

        GameObject advantech = Contents<Advantech4750and4704PropertiesNG>(background, "Advantech4750and4704Properties").gameObject;
        Node<UIPopupList>(advantech, "Advantech4750BoardCountDD");
        Node<UIPopupList>(advantech, "Advantech4704BoardCountDD");
        foreach (string name in new[] { "AllenBradleyLogix5000", "AllenBradleyMicro800", "AllenBradleyMicroLogix", "AllenBradleySLC5" })
        {
            GameObject page = Hidden(Node(background, name + "Properties"));
            Node<UIInput>(page, "HostnameInput");
        }
        Node<UIInput>(background, "AllenBradleyLogix5000Properties/CIPPathInput");
        Node<UIPopupList>(background, "AllenBradleyMicroLogixProperties/ModelDD");
        Node<UILabel>(background, "AllenBradleyMicroLogixProperties/FirmwareLabel");
        Node<UIPopupList>(background, "AllenBradleyMicroLogixProperties/FirmwareDD");
        Node<UILabel>(background, "AllenBradleyMicroLogixProperties/HostnameLabel");
        Contents<AllenBradleyLogix5000PropertiesNG>(background, "AllenBradleyLogix5000Properties");
        Contents<AllenBradleyMicro800PropertiesNG>(background, "AllenBradleyMicro800Properties");
        Contents<AllenBradleyMicroLogixPropertiesNG>(background, "AllenBradleyMicroLogixProperties");
        Contents<AllenBradleySLC5PropertiesNG>(background, "AllenBradleySLC5Properties");

        GameObject automgen = Hidden(Node(background, "AutomgenProperties"));
        PointCountInputs(automgen);
        foreach (string input in new[] { "HostnameInput", "PortInput", "ScaleInput" })
            Node<UIInput>(automgen, input);
        Contents<AutomgenPropertiesNG>(background, "AutomgenProperties");
        Contents<ControlIOPropertiesNG>(background, "ControlIOProperties");
        Contents<DORRERIXPropertiesNG>(background, "DORRERIXProperties");

        GameObject client = Hidden(Node(background, "ModbusTCPClientProperties"));
        PointCountInputs(client);
        foreach (string input in new[] { "HostnameInput", "PortInput", "SlaveIDInput", "ScaleInput" })
            Node<UIInput>(client, input);
        Node<UIPopupList>(client, "ReadDiscreteDD");
        Node<UIPopupList>(client, "ReadRegisterDD");
        Contents<ModbusTCPClientPropertiesNG>(background, "ModbusTCPClientProperties");

        GameObject server = Hidden(Node(background, "ModbusTCPServerProperties"));
        PointCountInputs(server);
        foreach (string input in new[] { "HostnameInput", "PortInput", "SlaveIDInput", "ScaleInput" })
            Node<UIInput>(server, input);
        foreach (string list in new[] { "NetworkAdapterDD", "WriteDiscreteDD", "ReadDiscreteDD", "WriteRegisterDD", "ReadRegisterDD" })
            Node<UIPopupList>(server, list);
        Contents<ModbusTCPServerPropertiesNG>(background, "ModbusTCPServerProperties");

        GameObject opc = Hidden(Node(background, "OPCClientDAProperties"));
        foreach (string input in new[] { "MachineNameInput", "ItemStartWithFilterInput", "ItemContainsFilterInput", "ItemLimitInput", "ServersDD/Input" })
            Node<UIInput>(opc, input);
        Node<UIPopupList>(opc, "ServersDD");
        foreach (string button in new[] { "BrowseServersButton", "BrowseItemsButton", "DefaultButton" })
            Button(opc, button);
        Node<UISprite>(opc, "LoadingContainer/LoadingAnim");
        Contents<OPCClientDAPropertiesNG>(background, "OPCClientDAProperties");

        foreach (string name in new[] { "SiemensLOGOTCP", "SiemensS7300S7400TCP", "SiemensS71200S71500TCP" })
        {
            GameObject page = Hidden(Node(background, name + "Properties"));
            PointCountInputs(page);
            Node<UIInput>(page, "HostnameInput");
            Node<UIPopupList>(page, "NetworkAdapterDD");
            Node<UIPopupList>(page, "PLCTypeDD");
        }
        foreach (string list in new[] { "WriteDiscreteToVMDD", "WriteNumericToVMDD" })
            Node<UIPopupList>(background, "SiemensLOGOTCPProperties/" + list);
        Node<UIInput>(background, "SiemensLOGOTCPProperties/ScaleInput");
        GameObject s7 = background.transform.Find("SiemensS7300S7400TCPProperties").gameObject;
        foreach (string list in new[] { "NumericDataTypeDD", "WriteDiscreteToVMDD", "WriteNumericToVMDD" })
            Node<UIPopupList>(s7, list);
        foreach (string label in new[] { "WriteDiscreteToVMLabel", "WriteNumericToVMLabel", "SlotLabel", "RackLabel", "IOConfigTitleLabel", "PointIOTitleLabel" })
            Node<UILabel>(s7, label);
        Node<UIInput>(s7, "SlotInput");
        Node<UIInput>(s7, "RackInput");
        Node<UIPopupList>(background, "SiemensS71200S71500TCPProperties/NumericDataTypeDD");
        Contents<SiemensLOGOPropertiesNG>(background, "SiemensLOGOTCPProperties");
        Contents<SiemensS7300S7400PropertiesNG>(background, "SiemensS7300S7400TCPProperties");
        Contents<SiemensS71200S71500PropertiesNG>(background, "SiemensS71200S71500TCPProperties");

        GameObject plcsim = Hidden(Node(background, "SiemensS7PLCSIMProperties"));
        Node<UIPopupList>(plcsim, "PLCTypeDD");
        Node<UIPopupList>(plcsim, "NumericDataTypeDD");
        PointCountInputs(plcsim);
        Contents<S7PLCSIMPropertiesNG>(background, "SiemensS7PLCSIMProperties");
        return window;
    }

    // The count and offset fields of a driver's bit and numeric points.
    static void PointCountInputs(GameObject page)
    {
        foreach (string kind in new[] { "BitInput", "BitOutput", "NumericInput", "NumericOutput" })
        {
            Node<UILabel>(page, kind + "Label");
            Node<UILocalize>(page, kind + "Label");
            Node<UIInput>(page, kind + "CountInput");
            Node<UIInput>(page, kind + "OffsetInput");
        }
    }
}
