/*
 * Operating mode exposing eight light curtain beams as separate bit inputs, each placed at its own
 * anchor and refreshed every frame from DetectedBeams.
 */
using UnityEngine;

public class LightArrayBinary : OperatingMode
{
    public Transform anchor1;
    public Transform anchor2;
    public Transform anchor3;
    public Transform anchor4;
    public Transform anchor5;
    public Transform anchor6;
    public Transform anchor7;

    /// <summary>
    /// Input k reports DetectedBeams[k], and index 0 is the top beam.
    /// </summary>
    BitInput _beam0 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_1Beam_NAME");
    BitInput _beam1 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_2Beam_NAME");
    BitInput _beam2 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_3Beam_NAME");
    BitInput _beam3 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_4Beam_NAME");
    BitInput _beam4 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_5Beam_NAME");
    BitInput _beam5 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_6Beam_NAME");
    BitInput _beam6 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_7Beam_NAME");
    BitInput _beam7 = new BitInput("$C_LightCurtainEmitter_OM_Binary_T_8Beam_NAME");
    private LightArray _curtain;

    protected override void Awake()
    {
        base.Awake();
        _curtain = GetComponent<LightArray>();
        // Beam 0 uses the inherited anchor; beams 1 to 7 use anchor1 to anchor7.
        CreateGroupIO("beam0", anchor, _beam0);
        CreateGroupIO("beam1", anchor1, _beam1);
        CreateGroupIO("beam2", anchor2, _beam2);
        CreateGroupIO("beam3", anchor3, _beam3);
        CreateGroupIO("beam4", anchor4, _beam4);
        CreateGroupIO("beam5", anchor5, _beam5);
        CreateGroupIO("beam6", anchor6, _beam6);
        CreateGroupIO("beam7", anchor7, _beam7);
    }

    void Update()
    {
        // Reads indices 0 to 7, so the curtain needs at least eight beams and its Start must
        // already have allocated DetectedBeams.
        _beam0.Value = _curtain.DetectedBeams[0];
        _beam1.Value = _curtain.DetectedBeams[1];
        _beam2.Value = _curtain.DetectedBeams[2];
        _beam3.Value = _curtain.DetectedBeams[3];
        _beam4.Value = _curtain.DetectedBeams[4];
        _beam5.Value = _curtain.DetectedBeams[5];
        _beam6.Value = _curtain.DetectedBeams[6];
        _beam7.Value = _curtain.DetectedBeams[7];
    }
}
