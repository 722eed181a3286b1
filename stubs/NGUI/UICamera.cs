// Stand-in for NGUI's UICamera (with IsInputUISelected and FireOnScreenResize, added by the project's own
// copy). The event state (hovered and selected objects, last touch, control scheme) is kept as plain
// values; each frame the component follows the mouse position and raises onScreenResize when the screen
// size changes. No ray is cast: there is nothing drawn to hit.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }

    public delegate void OnScreenResize();

    static readonly List<UICamera> All = new List<UICamera>();
    static int _lastWidth = -1, _lastHeight = -1;

    public static OnScreenResize onScreenResize;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static Vector2 lastTouchPosition;
    public static ControlScheme currentScheme = ControlScheme.Mouse;

    // -1 left, -2 right, -3 middle mouse button.
    public static int currentTouchID = -1;

    public UICamera()
    {
        lock (All) All.Add(this);
    }

    // The camera of the first active UICamera.
    public static Camera currentCamera
    {
        get
        {
            UICamera[] cameras;
            lock (All)
            {
                All.RemoveAll(c => !c);
                cameras = All.ToArray();
            }
            foreach (UICamera c in cameras)
            {
                if (!c.isActiveAndEnabled) continue;
                Camera camera = c.GetComponent<Camera>();
                if (camera) return camera;
            }
            return null;
        }
    }

    // True while a text input holds the keyboard focus.
    public static bool IsInputUISelected()
    {
        if (!selectedObject) return false;
        UIInput input = selectedObject.GetComponent<UIInput>();
        return input != null && input.isActiveAndEnabled;
    }

    public void FireOnScreenResize()
    {
        _lastWidth = Screen.width;
        _lastHeight = Screen.height;
        onScreenResize?.Invoke();
    }

    void Update()
    {
        if (currentScheme == ControlScheme.Mouse) lastTouchPosition = Input.mousePosition;
        if (Screen.width != _lastWidth || Screen.height != _lastHeight)
        {
            bool first = _lastWidth < 0;
            _lastWidth = Screen.width;
            _lastHeight = Screen.height;
            if (!first) onScreenResize?.Invoke();
        }
    }
}
