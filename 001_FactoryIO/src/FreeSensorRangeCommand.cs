/*
 * Sets the range of the sensor held by the sensor range tool by dragging. Each Execute projects
 * the cursor onto a plane that contains the sensor's range ray and faces the camera, then uses the
 * hit's distance along that ray as the new range. Initialize stores the starting range, and the
 * range at mouse release becomes the redo value. Undo and Redo write those two values back.
 */
using UnityEngine;

public class FreeSensorRangeCommand : Command
{
    private float _initialRange;
    private float _finalRange;
    private readonly Camera _raycastCamera;

    public FreeSensorRangeCommand(EditContext receiver) : base(receiver)
    {
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    public override void Initialize()
    {
        base.Initialize();
        _receiver.SensorRangeTool.IsPressed = true;
        _initialRange = _receiver.SensorRangeTool.Sensor.Range;
    }

    public override void Execute()
    {
        var rangeTool = _receiver.SensorRangeTool;
        var ray = rangeTool.Sensor.RangeRay;

        if (!cInput.GetMouseButton(0))
        {
            rangeTool.IsPressed = false;
        }

        // Finishes whenever the tool is not pressed, including on the call where the button
        // release was just detected.
        if (!rangeTool.IsPressed)
        {
            _finalRange = rangeTool.Sensor.Range;
            _receiver.SensorRangeTool.IsPressed = false;
            IsDone = true;
            return;
        }

        if (!GetHitPoint(out var point))
        {
            return;
        }

        // Projection onto the normalized ray direction: a hit 2 units along the ray and 1 to the
        // side gives a range of 2, and a point behind the origin gives a negative value.
        rangeTool.Sensor.Range = Vector3.Dot(point - ray.origin, ray.direction);
    }

    private bool GetHitPoint(out Vector3 point)
    {
        var ray2 = _receiver.SensorRangeTool.Sensor.RangeRay;
        var planeNormal = Vector3.ProjectOnPlane(_raycastCamera.transform.position - ray2.origin, ray2.direction).normalized;

        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        var plane = new Plane(planeNormal, ray2.origin);

        var hit = plane.Raycast(ray, out var distance);
        point = ray.GetPoint(distance);
        return hit;
    }

    public override void Undo()
    {
        _receiver.SensorRangeTool.Sensor.Range = _initialRange;
    }

    public override void Redo()
    {
        _receiver.SensorRangeTool.Sensor.Range = _finalRange;
    }

    public override string ToString()
    {
        return "[Free Sensor Range Command]";
    }
}
