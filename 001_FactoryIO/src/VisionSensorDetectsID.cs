/// <summary>
/// Reports the ID of the voxel object a vision sensor detects as an integer input, 0 when nothing
/// is detected; if detection has no voxel object the last value stays. Enabling sets the sensor to
/// detect everything, and its light follows detection.
/// </summary>
public class VisionSensorDetectsID : OperatingMode
{
    private VisionSensor _sensor;
    private IntInput _result = new IntInput("$C_VisionSensor_OM_DetectsAllID_T_Result_NAME");

    protected override void Awake()
    {
        base.Awake();
        _sensor = GetComponent<VisionSensor>();
        CreateGroupIO("Default", anchor, _result);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _sensor.DetectsAll = true;
    }

    protected virtual void Update()
    {
        if (!_sensor.Detected)
            _result.Value = 0;
        else
            if (_sensor.DetectedVoxelObject != null)
                _result.Value =
                  _sensor.DetectedVoxelObject.ID;
        _sensor.ShowLight = _sensor.Detected;
    }
}
