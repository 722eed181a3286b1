/*
 * Shows a drag gizmo for fine position adjustment and a textured line from the adjuster's original
 * position to its current one. The tool follows whatever PositionAdjuster is assigned to Adjuster,
 * and does nothing while none is set. Disabling the tool hides the line and clears the adjuster,
 * so a new one must be assigned after each enable.
 */
using UnityEngine;

public sealed class FinePositionTool : ToolGizmo
{
    public Material _rangeLineMaterial;
    public float _rangeLineWidth;
    public float _rangePeriod = 0.025f;

    LineRenderer _rangeLine;

    protected override void Awake()
    {
        base.Awake();

        // The line is a child object created once, so enabling and disabling the tool only toggles
        // its renderer.
        _rangeLine = new GameObject("RangeLine").AddComponent<LineRenderer>();
        _rangeLine.transform.parent = transform;
        _rangeLine.material = _rangeLineMaterial;
        _rangeLine.startWidth = _rangeLine.endWidth = _rangeLineWidth;
    }

    void OnEnable()
    {
        _rangeLine.enabled = true;
    }

    void OnDisable()
    {
        if (_rangeLine != null)
        {
            _rangeLine.enabled = false;
        }

        Adjuster = null;
    }

    protected override void Update()
    {
        if (!Adjuster)
        {
            return;
        }

        transform.position = Adjuster.Position;
        // The forward axis is the tool-to-camera vector flattened onto the plane normal to
        // Direction, and the up axis is Direction, so the gizmo turns toward the camera while
        // staying aligned with the axis of movement.
        transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(_raycastCamera.transform.position - Adjuster.Position, Adjuster.Direction), Adjuster.Direction);

        _rangeLine.SetPosition(0, Adjuster.OriginalPosition);
        _rangeLine.SetPosition(1, Adjuster.Position);
        // The texture repeats once per _rangePeriod of displacement. For example, a displacement
        // of 0.1 with a period of 0.025 gives a scale of 4.
        _rangeLine.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Adjuster.Displacement / _rangePeriod, 1f);

        base.Update();
    }

    public PositionAdjuster Adjuster { get; set; }
}
