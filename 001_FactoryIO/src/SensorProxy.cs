/// <summary>
/// Captures a Sensor's range when constructed, and LoadProxy writes it back through the clamping
/// setter, but only when the target sensor's range is editable.
/// </summary>
public class SensorProxy : ComponentIOProxy
{
  public float SensorRange { get; protected set; }

  public SensorProxy(Sensor sensor) : base(sensor)
  {
    SensorRange = sensor.Range;
  }

  public override void LoadProxy(ComponentIO component)
  {
    base.LoadProxy(component);
    var sensor = component as Sensor;
    if (sensor != null && sensor.IsRangeEditable)
      sensor.Range = SensorRange;
  }

}
