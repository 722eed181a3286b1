/// <summary>
/// Operating mode that copies the light curtain's 0–10 AnalogOutput into one float input every
/// frame.
/// </summary>
public class LightArrayAnalogue : OperatingMode
{
    private LightArray _curtain;

    FloatInput _output = new FloatInput(0f, 10f, "$C_LightCurtainEmitter_OM_Analogue_T_Voltage_NAME");

    protected override void Awake()
    {
        base.Awake();
        _curtain = GetComponent<LightArray>();
        CreateGroupIO("default", anchor, _output);
    }

    void Update()
    {
        _output.Value = _curtain.AnalogOutput;
    }
}
