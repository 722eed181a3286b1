/*
 * Analogue operating mode for StackerCrane. Two 0–10 voltage outputs set the cart and platform
 * targets, and the crane's position voltages and three fork limits come back as inputs. Awake
 * binds each signal through CreateGroupIO. Update publishes the inputs every frame and writes
 * targets only in Run. The forks go to +ForksUpperLimit when only the left bit is set, to its
 * negative when only the right bit is set, and back to 0 when both or neither are set. Deserialize
 * reads pre-2.0.0 layouts by fixed position.
 */
using System;
using System.Xml;
using UnityEngine;

public class StackerCraneAnalogue : OperatingMode
{
    [ReferenceField(true)]
    public Transform anchorCartVoltage;

    [ReferenceField(false)]
    public Transform anchorPlatformVoltage;

    [ReferenceField(false)]
    public Transform anchorHorizontalDistance;

    [ReferenceField(false)]
    public Transform anchorVerticalDistance;

    [ReferenceField(false)]
    public Transform anchorLeftLimit;

    [ReferenceField(false)]
    public Transform anchorMiddleLimit;

    [ReferenceField(false)]
    public Transform anchorRightLimit;

    [ReferenceField(false)]
    public Transform anchorForksToLeft;

    [ReferenceField(false)]
    public Transform anchorForksToRight;

    private FloatOutput _cartVoltage = new FloatOutput(0, 10, "$C_StackerCrane_OM_Analogue_T_CartVoltage_NAME");
    private FloatOutput _platformVoltage = new FloatOutput(0, 10, "$C_StackerCrane_OM_Analogue_T_PlatformVoltage_NAME");
    private FloatInput _horizontalDistance = new FloatInput(0, 10, "$C_StackerCrane_OM_Analogue_T_HorizontalDistance_NAME");
    private FloatInput _verticalDistance = new FloatInput(0, 10, "$C_StackerCrane_OM_Analogue_T_VerticalDistance_NAME");
    private BitInput _leftLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_LeftLimit_NAME");
    private BitInput _middleLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_MiddleLimit_NAME");
    private BitInput _rightLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_RightLimit_NAME");
    private BitOutput _forksToLeft = new BitOutput("$C_StackerCrane_OM_Analogue_T_ForksToLeft_NAME");
    private BitOutput _forksToRight = new BitOutput("$C_StackerCrane_OM_Analogue_T_ForksToRight_NAME");

    /// <summary>
    /// Found on the same GameObject in Awake; Update reads and writes the crane through it.
    /// </summary>
    private StackerCrane _crane;

    protected override void Awake()
    {
        base.Awake();

        _crane = GetComponent<StackerCrane>();

        CreateGroupIO("cartVoltage", anchorCartVoltage, _cartVoltage);
        CreateGroupIO("platformVoltage", anchorPlatformVoltage, _platformVoltage);
        CreateGroupIO("horizontalDistance", anchorHorizontalDistance, _horizontalDistance);
        CreateGroupIO("verticalDistance", anchorVerticalDistance, _verticalDistance);
        CreateGroupIO("leftLimit", anchorLeftLimit, _leftLimit);
        CreateGroupIO("middleLimit", anchorMiddleLimit, _middleLimit);
        CreateGroupIO("rightLimit", anchorRightLimit, _rightLimit);
        CreateGroupIO("forksToLeft", anchorForksToLeft, _forksToLeft);
        CreateGroupIO("forksToRight", anchorForksToRight, _forksToRight);
    }

    private void Update()
    {
        // Distances are the crane's 0–10 position voltages, so they share the scale of the voltage
        // outputs.
        _verticalDistance.Value = _crane.PlatformCurrentPositionVoltage;
        _horizontalDistance.Value = _crane.CartCurrentPositionVoltage;
        _leftLimit.Value = _crane.LeftLimit;
        _middleLimit.Value = _crane.MiddleLimit;
        _rightLimit.Value = _crane.RightLimit;

        // Outside Run only the inputs are refreshed and the crane targets are left alone.
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        //Cart position
        if (!float.IsNaN(_cartVoltage.Value))
        {
            // A NaN voltage leaves the previous target in place instead of being mapped; any other
            // value is mapped into the cart slider's limits.
            _crane.CartTargetPos = _cartVoltage.DeNormalizedValue(_crane.CartLowerLimit, _crane.CartUpperLimit);
        }

        //Platform position
        if (!float.IsNaN(_platformVoltage.Value))
        {
            // The same NaN rule applies to the platform, mapped into the platform slider's limits.
            _crane.PlatformTargetPos = _platformVoltage.DeNormalizedValue(_crane.PlatformLowerLimit, _crane.PlatformUpperLimit);
        }

        //Fork direction
        _crane.ForksTargetPos = _forksToLeft.Value ^ _forksToRight.Value ? _crane.ForksUpperLimit * (_forksToLeft.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        // From 2.0.0 on the base format applies; older files use a seven-group layout that is read
        // below.
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }

        try
        {
            // Legacy groups map onto fixed list positions. Group 0 holds one bit input and two bit
            // outputs, groups 1 and 2 hold one analogue output each, groups 3 and 4 one bit input
            // each, and groups 5 and 6 one analogue input each.
            XmlNodeList groupIOs = node.SelectNodes("GroupIO");
            XmlNodeList nodeList = groupIOs[0].SelectNodes("BinaryInput");
            groupIOList[5].BinaryInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[0].SelectNodes("BinaryOutput");
            groupIOList[7].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[8].BinaryOutputs[0].Deserialize(nodeList[1]);

            nodeList = groupIOs[1].SelectNodes("AnalogueOutput");
            groupIOList[0].AnalogueOutputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[2].SelectNodes("AnalogueOutput");
            groupIOList[1].AnalogueOutputs[0].Deserialize(nodeList[0]);

            nodeList = groupIOs[3].SelectNodes("BinaryInput");
            groupIOList[4].BinaryInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[4].SelectNodes("BinaryInput");
            groupIOList[6].BinaryInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[5].SelectNodes("AnalogueInput");
            groupIOList[2].AnalogueInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[6].SelectNodes("AnalogueInput");
            groupIOList[3].AnalogueInputs[0].Deserialize(nodeList[0]);

            return true;
        }
        catch (Exception ex)
        {
            // Any missing node ends loading with the message logged and false returned; positions
            // read earlier keep their new values.
            Debug.Log(ex.Message);
            return false;
        }
    }
}
