using UnityEngine;

/// <summary>
/// Reposition the scroll panel
/// </summary>
public class MouseScrollUI : MonoBehaviour
{
    public UIScrollView scrollView;

    // Called when the mouse wheel is being rolled over the UI element
    void OnScroll(float delta)
    {
        // Scrolls only while the panel is active, this object is active and the content can
        // actually move vertically.
        if (scrollView && scrollView.gameObject.activeSelf && NGUITools.GetActive(this) && scrollView.shouldMoveVertically)
        {
            scrollView.Scroll(delta);
        }
    }

    // Called when the mouse hovers over the UI panel
    void OnHover(bool isOver)
    {
        // Tells the scroll view whether the pointer is over it, for its own use.
        if (scrollView) scrollView.MouseIsOver = isOver;
    }
}
