using UnityEngine;

/// <summary>
/// Handles elastic sizes on editor, the panel limits change
/// with the widget size there are attached
/// </summary>
public class ResizePanelSizeToWidgetNG : MonoBehaviour
{
    // Fields
    public UIWidget widget;
    UIPanel _panel;

    void Awake()
    {
        _panel = GetComponent<UIPanel>();
        if (!widget)
            widget = transform.parent.GetComponent<UIWidget>();
    }

    void Update()
    {
        UpdateSize();
    }

    public void UpdateSize()
    {
        // Clip offset is reset each frame so the clip region stays put while it tracks the widget
        // size.
        _panel.clipOffset = Vector2.zero;

        Vector4 clipRegion = _panel.baseClipRegion;
        // Only width and height are copied; the clip centre in x and y is left unchanged.
        clipRegion.z = widget.width;
        clipRegion.w = widget.height;
        _panel.baseClipRegion = clipRegion;
    }
}
