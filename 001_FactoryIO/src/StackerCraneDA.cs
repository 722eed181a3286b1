/*
 * Drives a StackerCrane with two 0–10 analogue outputs for the cart and platform targets and two
 * fork bits, reporting position voltages, limit switches and motion flags back as inputs. Update
 * copies crane state out every frame, and only in the Run context converts the voltages into
 * target positions within the crane's travel limits and sets the forks. Awake registers seven
 * groups, and their order gives the groupIOList indices used by the pre-2.0 branch of Deserialize.
 */
using System;
using UnityEngine;

public class StackerCraneDA : OperatingMode
{
    private StackerCrane _crane;

    FloatOutput _cartVoltage = new FloatOutput(0, 10, "$C_StackerCrane_OM_Analogue_T_CartVoltage_NAME");
    FloatOutput _platformVoltage = new FloatOutput(0, 10, "$C_StackerCrane_OM_Analogue_T_PlatformVoltage_NAME");
    FloatInput _horizontalDistance = new FloatInput(0, 10, "$C_StackerCrane_OM_Analogue_T_HorizontalDistance_NAME");
    FloatInput _verticalDistance = new FloatInput(0, 10, "$C_StackerCrane_OM_Analogue_T_VerticalDistance_NAME");
    BitInput _leftLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_LeftLimit_NAME");
    BitInput _middleLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_MiddleLimit_NAME");
    BitInput _rightLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_RightLimit_NAME");
    BitInput _cartMoving = new BitInput("$C_StackerCrane_OM_Numerical_T_CartMoving_NAME");
    BitInput _platformMoving = new BitInput("$C_StackerCrane_OM_Numerical_T_PlatformMoving_NAME");
    BitOutput _forksToLeft = new BitOutput("$C_StackerCrane_OM_Analogue_T_ForksToLeft_NAME");
    BitOutput _forksToRight = new BitOutput("$C_StackerCrane_OM_Analogue_T_ForksToRight_NAME");

    public Transform anchorCartVoltage;
    public Transform anchorPlatformVoltage;
    public Transform anchorLeftLimit;
    public Transform anchorMiddleLimit;
    public Transform anchorRightLimit;
    public Transform anchorForksToLeft;
    public Transform anchorForksToRight;

    protected override void Awake()
    {
        base.Awake();
        _crane = GetComponent<StackerCrane>();

        // Index 0 holds the cart voltage together with horizontal distance and cart-moving, and
        // index 1 holds the platform equivalents. The limits take indices 2–4 and the fork outputs
        // 5 and 6.
        CreateGroupIO("cartVoltage", anchorCartVoltage, _cartVoltage, _horizontalDistance, _cartMoving);
        CreateGroupIO("platformVoltage", anchorPlatformVoltage, _platformVoltage, _verticalDistance, _platformMoving);
        CreateGroupIO("leftLimit", anchorLeftLimit, _leftLimit);
        CreateGroupIO("middleLimit", anchorMiddleLimit, _middleLimit);
        CreateGroupIO("rightLimit", anchorRightLimit, _rightLimit);
        CreateGroupIO("forksToLeft", anchorForksToLeft, _forksToLeft);
        CreateGroupIO("forksToRight", anchorForksToRight, _forksToRight);
    }

    void Update()
    {
        // Measured positions and sensors are published before the context check, so a controller
        // still sees them outside Run.
        _verticalDistance.Value = _crane.PlatformCurrentPositionVoltage;
        _horizontalDistance.Value = _crane.CartCurrentPositionVoltage;
        _leftLimit.Value = _crane.LeftLimit;
        _middleLimit.Value = _crane.MiddleLimit;
        _rightLimit.Value = _crane.RightLimit;
        _platformMoving.Value = _crane.MovingVertically;
        _cartMoving.Value = _crane.MovingHorizontally;

        if (mediator.Current != Contexts.Run)
        {
            // Outside Run the crane targets keep their last values; this mode has no idle parking
            // position.
            return;
        }

        // Each voltage output is converted using the crane's lower and upper limits for that axis
        // as its range.
        _crane.CartTargetPos = _cartVoltage.DeNormalizedValue(_crane.CartLowerLimit, _crane.CartUpperLimit);
        _crane.PlatformTargetPos = _platformVoltage.DeNormalizedValue(_crane.PlatformLowerLimit, _crane.PlatformUpperLimit);

        // The forks move only when exactly one direction bit is set: left gives +ForksUpperLimit
        // and right gives the negative limit. Both or neither set the target to 0.
        _crane.ForksTargetPos = (_forksToLeft.Value ^ _forksToRight.Value) ? _crane.ForksUpperLimit * (_forksToLeft.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(System.Xml.XmlNode node, Version version)
    {
        // Files from 2.0 on are left entirely to the base class; older files are read by fixed
        // node positions.
        if(version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }
        else
        {
            try
            {
                System.Xml.XmlNodeList xmlNodeList = node.SelectNodes("GroupIO");

                // cart
                System.Xml.XmlNodeList childNodelist = xmlNodeList[0].SelectNodes("BinaryInput");
                // The cart node's binary outputs fill the fork groups at indices 5 and 6.
                groupIOList[3].BinaryInputs[0].Deserialize(childNodelist[0]);
                childNodelist = xmlNodeList[0].SelectNodes("BinaryOutput");
                groupIOList[5].BinaryOutputs[0].Deserialize(childNodelist[0]);
                groupIOList[6].BinaryOutputs[0].Deserialize(childNodelist[1]);

                // platform
                childNodelist = xmlNodeList[1].SelectNodes("AnalogueOutput");
                // The first analogue output of nodes 1 and 2 fills the output slot of the voltage
                // groups at indices 0 and 1.
                groupIOList[0].AnalogueOutputs[0].Deserialize(childNodelist[0]);

                // right limit
                childNodelist = xmlNodeList[2].SelectNodes("AnalogueOutput");
                groupIOList[1].AnalogueOutputs[0].Deserialize(childNodelist[0]);
                // left limit
                childNodelist = xmlNodeList[3].SelectNodes("BinaryInput");
                groupIOList[2].BinaryInputs[0].Deserialize(childNodelist[0]);
                // middle limit
                childNodelist = xmlNodeList[4].SelectNodes("BinaryInput");
                groupIOList[4].BinaryInputs[0].Deserialize(childNodelist[0]);

                // platform
                childNodelist = xmlNodeList[5].SelectNodes("AnalogueInput");
                // Nodes 5 and 6 supply the horizontal and vertical distance inputs, which sit in
                // the cart and platform voltage groups.
                groupIOList[0].AnalogueInputs[0].Deserialize(childNodelist[0]);
                // platform
                childNodelist = xmlNodeList[6].SelectNodes("AnalogueInput");
                groupIOList[1].AnalogueInputs[0].Deserialize(childNodelist[0]);

                // True only when every positional read completed without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, and entries already read stay
                // loaded.
                Debug.Log(ex.Message);
                return false;
            }
        }

    }
}
