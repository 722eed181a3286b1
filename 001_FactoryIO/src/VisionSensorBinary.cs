/// <summary>
/// On enable, turns off DetectsAll and copies the inspector's type and color flags into the
/// VisionSensor, so an item must match a selected type and a selected color. Each frame it mirrors
/// Detected into a single bit input and onto the light.
/// </summary>
public class VisionSensorBinary : OperatingMode
{
  public bool detectsBlue;
  public bool detectsGreen;
  public bool detectsMetal;
  public bool detectsLids;
  public bool detectsBases;
  public bool detectsRawMaterial;
  private VisionSensor _sensor;

  private BitInput _detected = new BitInput("$C_DefaultSensor_OM_Binary_T_Detected_NAME");

  // ---------------------------------------------------------------

  protected override void Awake()
  {
    base.Awake();

    _sensor = GetComponent<VisionSensor>();
    CreateGroupIO("Default", anchor, _detected);
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    _sensor.DetectsAll = false;
    _sensor.DetectsBases = detectsBases;
    _sensor.DetectsBlue = detectsBlue;
    _sensor.DetectsGreen = detectsGreen;
    _sensor.DetectsMetal = detectsMetal;
    _sensor.DetectsLids = detectsLids;
    _sensor.DetectsRawMaterial = detectsRawMaterial;
  }

  private void Update()
  {
    _detected.Value = _sensor.Detected;
    _sensor.ShowLight = _sensor.Detected;
  }
}
