using UnityEngine;

/// <summary>
/// Shows its cursor while the mouse is over this widget (NGUI's OnHover) and hands the cursor back when it leaves.
/// </summary>
public class ChangeCursorOnHover : MonoBehaviour
{
    public FactoryIO.Scripting.CursorManager.Cursors cursor;

    FactoryIO.Scripting.CursorManager _cursorManager;

    private void Awake()
    {
        _cursorManager = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.CursorManager>();
    }

    void OnHover(bool value)
    {
        if (value)
            _cursorManager.SetCursor(cursor, true);
        else
            _cursorManager.ReleaseCursor();
    }
}
