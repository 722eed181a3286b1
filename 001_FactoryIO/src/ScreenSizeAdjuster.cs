using UnityEngine;

/// <summary>
/// This little script makes sure that a micro adjustment is applied when the screen size is odd, eliminating
/// the dotted outlines caused by UIInput in the aforementioned situation.
/// </summary>
public class ScreenSizeAdjuster : MonoBehaviour
{
    public Camera uicamera;
    public bool setAllChildrenPixelPrefect = false;

    void Awake()
    {
        // Subscribes to a static event; the matching unsubscribe in OnDestroy keeps destroyed
        // objects from being called.
        UICamera.onScreenResize += OnScreenResize;
    }

    void Start()
    {
        OnScreenResize();
    }

    void OnValidate()
    {
        // Editor-only path: marks every child rect pixel-perfect, then re-fires the resize so the
        // offset is applied again.
        if (setAllChildrenPixelPrefect)
        {
            // This should cover rest of UI elements
            foreach (var uIRect in GetComponentsInChildren<UIRect>(true))
            {
                uIRect.makePixelPerfect = true;
            }

            // Force UICamera update to trigger onScreenResize event after new values are applied
            uicamera.GetComponent<UICamera>().FireOnScreenResize();
        }
    }

    void OnDestroy()
    {
        UICamera.onScreenResize -= OnScreenResize;
    }

    void OnScreenResize()
    {
        // Odd screen sizes get a half-pixel shift; for example 1365x768 gives an offset of (0.5,
        // 0, 0).
        transform.localPosition = new Vector3(
            Screen.width % 2 != 0 ? 0.5f : 0.0f,
            Screen.height % 2 != 0 ? 0.5f : 0.0f,
            0.0f);
    }
}
