/// <summary>
/// Captures an RFID reader's range when constructed, and LoadProxy writes it back through the
/// clamping Range setter whenever the target component is an RFIDReader.
/// </summary>
public class RFIDReaderProxy : ComponentIOProxy
{
  public float SensorRange { get; protected set; }

  public RFIDReaderProxy(RFIDReader sensor) : base(sensor)
  {
    SensorRange = sensor.Range;
  }

  public override void LoadProxy(ComponentIO component)
  {
    base.LoadProxy(component);
    var sensor = component as RFIDReader;
    if (sensor != null && sensor.IsRangeEditable)
      sensor.Range = SensorRange;
  }

}
