/*
 * This code is the File tab of a menu. It routes its buttons to scene, app and license proxies and
 * to sibling windows found under the UI base. Awake finds the object tagged Scripting, wraps its
 * App, Scene and License components in proxies, and caches the windows and both save buttons. Each
 * click handler runs Awake first if it has not run, so a click arriving before Unity wakes the tab
 * still finds its references.
 */
using System;
using UnityEngine;

/// <summary>
/// File tab controller
/// </summary>
public class MMFileTabNG : MMTabNG
{
    // Variables
    FactoryIO.Scripting.UI _ui;
    FactoryIO.Scripting.AppProxy _appProxy;
    FactoryIO.Scripting.SceneProxy _sceneProxy;
    FactoryIO.Scripting.LicenseProxy _licenseProxy;
    OptionsWindowNG _optionsWindow;
    SaveWindowNG _saveWindow;
    OpenWindowNG _openWindow;
    DriverWindowNG _driversWindow;

    MMItemButtonNG _saveItemButton;
    MMItemButtonNG _saveAsItemButton;

    /// <summary>
    /// Lets handlers call Awake on demand while Unity's own later Awake call returns early instead
    /// of repeating the lookups.
    /// </summary>
    bool _awoke = false;

    private void Awake()
    {
        if (_awoke)
            return;

        GameObject scriptingObject = GameObject.FindWithTag("Scripting");
        _ui = scriptingObject.GetComponent<FactoryIO.Scripting.UI>();
        _appProxy = new FactoryIO.Scripting.AppProxy(scriptingObject.GetComponent<FactoryIO.Scripting.App>());
        _sceneProxy = new FactoryIO.Scripting.SceneProxy(scriptingObject.GetComponent<FactoryIO.Scripting.Scene>());
        _licenseProxy = new FactoryIO.Scripting.LicenseProxy(scriptingObject.GetComponent<FactoryIO.Scripting.License>());

        Transform baseTransform = GameObject.FindWithTag("UiBase").transform;
        _optionsWindow = baseTransform.Find("OptionsWindow").GetComponent<OptionsWindowNG>();
        _saveWindow = baseTransform.Find("SaveWindow").GetComponent<SaveWindowNG>();
        _openWindow = baseTransform.Find("OpenWindow").GetComponent<OpenWindowNG>();
        _driversWindow = baseTransform.Find("DriverWindow").GetComponent<DriverWindowNG>();

        _saveItemButton = transform.Find("SaveButton").GetComponent<MMItemButtonNG>();
        _saveAsItemButton = transform.Find("SaveAsButton").GetComponent<MMItemButtonNG>();

        _awoke = true;
    }

    public override void Initialize(bool runMode)
    {
        // Saving needs both edit mode and a license, so runMode true disables these buttons
        // whatever the license state.
        _saveItemButton.IsEnabled = !runMode && _licenseProxy.has_license;
        _saveAsItemButton.IsEnabled = !runMode && _licenseProxy.has_license;
    }

    public void NewClicked()
    {
        if (!_awoke)
            Awake();

        // With unsaved changes, clear is passed to the confirmation prompt as its callback instead
        // of running at once.
        if (_sceneProxy.check_changes())
            _ui.ConfirmUnsavedScene(_sceneProxy.clear);
        else
            _sceneProxy.clear();
    }

    public void OpenClicked()
    {
        if (!_awoke)
            Awake();

        // Hides the save window before showing open so only one file window is visible;
        // SaveAsClicked does the reverse.
        _saveWindow.Hide();
        _openWindow.Show();
    }

    public void SaveClicked()
    {
        if (!_awoke)
            Awake();

        FactoryIO.Scripting.SavedScene.Info? current = _sceneProxy.get_current_scene_info();
        // A scene with no current info has no name to save under, so it goes to save-as.
        if (!current.HasValue)
        {
            SaveAsClicked();
            return;
        }

        // The scene is overwritten in place only if it is among the user's scenes and of type
        // MySavedScene; failing either check opens save-as.
        if (_sceneProxy.is_scene_in_myscenes(current.Value) && (current.Value.Type == FactoryIO.Scripting.SavedScene.Type.MySavedScene))
            _sceneProxy.execute_save(current.Value.Name, current.Value.Description);
        else
            SaveAsClicked();
    }

    public void SaveAsClicked()
    {
        if (!_awoke)
            Awake();

        _sceneProxy.switch_edit();

        _openWindow.Hide();
        _saveWindow.Show();
    }

    public void OptionsClicked()
    {
        if (!_awoke)
            Awake();

        _optionsWindow.Show();
    }

    /// <summary>
    /// Like the other handlers, this one wakes the tab itself if Awake has not run yet.
    /// </summary>
    public void DriverConfigClicked()
    {
        if (!_awoke)
            Awake();

        _driversWindow.Show();
    }

    public void ExitClicked()
    {
        if (!_awoke)
            Awake();

        _appProxy.quit();
    }
}
