/*
 * Connects PickNPlace to a set of analogue and binary signals. Awake creates ten signal groups:
 * three voltage outputs that set slider targets, three distance inputs that report positions, two
 * sensor bits and two command bits. Update copies sensor values out every frame but applies
 * commands only in Run. Deserialize reads older saved files by fixed group positions, which depend
 * on the group order in Awake.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class PickNPlaceAnalogue : OperatingMode
{
    private PickNPlace _pickNPlace;
    /// <summary>
    /// Voltages range from 0 to 10 and are mapped onto each slider's lower-to-upper limits in
    /// Update.
    /// </summary>
    private FloatOutput _beamVoltage = new FloatOutput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_BeamVoltage_NAME");
    private FloatOutput _pickerVoltage = new FloatOutput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_PickerVoltage_NAME");
    private FloatOutput _headVoltage = new FloatOutput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_HeadVoltage_NAME");
    /// <summary>
    /// Distance inputs share the 0 to 10 range of PickNPlace's Calculate methods.
    /// </summary>
    private FloatInput _beamDistance = new FloatInput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_BeamDistance_NAME");
    private FloatInput _pickerDistance = new FloatInput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_PickerDistance_NAME");
    private FloatInput _headDistance = new FloatInput(0.0f, 10.0f, "$C_PickNPlace_OM_Analogue_T_HeadDistance_NAME");
    private BitInput _boxDetected = new BitInput("$C_PickNPlace_OM_Binary_T_BoxDetected_NAME");
    private BitInput _gripperLimit  = new BitInput("$C_PickNPlace_OM_Binary_T_GripperLimit_NAME");
    private BitOutput _turnGripper = new BitOutput("$C_PickNPlace_OM_Binary_T_TurnGripper_NAME");
    private BitOutput _grab = new BitOutput("$C_PickNPlace_OM_Binary_T_Grab_NAME");

    [SerializeField] public Transform anchorBeamVoltage;
    [SerializeField] public Transform anchorPickerVoltage;
    [SerializeField] public Transform anchorHeadVoltage;
    [SerializeField] public Transform anchorBeamDistance;
    [SerializeField] public Transform anchorPickerDistance;
    [SerializeField] public Transform anchorHeadDistance;
    [SerializeField] public Transform anchorBoxDetected;
    [SerializeField] public Transform anchorGripperLimit;
    [SerializeField] public Transform anchorTurnGripper;
    [SerializeField] public Transform anchorGrab;

    /// <summary>
    /// Deserialize addresses these groups by index in this call order, from 0 for beamVoltage to 9
    /// for grab.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _pickNPlace = GetComponent<PickNPlace>();

        CreateGroupIO("beamVoltage", anchorBeamVoltage, _beamVoltage);
        CreateGroupIO("pickerVoltage", anchorPickerVoltage, _pickerVoltage);
        CreateGroupIO("headVoltage", anchorHeadVoltage, _headVoltage);
        CreateGroupIO("beamDistance", anchorBeamDistance, _beamDistance);
        CreateGroupIO("pickerDistance", anchorPickerDistance, _pickerDistance);
        CreateGroupIO("headDistance", anchorHeadDistance, _headDistance);
        CreateGroupIO("boxDetected", anchorBoxDetected, _boxDetected);
        CreateGroupIO("gripperLimit", anchorGripperLimit, _gripperLimit);
        CreateGroupIO("turnGripper", anchorTurnGripper, _turnGripper);
        CreateGroupIO("grab", anchorGrab, _grab);
    }

    /// <summary>
    /// Sensor values are published even outside Run, so they stay current in Edit; commands are
    /// applied only in Run.
    /// </summary>
    void Update()
    {
        _gripperLimit.Value = _pickNPlace.GripperLimitReached;
        _boxDetected.Value = _pickNPlace.BoxDetected;
        _pickerDistance.Value = _pickNPlace.PickerCurrentPosition;
        _beamDistance.Value = _pickNPlace.BeamCurrentPosition;
        _headDistance.Value = _pickNPlace.HeadCurrentPosition;

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // A NaN voltage leaves the previous target untouched; otherwise DeNormalizedValue converts
        // the voltage into a position between the slider's lower and upper limits.
        if (!float.IsNaN(_beamVoltage.Value))
        {
            _pickNPlace.BeamTargetPos = _beamVoltage.DeNormalizedValue(_pickNPlace.BeamLowerLimit, _pickNPlace.BeamUpperLimit);
        }
        if (!float.IsNaN(_pickerVoltage.Value))
        {
            _pickNPlace.PickerTargetPos = _pickerVoltage.DeNormalizedValue(_pickNPlace.PickerLowerLimit, _pickNPlace.PickerUpperLimit);
        }
        if (!float.IsNaN(_headVoltage.Value))
        {
            _pickNPlace.HeadTargetPos = _headVoltage.DeNormalizedValue(_pickNPlace.HeadLowerLimit, _pickNPlace.HeadUpperLimit);
        }

        // With the turn bit on, the hinge targets its upper limit, and with it off the hinge
        // returns to zero; the grab bit switches suction directly.
        _pickNPlace.TurnTargetRot = _turnGripper.Value == true ? _pickNPlace.GripperUpperLimit : 0.0f;
        _pickNPlace.SuctionCupsOn = _grab.Value == true ? true : false;
    }

    /// <summary>
    /// Files from version 2.0.0 on use the base format. Older files hold four GroupIO nodes: each
    /// of the first three carries one AnalogueInput and one AnalogueOutput for beam, picker and
    /// head, and the fourth carries two BinaryInput and two BinaryOutput nodes.
    /// </summary>
    public override bool Deserialize(XmlNode node, System.Version version)
    {
        if (version >= new System.Version(2, 0, 0))
            return base.Deserialize(node, version);

        try
        {
            var comps = node.SelectNodes("GroupIO");
            var analogue = comps[0].SelectNodes("AnalogueInput");
            // The old beam input goes to index 3 (beamDistance) and its output to index 0
            // (beamVoltage); picker and head follow at 4/1 and 5/2.
            groupIOList[3].AnalogueInputs[0].Deserialize(analogue[0]);
            analogue = comps[0].SelectNodes("AnalogueOutput");
            groupIOList[0].AnalogueOutputs[0].Deserialize(analogue[0]);
            analogue = comps[1].SelectNodes("AnalogueInput");
            groupIOList[4].AnalogueInputs[0].Deserialize(analogue[0]);
            analogue = comps[1].SelectNodes("AnalogueOutput");
            groupIOList[1].AnalogueOutputs[0].Deserialize(analogue[0]);
            analogue = comps[2].SelectNodes("AnalogueInput");
            groupIOList[5].AnalogueInputs[0].Deserialize(analogue[0]);
            analogue = comps[2].SelectNodes("AnalogueOutput");
            groupIOList[2].AnalogueOutputs[0].Deserialize(analogue[0]);
            analogue = comps[3].SelectNodes("BinaryInput");
            // Binary inputs map to boxDetected then gripperLimit, and outputs to turnGripper then
            // grab.
            groupIOList[6].BinaryInputs[0].Deserialize(analogue[0]);
            groupIOList[7].BinaryInputs[0].Deserialize(analogue[1]);
            analogue = comps[3].SelectNodes("BinaryOutput");
            groupIOList[8].BinaryOutputs[0].Deserialize(analogue[0]);
            groupIOList[9].BinaryOutputs[0].Deserialize(analogue[1]);

            return true;
        }
        catch (System.Exception ex)
        {
            // A missing node throws, which is logged and reported as false; groups read before the
            // failure keep their loaded values.
            Debug.Log(ex.Message);
            return false;
        }
    }
}
