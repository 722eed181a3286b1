/*
 * Analogue control mode for PickNPlace. Three 0–10 float outputs set the beam, picker and head
 * targets. The machine reports its positions, sensor flags and motion flags back through float and
 * bit inputs. Awake binds each signal to its anchor with CreateGroupIO. Update publishes the
 * inputs every frame and, only in Run, maps each voltage output into that axis's lower and upper
 * limits, so targets follow the controller continuously rather than in steps. Two bit outputs
 * switch the gripper turn and the suction cups, and Deserialize reads pre-2.0.0 layouts by fixed
 * position.
 */
using System;
using System.Xml;
using UnityEngine;

public class PickNPlaceDA : OperatingMode
{
    [ReferenceField(true)]
    public Transform anchorBeamVoltage;

    [ReferenceField(false)]
    public Transform anchorPickerVoltage;

    [ReferenceField(false)]
    public Transform anchorHeadVoltage;

    [ReferenceField(false)]
    public Transform anchorBeamDistance;

    [ReferenceField(false)]
    public Transform anchorPickerDistance;

    [ReferenceField(false)]
    public Transform anchorHeadDistance;

    [ReferenceField(false)]
    public Transform anchorBoxDetected;

    [ReferenceField(false)]
    public Transform anchorGripperLimit;

    [ReferenceField(false)]
    public Transform anchorTurnGripper;

    [ReferenceField(false)]
    public Transform anchorGrab;

    [ReferenceField(false)]
    public Transform anchorMovingVertically;

    [ReferenceField(false)]
    public Transform anchorMovingHorizontally;

    /// <summary>
    /// The voltage outputs and the distance inputs are all created with the range 0 to 10.
    /// </summary>
    private FloatOutput _beamVoltage = new FloatOutput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_BeamVoltage_NAME");
    private FloatOutput _pickerVoltage = new FloatOutput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_PickerVoltage_NAME");
    private FloatOutput _headVoltage = new FloatOutput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_HeadVoltage_NAME");
    private FloatInput _beamDistance = new FloatInput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_BeamDistance_NAME");
    private FloatInput _pickerDistance = new FloatInput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_PickerDistance_NAME");
    private FloatInput _headDistance = new FloatInput(0f, 10f, "$C_PickNPlace_OM_Analogue_T_HeadDistance_NAME");
    private BitInput _boxDetected = new BitInput("$C_PickNPlace_OM_Binary_T_BoxDetected_NAME");
    private BitInput _gripperLimit = new BitInput("$C_PickNPlace_OM_Binary_T_GripperLimit_NAME");
    private BitInput _movingVertically = new BitInput("$C_PickNPlace_OM_Binary_T_MovingVert_NAME");
    private BitInput _movingHorizontally = new BitInput("$C_PickNPlace_OM_Binary_T_MovingHoriz_NAME");
    private BitOutput _turnGripper = new BitOutput("$C_PickNPlace_OM_Binary_T_TurnGripper_NAME");
    private BitOutput _grab = new BitOutput("$C_PickNPlace_OM_Binary_T_Grab_NAME");

    /// <summary>
    /// Found on the same GameObject in Awake; Update reads and writes the machine through it.
    /// </summary>
    private PickNPlace _pickNPlace;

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
        CreateGroupIO("MovingVertically", anchorMovingVertically, _movingVertically);
        CreateGroupIO("MovingHorizontally", anchorMovingHorizontally, _movingHorizontally);
    }

    private void Update()
    {
        _gripperLimit.Value = _pickNPlace.GripperLimitReached;
        _boxDetected.Value = _pickNPlace.BoxDetected;
        // Distances carry the current positions reported by PickNPlace, written without
        // conversion.
        _pickerDistance.Value = _pickNPlace.PickerCurrentPosition;
        _beamDistance.Value = _pickNPlace.BeamCurrentPosition;
        _headDistance.Value = _pickNPlace.HeadCurrentPosition;
        _movingHorizontally.Value = _pickNPlace.MovingHorizontally;
        _movingVertically.Value = _pickNPlace.MovingVertically;

        // Outside Run only the inputs update; the machine targets keep their last values.
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Targets are overwritten every frame from the voltages, so holding a voltage constant
        // holds that axis's target. DeNormalizedValue is given each axis's own lower and upper
        // limit to turn the 0–10 value into a target for that axis.
        _pickNPlace.BeamTargetPos = _beamVoltage.DeNormalizedValue(_pickNPlace.BeamLowerLimit, _pickNPlace.BeamUpperLimit);
        _pickNPlace.PickerTargetPos = _pickerVoltage.DeNormalizedValue(_pickNPlace.PickerLowerLimit, _pickNPlace.PickerUpperLimit);
        _pickNPlace.HeadTargetPos = _headVoltage.DeNormalizedValue(_pickNPlace.HeadLowerLimit, _pickNPlace.HeadUpperLimit);
        // Same two-state gripper turn as in the binary mode: GripperUpperLimit when the bit is
        // set, otherwise 0.
        _pickNPlace.TurnTargetRot = _turnGripper.Value ? _pickNPlace.GripperUpperLimit : 0f;
        _pickNPlace.SuctionCupsOn = _grab.Value;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        // Files from 2.0.0 on use the base format; older ones are read below by fixed position.
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }

        try
        {
            // The legacy layout has four groups. Each of the first three holds one analogue input
            // and one analogue output, and the fourth holds two bit inputs and two bit outputs.
            XmlNodeList groupIOs = node.SelectNodes("GroupIO");
            XmlNodeList nodeList = groupIOs[0].SelectNodes("AnalogueInput");
            groupIOList[3].AnalogueInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[0].SelectNodes("AnalogueOutput");
            groupIOList[0].AnalogueOutputs[0].Deserialize(nodeList[0]);

            nodeList = groupIOs[1].SelectNodes("AnalogueInput");
            groupIOList[4].AnalogueInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[1].SelectNodes("AnalogueOutput");
            groupIOList[1].AnalogueOutputs[0].Deserialize(nodeList[0]);

            nodeList = groupIOs[2].SelectNodes("AnalogueInput");
            groupIOList[5].AnalogueInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[2].SelectNodes("AnalogueOutput");
            groupIOList[2].AnalogueOutputs[0].Deserialize(nodeList[0]);

            nodeList = groupIOs[3].SelectNodes("BinaryInput");
            groupIOList[6].BinaryInputs[0].Deserialize(nodeList[0]);
            groupIOList[7].BinaryInputs[0].Deserialize(nodeList[1]);
            nodeList = groupIOs[3].SelectNodes("BinaryOutput");
            groupIOList[8].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[9].BinaryOutputs[0].Deserialize(nodeList[1]);

            return true;
        }
        catch (Exception ex)
        {
            // Any missing node surfaces as an exception here; the message is logged and false is
            // returned, leaving entries read earlier as already set.
            Debug.Log(ex.Message);
            return false;
        }
    }
}
