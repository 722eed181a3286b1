/*
 * Builds the Edit menu tab, whose Undo, Redo, Copy, Paste and Select All entries act on the shared
 * edit state of the object tagged "Scripting". Awake looks up that object once and caches the edit
 * context, the scene and camera proxies and the five item buttons, so it must run before OnEnable
 * or any click handler. OnEnable then greys out each entry from the current state every time the
 * tab opens. Undo and redo go through the scene proxy, while copy, paste and select all are pushed
 * onto the command holder as new commands.
 */
using UnityEngine;

/// <summary>
/// Edit tab content script.
/// </summary>
public class MMEditTabNG : MMTabNG
{
    // Variables
    EditContext _editContext;
    FactoryIO.Scripting.SceneProxy _sceneProxy;
    FactoryIO.Scripting.CameraProxy _cameraProxy;
    MMItemButtonNG _undoButton, _redoButton, _copyButton, _pasteButton, _selectAllButton;

    private void Awake()
    {
        GameObject scriptingGameObject = GameObject.FindWithTag("Scripting");
        // The edit context is read directly rather than through a proxy because OnEnable queries
        // its command holder, selection list, copy buffer and voxel objects.
        _editContext = scriptingGameObject.GetComponent<EditContext>();
        _sceneProxy = new FactoryIO.Scripting.SceneProxy(scriptingGameObject.GetComponent<FactoryIO.Scripting.Scene>());
        _cameraProxy = new FactoryIO.Scripting.CameraProxy(scriptingGameObject.GetComponent<FactoryIO.Scripting.CameraManager>());

        _undoButton = transform.Find("UndoButton").GetComponent<MMItemButtonNG>();
        _redoButton = transform.Find("RedoButton").GetComponent<MMItemButtonNG>();
        _copyButton = transform.Find("CopyButton").GetComponent<MMItemButtonNG>();
        _pasteButton = transform.Find("PasteButton").GetComponent<MMItemButtonNG>();
        _selectAllButton = transform.Find("SelectAllButton").GetComponent<MMItemButtonNG>();
    }

    private void OnEnable()
    {
        // Button states are only computed here, so they reflect the state at the moment the tab is
        // shown and are not refreshed while it stays open.
        _undoButton.IsEnabled = _editContext.CommandHolder.CanUndo;
        _redoButton.IsEnabled = _editContext.CommandHolder.CanRedo;
        _copyButton.IsEnabled = _editContext.SelectionList.Count > 0;
        // Paste is enabled only when something has been copied; a null copy buffer and an empty
        // one both leave it disabled.
        _pasteButton.IsEnabled = _editContext.CopyProxies != null && (_editContext.CopyProxies?.Length ?? 0) > 0;
        _selectAllButton.IsEnabled = _editContext.VoxelObjects.Count > 0;
    }

    public void UndoClicked()
    {
        _sceneProxy.undo();
    }

    public void RedoClicked()
    {
        _sceneProxy.redo();
    }

    public void CopyClicked()
    {
        // Copy, paste and select all are wrapped in command objects and handed to the command
        // holder rather than performed here.
        _editContext.CommandHolder.AddCommand(new CopyCommand(_editContext));
    }

    public void PasteClicked()
    {
        _editContext.CommandHolder.AddCommand(new PasteCommand(_editContext));
    }

    public void SelectAllClicked()
    {
        _editContext.CommandHolder.AddCommand(new SelectAllCommand(_editContext));
    }

    public bool CameraAutoFocus
    {
        // Reads as false and ignores writes while the camera proxy is not yet created, so a
        // binding can touch this property before Awake runs.
        get => _cameraProxy?.auto_focus ?? false;
        set
        {
            if (_cameraProxy != null)
                _cameraProxy.auto_focus = value;
        }
    }
}
