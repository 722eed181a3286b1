/// <summary>
/// On enable, sets the sensor to detect everything. Each frame it encodes the nearest item as a
/// four-bit code across four inputs, all false when nothing is detected. Read with bit0 as 1, the
/// codes are: blue raw 1, blue lid 2, blue base 3, green raw 4, green lid 5, green base 6, metal
/// raw 7, metal lid 8, metal base 9. Anything that is neither a base nor a lid counts as raw, and
/// any color other than these three leaves every bit false.
/// </summary>
public class VisionSensorDetectsAllBinary : OperatingMode
{
  private VisionSensor _sensor;

  private BitInput _bit0 = new BitInput("$C_VisionSensor_OM_DetectsAllBinary_T_Bit0_NAME");
  private BitInput _bit1 = new BitInput("$C_VisionSensor_OM_DetectsAllBinary_T_Bit1_NAME");
  private BitInput _bit2 = new BitInput("$C_VisionSensor_OM_DetectsAllBinary_T_Bit2_NAME");
  private BitInput _bit3 = new BitInput("$C_VisionSensor_OM_DetectsAllBinary_T_Bit3_NAME");

  // ---------------------------------------------------------------

  protected override void Awake()
  {
    base.Awake();

    _sensor = GetComponent<VisionSensor>();
    CreateGroupIO("Default", anchor, _bit0, _bit1, _bit2, _bit3);
  }

  protected override void OnEnable()
  {
    base.OnEnable();
    _sensor.DetectsAll = true;
  }

  protected virtual void Update()
  {
    if (!_sensor.Detected)
    {
      _bit0.Value = _bit1.Value = _bit2.Value = _bit3.Value = false;
      return;
    }

    var isBase = _sensor.DetectedItem.material == ShapeMaterial.plasticProductBase || _sensor.DetectedItem.material == ShapeMaterial.metalProductBase;
    var isLid = _sensor.DetectedItem.material == ShapeMaterial.plasticProductLid || _sensor.DetectedItem.material == ShapeMaterial.metalProductLid;
    var isRaw = !isBase && !isLid;

    var isBlue =  _sensor.DetectedItem.color == ShapeColor.blue;
    var isGreen = _sensor.DetectedItem.color == ShapeColor.green;
    var isMetal = _sensor.DetectedItem.color == ShapeColor.metal;

    _bit0.Value = isBlue && isRaw || isBlue && isBase || isGreen && isLid || isMetal && isRaw || isMetal && isBase;
    _bit1.Value = isBlue && isLid || isBlue && isBase || isGreen && isBase || isMetal && isRaw;
    _bit2.Value = isGreen && isRaw || isGreen && isLid || isGreen && isBase || isMetal && isRaw;
    _bit3.Value = isMetal && isLid || isMetal && isBase;

    _sensor.ShowLight = _sensor.Detected;
  }
}
