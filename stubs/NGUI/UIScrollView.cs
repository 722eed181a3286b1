// Stand-in for NGUI's UIScrollView (with the members the project's own copy added: Lock,
// ForceScrollBarsAlphaUpdate, MouseIsOver). Whether the content needs vertical scrolling is computed from
// the widgets under it and the panel's clip region; with nothing drawn, the view itself does not move.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public bool Lock;
    public bool ForceScrollBarsAlphaUpdate;
    public bool MouseIsOver;

    // True when the widgets under the view are taller than the panel's clip region.
    public bool shouldMoveVertically
    {
        get
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel == null) return false;
            Vector3[] clip = panel.worldCorners;
            float viewHeight = clip[1].y - clip[0].y;
            Bounds content = NGUIMath.CalculateAbsoluteWidgetBounds(transform);
            return content.size.y > viewHeight + 0.001f;
        }
    }

    // Back to the top of the content: the clip region loses its scroll offset.
    public void ResetPosition()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset = Vector2.zero;
    }

    // The scroll bars only show the position; nothing is drawn.
    public void UpdateScrollbars()
    {
    }

    // A wheel step; the content is not drawn, so there is no position to move.
    public void Scroll(float delta)
    {
    }
}
