/*
 * Open-scene window with two tabs, saved scenes and prebuilt scenes, both given this window and
 * one shared SceneProxy. It registers for saved-scene list changes to refresh the visible tab and
 * unregisters on destroy. Clicking a scene loads it and hides the window, first going through the
 * unsaved-scene confirmation when the proxy reports changes. Deleting asks for confirmation and is
 * ignored for prebuilt scenes.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public class OpenWindowNG : WindowSidebarContentNG
{
    /// <summary>
    /// Empty when the proxy is not yet created.
    /// </summary>
    public string MyScenesPath => _sceneProxy?.my_scenes_path ?? string.Empty;
    public bool Lock { get; set; }

    private SceneProxy _sceneProxy;
    private ConfirmationWindowNG _confirmationWindow;
    private ScenePreviewManagerNG _previewManager;

    protected override void Awake()
    {
        base.Awake();
        _sceneProxy = new SceneProxy(GameObject.FindWithTag("Scripting").GetComponent<global::FactoryIO.Scripting.Scene>());
        _confirmationWindow = GameObject.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();
        _previewManager = GetComponent<ScenePreviewManagerNG>();

        OWMyscenesTabNG contentTab1 = background.transform.Find("MyScenesContents").GetComponent<OWMyscenesTabNG>();
        OWPrebuiltScenesTabNG contentTab2 = background.transform.Find("PrebuiltScenesContents").GetComponent<OWPrebuiltScenesTabNG>();

        contentTab1.SetContext(this, _sceneProxy);
        contentTab2.SetContext(this, _sceneProxy);
        // Index order matters: Show opens index 1, the prebuilt tab.
        contents = new ContentWindowNG[]
        {
            contentTab1,
            contentTab2
        };
        _sceneProxy.register_in_savescenes_list_changed(SceneListChanged);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _sceneProxy.unregister_from_savescenes_list_changed(SceneListChanged);
    }

    public override void Show()
    {
        base.Show();

        // With no scene items in the preview manager, the window opens on the prebuilt tab
        // instead.
        if (_previewManager.SceneItems.Count == 0)
            OpenContent(1);
    }

    private void SceneListChanged()
    {
        // Only an active, enabled tab is refreshed.
        if (currentContents != null && currentContents.isActiveAndEnabled)
            currentContents.UpdateContents();
    }

    public void SceneItemClicked(SceneItemNG sceneItem)
    {
        if (_sceneProxy.check_changes())
        {
            // OpenScene is handed over as the continuation; this method returns without loading.
            ui.ConfirmUnsavedScene(() => OpenScene(sceneItem));
            return;
        }

        OpenScene(sceneItem);
    }
    
    public void SceneItemDoubleClicked(SceneItemNG sceneItem)
    {
    }

    public void SceneDeleteClicked(SceneItemNG sceneItem)
    {
        if (sceneItem.SceneInfo.Type == SavedScene.Type.PreBuiltSavedScene)
        {
            return;
        }

        _confirmationWindow.Show();
        _confirmationWindow.SetNewWindow
        (
            Localization.Get("$MM_ConfirmationWindow_DELETE_TITLE"),
            Localization.Format("$MM_ConfirmationWindow_DELETE_DESCR", sceneItem.SceneInfo.Name),
            Localization.Get("$MM_ConfirmationWindow_DELETE_YES"),
            Localization.Get("$MM_ConfirmationWindow_DELETE_NO")
        );
        // Deletion happens only from the yes callback, using the scene's name.
        _confirmationWindow.onYes += () =>
        {
            _sceneProxy.delete(sceneItem.SceneInfo.Name);
        };
    }

    private void OpenScene(SceneItemNG sceneItem)
    {
        _sceneProxy.load(sceneItem.SceneInfo);
        PrevWindow = null;
        Hide();
    }
}
