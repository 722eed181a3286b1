/// <summary>
/// On enable, sets the sensor to detect everything, then each frame builds the same four bits from
/// the nearest item's type and color as the binary mode does. It packs bit i as 1 &lt;&lt; i into
/// one integer input. For example, a green lid sets bits 0 and 2 and yields 5; results run from 1
/// to 9, and 0 means nothing is detected. The light is updated on every frame, including frames
/// where nothing is detected.
/// </summary>
public class VisionSensorDetectsAllNumerical : OperatingMode
{
  bool[] bits = new bool[4];
  VisionSensor _sensor;
  IntInput _result = new IntInput("$C_VisionSensor_OM_DetectsAllNumerical_T_Result_NAME");

  // ---------------------------------------------------------------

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
    {
      for (int i = 0; i < bits.Length; i++)
        bits[i] = false;
    }
    else
    {
      var isBase = _sensor.DetectedItem.material == ShapeMaterial.plasticProductBase || _sensor.DetectedItem.material == ShapeMaterial.metalProductBase;
      var isLid = _sensor.DetectedItem.material == ShapeMaterial.plasticProductLid || _sensor.DetectedItem.material == ShapeMaterial.metalProductLid;
      var isRaw = !isBase && !isLid;
      
      var isBlue =  _sensor.DetectedItem.color == ShapeColor.blue;
      var isGreen = _sensor.DetectedItem.color == ShapeColor.green;
      var isMetal = _sensor.DetectedItem.color == ShapeColor.metal;

      bits[0] = isBlue && isRaw || isBlue && isBase || isGreen && isLid || isMetal && isRaw || isMetal && isBase;
      bits[1] = isBlue && isLid || isBlue && isBase || isGreen && isBase || isMetal && isRaw;
      bits[2] = isGreen && isRaw || isGreen && isLid || isGreen && isBase || isMetal && isRaw;
      bits[3] = isMetal && isLid || isMetal && isBase;
    }

    int result = 0;
    for(int i = 0; i < bits.Length; i++)
    {
      if (bits[i])
        result |= 1 << i;
    }
    _result.Value = result;

    _sensor.ShowLight = _sensor.Detected;
  }
}
