/// <summary>
/// Copies the sensor's Voltage each frame into a float input ranging from 0 to 10, and turns the
/// sensor light on whenever that value is non-zero.
/// </summary>
public class SensorAnalogue : OperatingMode
{
  private Sensor _sensor;
  private FloatInput _voltage = new FloatInput(0, 10, "$C_DefaultSensor_OM_Analogue_T_Voltage_NAME");

  // ---------------------------------------------------------------

  protected override void Awake()
  {
    base.Awake();

    _sensor = GetComponent<Sensor>();
    CreateGroupIO("Default", anchor, _voltage);
  }

  private void Update()
  {
    _voltage.Value = _sensor.Voltage;
    _sensor.ShowLight = _voltage.Value != 0;
  }
}
