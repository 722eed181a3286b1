/// <summary>
/// Operating mode packing the light curtain's DetectedBeams into one integer input each frame, with
/// beam i setting bit i; top beam 0 and beam 2 blocked give 1 + 4 = 5.
/// </summary>
public class LightArrayNumerical : OperatingMode
{
    private LightArray _curtain;

    IntInput _output = new IntInput("$C_LightCurtainEmitter_OM_Numerical_T_Result_NAME");

    protected override void Awake()
    {
        base.Awake();
        _curtain = GetComponent<LightArray>();
        CreateGroupIO("default", anchor, _output);
    }

    int BuildNumber(bool[] boolArray)
    {
        var result = 0;
        for (var i = 0; i < boolArray.Length; ++i)
            if (boolArray[i]) result |= 1 << i;
        return result;
    }

    void Update()
    {
        _output.Value = BuildNumber(_curtain.DetectedBeams);
    }
}
