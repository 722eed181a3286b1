/*
 * Rotates the selection as the cursor is dragged around the fine-rotation tool. Each Execute casts
 * the mouse ray onto the plane through the tool, normal to its up axis, and applies the signed
 * angle swept since the previous hit to every selected object as an incremental rotation. When the
 * left button is released, the net change in the first selected object's FineRotation is stored as
 * a relative amount for Undo and Redo.
 */
using UnityEngine;

public class FreeFineRotateCommand : Command
{
    private float _fineRotationValue;
    private Plane _rotationPlane;
    private float _initialFineRotation;
    private Vector3 _prevHitPoint;
    private Camera _raycastCamera;

    public FreeFineRotateCommand(EditContext receiver) : base(receiver)
    {
        _initialFineRotation = receiver.SelectionList[0].FineRotation;
        _rotationPlane = new Plane(receiver.FineRotationTool.transform.up,
            receiver.FineRotationTool.transform.position);
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();

        // Seeds the previous hit so the first Execute measures from where the drag began.
        _prevHitPoint = GetHitPoint();
    }

    private void FineRotate(float value)
    {
        for (int i = 0; i < _receiver.SelectionList.Count; ++i)
        {
            _receiver.SelectionList[i].FineRotate(value);
        }
    }
    
    private Vector3 GetHitPoint()
    {
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        _rotationPlane.Raycast(ray, out float distance);
        return ray.GetPoint(distance);
    }

    public override void Initialize()
    {
        base.Initialize();
        _receiver.FineRotationTool.IsPressed = true;
    }

    public override void Execute()
    {
        var toolPosition = _receiver.FineRotationTool.transform.position;
        var hitPoint = GetHitPoint();

        float value = MathUtils.SignedAngle(_prevHitPoint - toolPosition, hitPoint - toolPosition, _rotationPlane.normal);
        _prevHitPoint = hitPoint;
        // This sample's rotation is applied before the release check, so the last sample still
        // counts toward the stored amount.
        FineRotate(value);

        if (!cInput.GetMouseButton(0))
        {
            _fineRotationValue = _receiver.SelectionList[0].FineRotation - _initialFineRotation;
            _receiver.FineRotationTool.IsPressed = false;
            IsDone = true;
        }
    }

    public override void Undo()
    {
        FineRotate(-_fineRotationValue);
    }

    public override void Redo()
    {
        FineRotate(_fineRotationValue);
    }

    public override string ToString()
    {
        return "[Fine Rotate Command]";
    }
}
