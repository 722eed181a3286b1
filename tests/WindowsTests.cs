using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;

// Each window through the handlers its widgets were wired to, on the scene the start builds.
public class WindowsTests
{
    static T Find<T>(string path) => GameObject.FindWithTag("UiBase").transform.Find(path).GetComponent<T>();
    static UI Ui => TestScene.Get<UI>();
    static EditContext Edit => TestScene.Get<EditContext>();

    // The start's scene with the welcome window, shown on the first frame, closed again.
    static void Load()
    {
        TestScene.Load();
        Ui.CloseAllWindows();
        EngineLoop.Frame();
    }

    static List<string> Log()
    {
        var log = new List<string>();
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        return log;
    }

    // A click on a button: the event system makes it the current button and runs the handler.
    static void Click(Component button, Action handler)
    {
        button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        UIButton.current = button.GetComponent<UIButton>();
        handler();
        UIButton.current = null;
    }

    // Frames until the condition holds, giving the file watcher's thread time too.
    static bool Eventually(Func<bool> done) => EngineLoop.RunUntil(() =>
    {
        if (done()) return true;
        System.Threading.Thread.Sleep(10);
        return false;
    }, 500);

    static void Run(Command command)
    {
        Edit.CommandHolder.AddCommand(command);
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
    }

    // A lamp as the palette lists it, placed and selected when asked.
    static void Lamp(string name, bool place)
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        go.AddComponent<BtBoxShape>().extents = new Vector3(0.0625f, 0.125f, 0.0625f);
        go.AddComponent<BtRigidBody>();
        VoxelObject voxels = go.AddComponent<VoxelObject>();
        typeof(VoxelObject).GetField("localVoxels", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(voxels, new[] { Vector3Int.zero, Vector3Int.up });
        LightIndicator lamp = go.AddComponent<LightIndicator>();
        lamp.nameKey = "$" + name;
        lamp.label = go.AddComponent<UnityEngine.UI.Text>();
        lamp.emissiveRenderer = go.AddComponent<MeshRenderer>();
        go.AddComponent<LightIndicatorDefault>().anchor = go.transform;
        Edit.prefabsList.Add(go);
        Edit.Prefabs.Add(name, go);
        if (place)
            Run(new PlaceAtPosCommand(Edit, name, new Vector3(10, 0, 10), Quaternion.identity));
    }

    static void SceneFile(string name, int year)
    {
        File.WriteAllText(Path.Combine(TestScene.Get<Scene>().MyScenes.Path, name + ".tsim"),
            $"<Scene Version=\"2.5.6\" Type=\"MySavedScene\" Year=\"{year}\" Month=\"1\" Day=\"1\" Hour=\"0\" Minute=\"0\" Second=\"0\"><Description Data=\"{name}\"/></Scene>");
    }

    [Fact]
    public void DialogsRunTheCallbackOfTheButtonPressedAndEscapeClosesTheTopWindowFirst()
    {
        Load();
        ConfirmationWindowNG dialog = Ui.ConfirmationWindow;
        string answer = null;
        dialog.SetNewWindow("title", "question", "yes", "no");
        dialog.onYes = () => answer = "yes";
        dialog.onNo = () => answer = "no";
        dialog.Show();
        dialog.NoClicked();
        Assert.Equal("no", answer);
        Assert.False(dialog.IsVisible);

        bool proceeded = false;
        Ui.ConfirmUnsavedScene(() => proceeded = true);
        var unsaved = Find<ConfirmationWithCancelWindowNG>("ConfirmationWithCancelWindow");
        unsaved.CancelClicked();
        Assert.False(proceeded);
        Ui.ConfirmUnsavedScene(() => proceeded = true);
        unsaved.NoClicked();
        Assert.True(proceeded);

        AcknowledgeWindowNG ok = Ui.AcknowledgeWindow;
        ok.Show();
        ok.SetNewWindow("title", "text", "ok");
        ok.onOk = () => answer = "ok";
        EngineInput.TapKey(KeyCode.Return);
        EngineLoop.Frame();
        Assert.Equal("ok", answer);
        answer = null;
        EngineInput.TapKey(KeyCode.Return);                 // while the hide tween plays
        EngineLoop.Frame();
        Assert.Null(answer);

        Ui.CameraNavigationVisible = true;
        var options = Find<OptionsWindowNG>("OptionsWindow");
        options.Show();
        dialog.Show();
        Assert.False(Ui.CameraNavigationVisible);
        EngineInput.TapKey(KeyCode.Escape);
        EngineLoop.Frame();
        Assert.False(dialog.IsVisible);
        Assert.True(options.IsVisible);
        EngineInput.TapKey(KeyCode.Escape);
        EngineLoop.Frame(); EngineLoop.Frame();
        Assert.False(options.IsVisible);
        Assert.Empty(Ui.WindowList);
        Assert.True(Ui.CameraNavigationVisible);
    }

    [Fact]
    public void TheFileMenuOpensItsWindowsAndWithoutALicenceGreysSaving()
    {
        Load();
        var menu = Find<MainMenuNG>("MainMenu");
        Click(menu.tabButtons[0], menu.TabButtonPressed);
        var file = (MMFileTabNG)menu.tabButtons[0].tab;
        Assert.True(file.gameObject.activeSelf);
        Assert.False(file.transform.Find("SaveButton").GetComponent<UIButton>().isEnabled);
        Assert.False(file.transform.Find("SaveAsButton").GetComponent<UIButton>().isEnabled);

        file.OpenClicked();
        Assert.True(Find<OpenWindowNG>("OpenWindow").IsVisible);
        file.SaveClicked();
        Assert.False(Find<OpenWindowNG>("OpenWindow").IsVisible);
        Assert.False(Find<SaveWindowNG>("SaveWindow").IsVisible);
        file.OptionsClicked();
        Assert.True(Find<OptionsWindowNG>("OptionsWindow").IsVisible);
        file.DriverConfigClicked();
        Assert.True(EngineLoop.RunUntil(() => Find<DriverWindowNG>("DriverWindow").IsVisible, 5));
    }

    [Fact]
    public void TheContextMenuActsOnTheSelectionAndTheEditMenuUndoesAndRedoesIt()
    {
        Load();
        Lamp("LightIndicator", true);
        Ui.SetContextMenuVisibility(true);
        var main = Find<CMMainViewNG>("ContextMenu/MainView");
        Assert.True(main.transform.Find("YawButton").GetComponent<UIButton>().isEnabled);
        Assert.False(main.transform.Find("ConfigurationButton").GetComponent<UIButton>().isEnabled);

        main.DeleteClicked();
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
        Assert.Empty(Edit.VoxelObjects);
        Assert.False(main.gameObject.activeSelf);

        var menu = Find<MainMenuNG>("MainMenu");
        Click(menu.tabButtons[1], menu.TabButtonPressed);
        var edit = (MMEditTabNG)menu.tabButtons[1].tab;
        Assert.True(edit.transform.Find("UndoButton").GetComponent<UIButton>().isEnabled);
        Assert.False(edit.transform.Find("RedoButton").GetComponent<UIButton>().isEnabled);
        edit.UndoClicked();
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
        Assert.Single(Edit.VoxelObjects);
        edit.RedoClicked();
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
        Assert.Empty(Edit.VoxelObjects);

        TestScene.Get<ContextMediator>().SetRunContext();
        EngineLoop.Frame();
        Assert.False(menu.tabButtons[1].IsEnabled);
        Click(menu.tabButtons[2], menu.TabButtonPressed);
        var view = (MMViewTabNG)menu.tabButtons[2].tab;
        EngineLoop.Frame();
        Assert.False(view.transform.Find("PaletteCB").GetComponent<UIButton>().isEnabled);
        view.CameraNavValue = true;
        Assert.True(Ui.CameraNavigationVisible);
    }

    [Fact]
    public void TheOpenWindowListsTheScenesNewestFirstAndDeletesOneAfterConfirmation()
    {
        Load();
        SceneFile("first", 2020);
        SceneFile("third", 2022);
        SceneFile("second", 2021);
        Assert.True(Eventually(() => TestScene.Get<Scene>().MyScenes.Infos.Count() == 3));
        var open = Find<OpenWindowNG>("OpenWindow");
        open.Show();
        var mine = Find<OWMyscenesTabNG>("OpenWindow/Background/MyScenesContents");
        mine.OrderBy = (int)UI.OrderCriteria.Date;
        mine.ReverseOrder = true;
        string[] Listed() => mine.Grid.GetComponentsInChildren<SceneItemNG>().Select(i => i.SceneInfo.Name).ToArray();
        Assert.Equal(new[] { "third", "second", "first" }, Listed());

        SceneItemNG oldest = mine.Grid.GetComponentsInChildren<SceneItemNG>().Last();
        oldest.gameObject.SendMessage("OnHover", true);
        oldest.transform.Find("DeleteButton").gameObject.SendMessage("OnClick");
        Assert.True(Ui.ConfirmationWindow.IsVisible);
        Assert.True(File.Exists(oldest.SceneInfo.Path));
        Ui.ConfirmationWindow.YesClicked();
        Assert.False(File.Exists(oldest.SceneInfo.Path));
        Assert.True(Eventually(() => Listed().Length == 2));
        Assert.Equal(new[] { "third", "second" }, Listed());

        // Browse: the folder picked in the dialog becomes My Scenes.
        string picked = Directory.CreateDirectory(Path.Combine(TestScene.Home, "Picked")).FullName;
        SFB.StandaloneFileBrowser.PickNext(picked);
        mine.CurrentFolderClicked();
        Assert.Equal(picked, TestScene.Get<Scene>().MyScenes.Path);
    }

    [Fact]
    public void TheSaveWindowRefusesAnEmptyNameAsksBeforeOverwritingAndWithoutALicenceSaysSo()
    {
        Load();
        var save = Find<SaveWindowNG>("SaveWindow");
        save.Show();
        Assert.False(save.IsVisible);
        List<string> log = Log();

        save.TryToSave("", "nothing");
        Assert.Empty(log);
        save.TryToSave("line", "first");
        Assert.Contains("Saving is not allowed without a valid license", log);
        Assert.Empty(Directory.GetFiles(TestScene.Get<Scene>().MyScenes.Path));

        SceneFile("line", 2020);
        Assert.True(Eventually(() => TestScene.Get<Scene>().MyScenes.Contains("line")));
        log.Clear();
        save.TryToSave("line", "again");
        Assert.True(Ui.ConfirmationWindow.IsVisible);
        Assert.DoesNotContain("Saving is not allowed without a valid license", log);
        Ui.ConfirmationWindow.YesClicked();
        Assert.Contains("Saving is not allowed without a valid license", log);
    }

    [Fact]
    public void TheControlsTabRebindsAKeyToTheNextKeyReleasedAndEscapeCancels()
    {
        Load();
        var options = Find<OptionsWindowNG>("OptionsWindow");
        options.Show();
        options.OpenContent(3);
        EngineLoop.Frame();
        var controls = Find<OWControlsTabNG>("OptionsWindow/Background/ControlsContents");
        var jump = Find<OWInputKeyNG>("OptionsWindow/Background/ControlsContents/Keys/jump");
        GameObject modal = controls.transform.Find("MessageWindow").gameObject;

        Click(jump, controls.KeyButtonClicked);
        Assert.True(modal.activeSelf);
        EngineInput.TapKey(KeyCode.J);
        Assert.True(EngineLoop.RunUntil(() => !modal.activeSelf, 5));
        Assert.Equal("J", cInput.GetKeyText("jump"));
        Assert.Equal("J", jump.buttonLabel.text);

        Click(jump, controls.KeyButtonClicked);
        EngineInput.TapKey(KeyCode.Escape);
        Assert.True(EngineLoop.RunUntil(() => !modal.activeSelf, 5));
        Assert.Equal("J", cInput.GetKeyText("jump"));
        Assert.True(options.IsVisible);

        // Closing the window while a key is awaited ends the wait; the tab takes a key again when it opens.
        Click(jump, controls.KeyButtonClicked);
        options.Hide();
        EngineLoop.RunUntil(() => !controls.gameObject.activeInHierarchy, 60);
        options.Show();
        options.OpenContent(3);
        EngineLoop.Frame();
        Click(jump, controls.KeyButtonClicked);
        EngineInput.TapKey(KeyCode.K);
        Assert.True(EngineLoop.RunUntil(() => !modal.activeSelf, 5));
        Assert.Equal("K", cInput.GetKeyText("jump"));
    }

    [Fact]
    public void TheVideoTabStillFollowsScreenResizesAfterItWasHidden()
    {
        Load();
        var options = Find<OptionsWindowNG>("OptionsWindow");
        options.Show();
        options.OpenContent(1);
        EngineLoop.Frame();
        options.OpenContent(0);
        options.OpenContent(1);
        EngineLoop.Frame();
        var video = Find<UIPanel>("OptionsWindow/Background/VideoContents");
        video.clipOffset = new Vector2(0f, 50f);

        Screen.SetResolution(1280, 720, false);
        EngineLoop.Frame();

        Assert.Equal(Vector2.zero, video.clipOffset);
    }

    [Fact]
    public void TheWelcomeWindowStartsANewSceneOpensScenesAndComesBackAndLaysOutItsTutorials()
    {
        TestScene.Load();
        var welcome = Find<WelcomeWindowNG>("WelcomeWindow");
        var open = Find<OpenWindowNG>("OpenWindow");
        Assert.True(welcome.IsVisible);

        welcome.OpenContent(2);
        Assert.False(welcome.IsVisible);
        Assert.True(open.IsVisible);
        open.Hide();
        Assert.True(welcome.IsVisible);
        welcome.OpenContent(1);
        Assert.False(welcome.IsVisible);
        Assert.Empty(Ui.WindowList);

        Find<ToolbarNG>("Toolbar").WelcomeWindowClicked();
        Assert.True(welcome.IsVisible);
        var tutorials = Enumerable.Range(0, 12).Select(i => new LearnResourceInfo
        {
            Type = LearnResourceType.Tutorial, Title = "t" + i, Content = "", Popup = "",
            Uri = new Uri("file:///tutorial" + i), ImageUri = new Uri("file:///tutorial" + i + ".png"), Guid = Guid.NewGuid()
        }).ToArray();
        welcome.OnLearnResourcesLoaded(tutorials);
        var bottom = Find<UIWidget>("WelcomeWindow/Background/DocumentationContents/BottomWidget");
        var grid = Find<UIGrid>("WelcomeWindow/Background/DocumentationContents/TutorialsContainer/Grid");
        int rows = (tutorials.Length + grid.maxPerLine - 1) / grid.maxPerLine;
        Assert.Equal(-(30 + rows * (int)grid.cellHeight), bottom.topAnchor.absolute);
        Assert.Equal(12, grid.transform.childCount);
    }

    [Fact]
    public void TheToolbarRunsPausesAndScalesTimeAndShowsTheSceneState()
    {
        Load();
        var toolbar = Find<ToolbarNG>("Toolbar");
        var reset = Find<UIButton>("Toolbar/ResetButton");
        Assert.False(reset.isEnabled);

        toolbar.RunClicked();
        EngineLoop.Frame();
        Assert.Equal(Contexts.Run, TestScene.Get<ContextMediator>().Current);
        Assert.True(Find<UIToggle>("Toolbar/RunButton").value);
        Assert.True(reset.isEnabled);
        Assert.False(Find<UIButton>("Toolbar/PaletteButton").isEnabled);

        toolbar.PauseClicked();
        toolbar.ApplyTimeScaleClicked();
        Find<TimeScalePanelNG>("Toolbar/TimeScalePanel").TimeScaleIndex = 1;
        EngineLoop.Frame();
        Assert.True(TestScene.Get<Scene>().Paused);
        Assert.Equal(2f, BtDiscreteDynamicsWorld.Instance.TimeScale);
        Assert.Equal("2x", Find<UILabel>("Toolbar/TimeScaleButton/Label").text);
        Assert.True(Find<UIToggle>("Toolbar/PauseButton").value);

        toolbar.RunClicked();
        EngineLoop.Frame();
        Assert.Equal(Contexts.Edit, TestScene.Get<ContextMediator>().Current);
        Assert.False(reset.isEnabled);
    }

    [Fact]
    public void TheStatusBarNamesTheDriverAndWithoutALicenceItsSceneNameOpensTheLicensingTab()
    {
        Load();
        var status = Find<StatusbarNG>("StatusBar");
        Assert.Equal("$DW_DRIVER_None", Find<UILabel>("StatusBar/CurrentDriverContainer/CurrentDriverLabel").text);
        Assert.True(Find<UIButton>("StatusBar/SceneNameContainer/Button").isEnabled);

        status.SceneNameClicked();
        EngineLoop.Frame();
        Assert.True(Find<OptionsWindowNG>("OptionsWindow").IsVisible);
        Transform licensing = GameObject.FindWithTag("UiBase").transform.Find("OptionsWindow/Background/LicensingContents");
        Assert.True(licensing.gameObject.activeSelf);
        Assert.True(licensing.Find("ActivateContainer").gameObject.activeSelf);
        Assert.False(licensing.Find("DeactivateContainer").gameObject.activeSelf);
    }

    [Fact]
    public void ThePaletteListsThePrefabsThatMatchTheSearch()
    {
        Load();
        Lamp("LightIndicator", false);
        Lamp("StackLight", false);
        Find<ToolbarNG>("Toolbar").ShowPaletteClicked();
        var palette = Find<PalettePanelNG>("PalettePanel");
        Transform grid = GameObject.FindWithTag("UiBase").transform.Find("PalettePanel/Background/GridView/Grid");
        Assert.True(palette.IsVisible);
        Assert.Equal(2, grid.childCount);

        Find<UIInput>("PalettePanel/Background/SearchInput").value = " Stack ";
        palette.SearchInputChange();
        EngineLoop.Frame();
        Assert.Equal(new[] { "StackLight" }, grid.GetComponentsInChildren<PaletteItemNG>().Select(i => i.PrefabName).ToArray());
    }

    [Fact]
    public void TheCameraPadMovesTheCameraWhileHeldAndThePositionListGoesToAndDropsPositions()
    {
        Load();
        var pad = Find<CameraNavPanelNG>("CameraNavPanel");
        var cameras = TestScene.Get<CameraManager>();
        Transform camera = cameras.cameraTransform;
        Vector3 start = camera.position;
        pad.RotateLeftPressed(true);
        EngineLoop.RunUntil(() => false, 30);
        pad.RotateLeftPressed(false);
        EngineLoop.RunUntil(() => false, 300);
        Vector3 settled = camera.position;
        EngineLoop.RunUntil(() => false, 60);
        Assert.True(Vector3.Distance(start, settled) > 0.1f);
        Assert.True(Vector3.Distance(settled, camera.position) < 0.001f);

        cameras.SavePosition("view");
        Ui.CameraPositionListVisible = true;
        EngineLoop.Frame();
        var item = GameObject.FindWithTag("UiBase").transform.Find("CameraPositionPanel").GetComponentInChildren<CameraPositionItem>();
        Assert.Equal("view", item.transform.Find("NameInput").GetComponent<UIInput>().value);
        item.RemoveClicked();
        EngineLoop.Frame();
        Assert.Empty(cameras.CameraPositions);
        Assert.Null(GameObject.FindWithTag("UiBase").transform.Find("CameraPositionPanel").GetComponentInChildren<CameraPositionItem>());
    }

    [Fact]
    public void WithoutALicenceTheDriverWindowListsEveryDriverButKeepsNone()
    {
        Load();
        var window = Find<DriverWindowNG>("DriverWindow");
        window.Show();
        Assert.True(EngineLoop.RunUntil(() => window.IsVisible, 5));
        EngineLoop.Frame();
        Assert.Equal(16, window.ComboBox.items.Count);
        Assert.Equal("$DW_DRIVER_None", window.ComboBox.value);
        Assert.False(Find<UIButton>("DriverWindow/Background/PropertiesButtonContainer/PropertiesButton").isEnabled);
        Assert.False(Find<UIButton>("DriverWindow/Background/ConnectButtonContainer/ConnectButton").gameObject.activeSelf);

        window.ComboBox.SelectedIndex = window.ComboBox.items.IndexOf("$DW_DRIVER_ModbusTCPServer");
        EngineLoop.Frame();
        Assert.Equal(DriverManager.Driver.None, DriverManager.Instance.CurrentDriver);
    }

    // Begins behind the licence: the steps that run once a driver is the current one (its panel and its
    // settings page shown), never a licence that passes.
    [Fact]
    public void ADriversPanelMapsAPointDraggedOntoASlotAndItsSettingsPageWritesTheDriver()
    {
        Load();
        var sensor = new BitInput("$Sensor");
        sensor.GetFreeMemory();
        var window = Find<DriverWindowNG>("DriverWindow");
        window.Show();
        EngineLoop.RunUntil(() => window.IsVisible, 5);
        var panel = Find<ModbusTCPServerContentsNG>("DriverWindow/Background/ModbusTCPServerContents");
        panel.gameObject.SetActive(true);
        EngineLoop.Frame();

        DWTagItemNG listed = Find<Transform>("DriverWindow/Background/InputsGridContainer/TagsGridPanel/Grid")
            .GetComponentsInChildren<DWTagItemNG>().Single(t => t.PointIO == sensor);
        DWTagItemNG slot = panel.BITags[2];
        EngineInput.PressMouseButton(0);
        EngineLoop.Frame();
        listed.gameObject.SendMessage("OnDragStart");
        GameObject dragged = listed.GetComponent<UIDragDropItem>().ClonedGO;
        slot.gameObject.SendMessage("OnDragOverEnd", dragged);
        dragged.SendMessage("OnDragEnd");
        EngineInput.ReleaseMouseButton(0);
        EngineLoop.Frame();
        ModbusTCPServerDriver driver = DriverManager.Instance.ModbusTCPServerDriver;
        Assert.Same(sensor, driver.BitInputArray[2]);
        Assert.Same(sensor, slot.PointIO);

        panel.Clear();
        Assert.Null(driver.BitInputArray[2]);
        Assert.Null(slot.PointIO);

        var settings = Find<DWPropertiesWindowNG>("DriverWindow/Background/PropertiesWindow");
        settings.ShowDriver((int)DriverManager.Driver.ModbusTCPServer);
        EngineLoop.Frame();
        var port = Find<UIInput>("DriverWindow/Background/PropertiesWindow/Background/ModbusTCPServerProperties/PortInput");
        Assert.Equal(driver.Port.ToString(), port.value);
        port.value = "1502";
        settings.Hide();
        Assert.Equal(1502, driver.Port);
        settings.ShowDriver((int)DriverManager.Driver.ControlIO);
        Assert.True(Find<ControlIOPropertiesNG>("DriverWindow/Background/PropertiesWindow/Background/ControlIOProperties").isActiveAndEnabled);
    }

    [Fact]
    public void AQuickTagForcesItsPointUndoablyAndItsRemovalHidesTheTable()
    {
        Load();
        var lamp = new BitOutput("$Lamp");
        lamp.GetFreeMemory();
        var table = Find<QuickTagsTableNG>("QuickTagsTable");
        Assert.True(table.CreateQuickTag(lamp));
        Assert.True(table.IsVisible);
        var row = table.GridTransform.GetComponentInChildren<QuickTagBinaryNG>();

        row.ForcedButtonClicked();
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
        Assert.True(lamp.UseForcedValue);
        Assert.True(lamp.Value);
        Edit.CommandHolder.Undo();
        EngineLoop.RunUntil(() => Edit.CommandHolder.Empty, 30);
        Assert.False(lamp.UseForcedValue);

        Assert.False(table.CreateQuickTag(lamp));
        row.RemoveClicked();
        EngineLoop.Frame();
        Assert.False(table.IsVisible);
        Assert.Null(table.GridTransform.GetComponentInChildren<QuickTagBinaryNG>());
    }
}
