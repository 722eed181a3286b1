/*
 * Sidebar window that hosts the save tab and carries out save and delete requests. Awake builds
 * scene, camera and license proxies from the object tagged Scripting and passes them to the
 * SWMyscenesTabNG child. It also subscribes to scene-list changes so that the visible tab
 * refreshes, and OnDestroy removes that subscription. TryToSave treats a new name differently from
 * an existing one, and both overwrite and delete go through the shared confirmation window. Show
 * does nothing without a license.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class SaveWindowNG : WindowSidebarContentNG
{
    private SceneProxy _sceneProxy;
    private LicenseProxy _licenseProxy;

    private ConfirmationWindowNG _confirmationWindow;

    protected override void Awake()
    {
        base.Awake();

        var scripting = GameObject.FindWithTag("Scripting");
        
        _sceneProxy = new SceneProxy(scripting.GetComponent<Scene>());
        var cameraProxy = new CameraProxy(scripting.GetComponent<CameraManager>());
        _licenseProxy = new LicenseProxy(scripting.GetComponent<License>());

        _confirmationWindow = GameObject.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();

        var myScenesTab = background.transform.Find("SaveContents").GetComponent<SWMyscenesTabNG>();
        myScenesTab.SetContext(this, _sceneProxy, cameraProxy);
        // The window has exactly one content tab, the save tab.
        contents = new ContentWindowNG[]
        {
            myScenesTab,
        };

        _sceneProxy.register_in_savescenes_list_changed(SceneListChanged);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _sceneProxy.unregister_from_savescenes_list_changed(SceneListChanged);
    }

    private void SceneListChanged()
    {
        // Only a tab that is currently active and enabled is refreshed. Otherwise the change is
        // skipped here.
        if (currentContents != null && currentContents.isActiveAndEnabled)
        {
            currentContents.UpdateContents();
        }
    }

    
    private void Save(string saveName, string saveDescription)
    {
        _sceneProxy.save(saveName, saveDescription);
    }

    public void TryToSave(string saveName, string saveDescription)
    {
        // A null or empty name is ignored. The save tab also disables its button in that case.
        if (string.IsNullOrEmpty(saveName))
        {
            return;
        }

        // The lookup uses the lowercased name, so "Conveyor" is checked as "conveyor".
        if (_sceneProxy.exists(saveName.ToLower()))
        {
            Save(saveName, saveDescription);
            // For an existing name, Save has already been called when the overwrite prompt
            // appears.
            _confirmationWindow.SetNewWindow(Localization.Get("$MM_ConfirmationWindow_SAVEOVERWRITE_TITLE"), Localization.Format("$MM_ConfirmationWindow_SAVEOVERWRITE_DESCR", saveName), Localization.Get("$MM_ConfirmationWindow_SAVEOVERWRITE_YES"), Localization.Get("$MM_ConfirmationWindow_SAVEOVERWRITE_NO"));
            // Handlers run in the order they were added, so the proxy's confirm runs before the
            // window hides.
            _confirmationWindow.onYes += _sceneProxy.confirm;
            _confirmationWindow.onYes += Hide;
            _confirmationWindow.Show();
        }
        else
        {
            // A new name is saved and the window closes at once, with no prompt.
            Save(saveName, saveDescription);
            Hide();
        }
    }

    public void SceneDeleteClicked(SceneItemNG sceneItem)
    {
        _confirmationWindow.SetNewWindow(Localization.Get("$MM_ConfirmationWindow_DELETE_TITLE"), Localization.Format("$MM_ConfirmationWindow_DELETE_DESCR", sceneItem.SceneInfo.Name), Localization.Get("$MM_ConfirmationWindow_DELETE_YES"), Localization.Get("$MM_ConfirmationWindow_DELETE_NO"));
        _confirmationWindow.Show();
        // The lambda captures sceneItem, so a yes answer deletes the scene that was clicked, by
        // its name.
        _confirmationWindow.onYes += () => _sceneProxy.delete(sceneItem.SceneInfo.Name);
    }

    public override void Show()
    {
        // Without a license, the window stays hidden and nothing is reported.
        if (!_licenseProxy.has_license)
        {
            return;
        }

        base.Show();
    }
}
