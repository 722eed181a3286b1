/*
 * Drags the fine position of the first selected object along its adjuster's axis, following the
 * cursor's hit on a plane that contains that axis and faces the camera. Initialize records where
 * along the axis the cursor grabbed. Each Execute reads the mouse until the left button is
 * released, snapping to 0.025 steps unless left Shift is held. The displacement at release becomes
 * the redo value. Undo and Redo write the start or end displacement to every selected object's
 * FinePosition.
 */
using UnityEngine;

public class FreeFinePositionCommand : Command
{
    /// <summary>
    /// Snap step: a raw displacement of 0.06 becomes RoundToInt(2.4) * 0.025 = 0.05.
    /// </summary>
    private const float Snap = 0.025f;

    private PositionAdjuster _adjuster;
    private readonly float _initialDisplacement;
    private float _finalDistplacement;
    private float _grabDistance;
    private readonly Camera _raycastCamera;

    public FreeFinePositionCommand(EditContext receiver) : base(receiver)
    {
        _adjuster = receiver.SelectionList[0].PositionAdjuster;
        _initialDisplacement = _adjuster.Displacement;
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    public override void Initialize()
    {
        base.Initialize();
        _receiver.FinePositionTool.IsPressed = true;

        if (GetHitPoint(out var point))
        {
            // Offset along the axis between the adjuster's current Position and the grab point;
            // Execute subtracts it, so movement is measured relative to where the cursor grabbed.
            _grabDistance = Vector3.Dot(point - _adjuster.Position, _adjuster.Direction);
        }
    }

    public override void Execute()
    {
        if (!cInput.GetMouseButton(0))
        {
            _finalDistplacement = _adjuster.Displacement;
            // Clearing the adjuster makes this call and any later one take the finish branch
            // below.
            _adjuster = null;
        }
        if (_adjuster == null)
        {
            _receiver.FinePositionTool.IsPressed = false;
            IsDone = true;
            return;
        }

        if (!GetHitPoint(out var point))
        {
            return;
        }

        var displacement = Vector3.Dot(point - _adjuster.OriginalPosition, _adjuster.Direction) - _grabDistance;

        // Shift key do free fine position, do not snap
        if (!Input.GetKey(KeyCode.LeftShift))
        {
            displacement = Mathf.RoundToInt(displacement / Snap) * Snap;
        }
        
        _adjuster.Displacement = displacement;
    }

    private bool GetHitPoint(out Vector3 point)
    {
        // Removing the axis component from the camera offset leaves a normal perpendicular to the
        // axis, so the plane contains the axis line and faces the camera as squarely as it can.
        var planeNormal = Vector3.ProjectOnPlane(_raycastCamera.transform.position - _adjuster.OriginalPosition, _adjuster.Direction).normalized;

        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        var plane = new Plane(planeNormal, _adjuster.OriginalPosition);

        var hit = plane.Raycast(ray, out var distance);
        point = ray.GetPoint(distance);
        return hit;
    }

    public override void Undo()
    {
        for (int i = 0, count = _receiver.SelectionList.Count; i < count; ++i)
        {
            _receiver.SelectionList[i].FinePosition = _initialDisplacement;
        }
    }

    public override void Redo()
    {
        for (int i = 0, count = _receiver.SelectionList.Count; i < count; ++i)
        {
            _receiver.SelectionList[i].FinePosition = _finalDistplacement;
        }
    }

    public override string ToString()
    {
        return "[Fine Position Command]";
    }
}
