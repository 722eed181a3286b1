/*
 * Simulates a rotary knob the user turns by dragging with the mouse, outside Edit mode and pause.
 * A left press on the knob's rigid body within 10 m starts a drag. It records the pointer's angle
 * on the dial plane and the knob's current X angle and sets the drag cursor. While dragging, the
 * knob is set to that start angle minus the pointer's movement, clamped to -90..90 degrees.
 * Releasing the button anywhere ends the drag and releases the cursor. Every such frame Value is
 * recomputed from the knob rotation, and operating modes read it.
 */
using FactoryIO.Scripting;
using UnityEngine;
using UnityEngine.UI;

public class Potentiometer : ComponentIO {

    public enum PositionMode { Left, Middle, Right }

    public Transform buttonAxis;
    public Transform button;
    public Text      label;

    public PositionMode ResetPositionMode { get; set; }
    public float  Value { get; set; }

    private CursorManager   _cursorManager;
    private BtRigidBody     _buttonRB;
    private bool            _dragging;
    private float           _angle;
    private float           _startDragAngle;
    private Camera          _raycastCamera;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Message

    private void Start() {
        _cursorManager = GameObject.FindWithTag("Scripting").GetComponent<CursorManager>();
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        _buttonRB = button.GetComponent<BtRigidBody>();
        ResetState();
    }

    #endregion

    #region Protected instance methods

    protected override void OnChangeToEdit() {
        ResetState();
    }

    protected override void OnChangeToRun() {
        ResetState();
    }

    protected override void ResetState() {
        // Left and Right put the knob at opposite 90 degree stops about its local X axis, and
        // Middle centres it.
        button.localRotation = ResetPositionMode switch
        {
            PositionMode.Left => Quaternion.Euler(90, 0, 0),
            PositionMode.Middle => Quaternion.Euler(0, 0, 0),
            PositionMode.Right => Quaternion.Euler(-90, 0, 0),
            _ => Quaternion.identity
        };

        _angle = _startDragAngle = 0;
        // Value is zeroed here but recomputed from the rotation on the next frame that Update does
        // not skip.
        Value = 0;
    }

    /// <summary>
    /// For use by external operating modes to ensure the potentiometer will simulate correctly. Should be
    /// called after the <see cref="ResetPositionMode"/> is set. This is because the <see cref="ResetState"/>
    /// is called several times and we don't know exactly when it will be safe.
    /// </summary>
    public void ForceReset() {
        ResetState();
    }

    private void Update() {
        if (mediator.Current == Contexts.Edit || scene.Paused)
            return;

        // The ray is built every frame because both a new drag and an ongoing drag measure the
        // pointer against the dial plane.
        var mouseRay = _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, _buttonRB, 10.0f)) {  // 10m
            _startDragAngle = GetDialAngle(mouseRay);
            // The knob's angle at grab time is the base that the pointer delta is subtracted from,
            // so the knob does not jump to the pointer.
            _angle = button.localRotation.eulerAngles.x;
            _cursorManager.SetCursor(CursorManager.Cursors.Drag, true);
            _dragging = true;
        }

        if (cInput.GetMouseButtonUp(0)) {
            _cursorManager.ReleaseCursor();
            _dragging = false;
        }

        if (_dragging) {
            float dialAngle = GetDialAngle(mouseRay);
            // Example: the pointer starts at 10 degrees and moves to 40, so delta is 30, and a
            // knob grabbed at 0 is set to -30 before clamping to -90..90.
            float delta = dialAngle - _startDragAngle;
            button.localRotation = Quaternion.AngleAxis(MathUtils.ClampAngle(_angle - delta, -90, 90), Vector3.right);
        }

        // eulerAngles.x is reported in 0..360, so it goes through AngleTo180 and is negated to
        // give the signed Value.
        Value = -MathUtils.AngleTo180(button.localRotation.eulerAngles.x);
    }

    private float GetDialAngle(Ray ray) {
        // The hit is taken into buttonAxis space, and Atan2(y, z) gives its angle about the local
        // X axis in degrees, e.g. a local hit at (0, 1, 0) gives 90.
        Vector3 localHit = buttonAxis.InverseTransformPoint(GetDialHitPoint(ray));
        return Mathf.Atan2(localHit.y, localHit.z) * Mathf.Rad2Deg;
    }

    private Vector3 GetDialHitPoint(Ray ray) {
        // The plane passes through the knob with its normal along the knob's X axis, the axis it
        // turns about, so pointer motion maps to rotation.
        var plane = new Plane(-button.right.normalized, button.position);
        plane.Raycast(ray, out float distance);
        return ray.GetPoint(distance);
    }

    public string LabelText {
        get { return label.text; }
        set { label.text = value; }
    }

    #endregion

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
