/*
 * Represents one palette entry: it shows a sprite and tooltip for a placeable item and switches
 * the mouse cursor while the entry is pressed. Hover and press events update two flags, and
 * UpdateCursor derives the cursor from them. SetItem stores the item's name key, prefab name and
 * floor constraint for other code to read through the public properties.
 */
using UnityEngine;

/// <summary>
/// Handles a Palette Item control
/// </summary>
public class PaletteItemNG : MonoBehaviour
{
    // Fields
    FactoryIO.Scripting.CursorManager _cursorManager;
    UISprite _sprite;
    TooltipTriggerNG _tooltipTrigger;
    bool _isOver = false;
    bool _isPressed = false;

    private void Awake()
    {
        _cursorManager = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.CursorManager>();
        _sprite = transform.Find("Sprite").GetComponent<UISprite>();
        _tooltipTrigger = GetComponent<TooltipTriggerNG>();
    }

    void UpdateCursor()
    {
        // Pressing shows the drag cursor; both the hover and idle branches release it, so hovering
        // alone never changes the cursor.
        if (_isPressed)
            _cursorManager.SetCursor(FactoryIO.Scripting.CursorManager.Cursors.Drag, true);
        else if (_isOver)
            _cursorManager.ReleaseCursor();
        else
            _cursorManager.ReleaseCursor();
    }

    void OnHover(bool value)
    {
        _isOver = value;

        UpdateCursor();
    }

    void OnPress(bool value)
    {
        // Hover is cleared on press, so after release the cursor is released even if the pointer
        // is still over the item.
        _isOver = false;
        _isPressed = value;

        UpdateCursor();
    }

    public void SetItem(ComponentIO componentIO, GameObject prefab)
    {
        // Pulls the name key and tooltip key from the ComponentIO, the name from the prefab, and
        // the floored flag from the Floored constraint on its VoxelObject.
        SetItem(componentIO.nameKey, prefab.name, componentIO.tooltipKey, componentIO.GetComponent<VoxelObject>().Constraints.IsSet(Constraint.Floored));
    }

    public void SetItem(string nameKey, string prefabName, string tooltipKey, bool floored)
    {
        ItemName = nameKey;
        PrefabName = prefabName;
        Floored = floored;

        // The sprite name is the prefab name, so the atlas needs a sprite with exactly that name
        // for the icon to show.
        _sprite.spriteName = PrefabName;
        _tooltipTrigger.tooltipMessage = tooltipKey;
    }

    // Properties

    public string ItemName { get; private set; }

    public string PrefabName { get; private set; }

    public bool Floored { get; private set; }
}
