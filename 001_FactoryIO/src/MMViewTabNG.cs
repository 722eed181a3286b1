/*
 * Runs the View menu tab, forwarding console, quick-tag and visibility toggles to scripting
 * proxies built in Awake from the object tagged "Scripting". Each boolean property passes straight
 * through to one proxy flag, reading false and ignoring writes while its proxy is missing, so
 * bindings can touch them before Awake. Update re-evaluates every frame whether the palette toggle
 * is usable, which tracks context changes without any event wiring.
 */
using UnityEngine;

/// <summary>
/// "View" Menu tab controller
/// </summary>
public class MMViewTabNG : MMTabNG
{
    // Variables
    ContextMediator _contextMediator;
    FactoryIO.Scripting.UIProxy _uiProxy;
    FactoryIO.Scripting.SceneProxy _sceneProxy;
    FactoryIO.Scripting.StatsProxy _statsProxy;
    MMItemButtonNG _palletCB;

    private void Awake()
    {
        // Get a UI object
        GameObject scriptingGameObject = GameObject.FindWithTag("Scripting");
        // The console is opened through the context mediator, while the quick-tag and visibility
        // actions go through the UI, scene and stats proxies created below.
        _contextMediator = scriptingGameObject.GetComponent<ContextMediator>();
        _uiProxy = new FactoryIO.Scripting.UIProxy(scriptingGameObject.GetComponent<FactoryIO.Scripting.UI>());
        _sceneProxy = new FactoryIO.Scripting.SceneProxy(scriptingGameObject.GetComponent<FactoryIO.Scripting.Scene>());
        _statsProxy = new FactoryIO.Scripting.StatsProxy(scriptingGameObject.GetComponent<FactoryIO.Scripting.Stats>());

        // The child is named "PaletteCB"; only this entry is cached because it is the only one
        // whose enabled state changes.
        _palletCB = transform.Find("PaletteCB").GetComponent<MMItemButtonNG>();
    }

    private void Update()
    {
        // The palette entry is enabled only while the scene is in the Edit context and is disabled
        // as soon as the context changes, within one frame.
        _palletCB.IsEnabled = _sceneProxy.current_context == Contexts.Edit;
    }

    public void ShowConsoleClicked()
    {
        _contextMediator.ShowConsole();
    }

    public void AddAllQuickTagsClicked()
    {
        // Adding and clearing quick tags are single proxy calls with no local state kept here.
        _uiProxy.add_all_quick_tags();
    }

    public void ClearQuickTagsClicked()
    {
        _uiProxy.clear_quick_tags();
    }

    // Properties
    public bool CameraNavValue
    {
        // The camera navigation, camera position list, palette and tag toggles all read and write
        // the UI proxy.
        get => _uiProxy?.show_camera_navigation ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.show_camera_navigation = value;
        }
    }

    public bool CameraPositionValue
    {
        get => _uiProxy?.camera_position_list_visible ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.camera_position_list_visible = value;
        }
    }

    public bool PaletteValue
    {
        get => _uiProxy?.palette_visible ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.palette_visible = value;
        }
    }

    public bool SensorTagsValue
    {
        get => _uiProxy?.show_sensors ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.show_sensors = value;
        }
    }

    public bool ActuatorTagsValue
    {
        get => _uiProxy?.show_actuators ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.show_actuators = value;
        }
    }

    public bool TagsAddressValue
    {
        get => _uiProxy?.show_addresses ?? false;
        set
        {
            if (_uiProxy != null)
                _uiProxy.show_addresses = value;
        }
    }

    public bool DebugSensorRangeValue
    {
        // Unlike the other toggles, the sensor range debug flag lives on the scene proxy.
        get => _sceneProxy?.debug_sensor_range ?? false;
        set
        {
            if (_sceneProxy != null)
                _sceneProxy.debug_sensor_range = value;
        }
    }

    public bool ShowStats
    {
        // Statistics visibility is held by the stats proxy.
        get => _statsProxy?.visible ?? false;
        set
        {
            if (_statsProxy != null)
                _statsProxy.visible = value;
        }
    }
}
