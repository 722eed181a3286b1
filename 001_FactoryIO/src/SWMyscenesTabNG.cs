/*
 * A save-window tab that lists the user's own saved scenes and collects a name and description for
 * saving. It hands those values to the owning SaveWindowNG through TryToSave. SetContext must run
 * before UpdateContents, because it stores the camera proxy and creates the texture that
 * UpdateContents fills with a fresh capture. Selecting a scene item copies its name and
 * description into the inputs.
 */
using FactoryIO.Scripting;
using SFB;
using UnityEngine;

public class SWMyscenesTabNG : ScenesTabNG
{
    private SaveWindowNG _context;
    private CameraProxy _cameraProxy;
    private UIInput _nameInput;
    private UITexture _screenshot;
    private Texture2D _screenshotTex;
    private UIInput _descriptionInput;
    private UIButton _saveButton;

    protected override void Awake()
    {
        base.Awake();
        this._nameInput = this.transform.Find("NameInput").GetComponent<UIInput>();
        this._screenshot = this.transform.Find("ScreenshotTexture").GetComponent<UITexture>();
        this._descriptionInput = this.transform.Find("DescriptionInput").GetComponent<UIInput>();
        this._saveButton = this.transform.Find("SaveButton").GetComponent<UIButton>();
    }

    protected override void Update()
    {
        base.Update();
        // Rechecked every frame, so the save button is enabled exactly while the name field is
        // non-empty.
        this._saveButton.isEnabled = !string.IsNullOrEmpty(this._nameInput.value);
        // Enter saves only while the name input has focus; Enter pressed anywhere else is ignored.
        if (!cInput.GetKeyDown("enter") || UICamera.selectedObject != this._nameInput.gameObject)
            return;
        this.SaveClicked();
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        ImageConversion.LoadImage(this._screenshotTex, this._cameraProxy.take_screenshot(false));
        var currentSceneInfo = this._sceneProxy.get_current_scene_info();
        // With no current scene info, both fields are reset to empty rather than keeping stale
        // text.
        this._descriptionInput.value = currentSceneInfo?.Description ?? string.Empty;
        this._nameInput.value = currentSceneInfo?.Name ?? string.Empty;
        // Focusing the name field here lets the Enter check in Update act straight away.
        this._nameInput.isSelected = true;
    }

    public void SetContext(
      SaveWindowNG context,
      SceneProxy sceneProxy,
      CameraProxy cameraProxy)
    {
        // The base overload stores the scene proxy and computes the grid's width allowance from
        // the window's sidebar.
        this.SetContext((WindowSidebarContentNG) context, sceneProxy);
        this._context = context;
        this._cameraProxy = cameraProxy;
        // The texture starts at the widget's pixel size and is bound to the widget once; later
        // captures only load new pixels into it.
        this._screenshotTex = new Texture2D(this._screenshot.width, this._screenshot.height);
        this._screenshot.mainTexture = (Texture) this._screenshotTex;
    }

    /// <summary>
    /// Only the user's own scenes are offered here, not the prebuilt ones.
    /// </summary>
    protected override System.Collections.Generic.Dictionary<string, SceneItemNG> GetSceneItems() => this._previewManager.SceneItems;

    public override void SceneItemClicked(SceneItemNG sceneItem)
    {
        this._nameInput.value = sceneItem.SceneInfo.Name;
        this._descriptionInput.value = sceneItem.SceneInfo.Description;
    }

    public override void SceneItemDoubleClicked(SceneItemNG sceneItem)
    {
        // Saves only when the name field already holds this item's name, as after SceneItemClicked
        // on the same item; otherwise the double click does nothing.
        if (this._nameInput.value != sceneItem.SceneInfo.Name)
            return;
        this.SceneItemClicked(sceneItem);
        this._context.TryToSave(sceneItem.SceneInfo.Name, sceneItem.SceneInfo.Description);
    }

    public override void SceneItemDeleteClicked(SceneItemNG sceneItem) => this._context.SceneDeleteClicked(sceneItem);

    public void SaveClicked() => this._context.TryToSave(this._nameInput.value, this._descriptionInput.value);
}
