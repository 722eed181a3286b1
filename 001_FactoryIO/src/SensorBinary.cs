/// <summary>
/// Mirrors the sensor's Detected flag, which is false outside run mode, into one bit input and onto
/// the sensor light every frame.
/// </summary>
public class SensorBinary : OperatingMode
{
  private Sensor _sensor;

  BitInput _detected = new BitInput("$C_DefaultSensor_OM_Binary_T_Detected_NAME");

  protected override void Awake()
  {
    base.Awake();

    _sensor = GetComponent<Sensor>();
    CreateGroupIO("Default", anchor, _detected);
  }

  private void Update()
  {
    _detected.Value = _sensor.Detected;
    _sensor.ShowLight = _sensor.Detected;
  }
}
