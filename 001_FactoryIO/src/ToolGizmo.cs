using UnityEngine;

/// <summary>
/// Base of the edit-mode handles that the user drags (fine position, fine rotation, sensor range). Its body is
/// what the selection ray hits, Active shows or hides it, and it takes its pressed colour while a drag holds it.
/// </summary>
public abstract class ToolGizmo : MonoBehaviour
{
    public Color releasedColor = Color.white;
    public Color pressedColor = Color.yellow;

    protected Camera _raycastCamera;

    private Renderer[] _renderers;
    private bool _shownPressed;

    public BtRigidBody RB { get; private set; }

    public bool IsPressed { get; set; }

    public bool Active
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// The renderers are those of the handle itself, taken before a subclass adds its own lines.
    /// </summary>
    protected virtual void Awake()
    {
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        RB = GetComponentInChildren<BtRigidBody>();
        _renderers = GetComponentsInChildren<Renderer>();
        ShowColor(releasedColor);
    }

    protected virtual void Update()
    {
        if (IsPressed == _shownPressed)
            return;

        _shownPressed = IsPressed;
        ShowColor(IsPressed ? pressedColor : releasedColor);
    }

    private void ShowColor(Color color)
    {
        foreach (Renderer r in _renderers)
            Common.SetColor(r, 0, color);
    }
}
