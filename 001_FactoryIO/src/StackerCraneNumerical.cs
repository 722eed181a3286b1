/*
 * Drives a StackerCrane from a single integer target cell plus fork and lift bits, reporting limit
 * switches and motion flags back as bit inputs. Update publishes sensor states every frame, and in
 * the Run context turns targets 1–54 into cart and platform positions, parks the crane for larger
 * values and sets the forks. Outside Run the crane is flagged idle, so its platform parks once Run
 * resumes unless a valid target is given. Awake's registration order fixes the groupIOList indices
 * read by the pre-2.0 branch of Deserialize.
 */
using System;
using UnityEngine;

public class StackerCraneNumerical : OperatingMode
{
    private StackerCrane _crane;

    IntOutput _targetPosition = new IntOutput("$C_StackerCrane_OM_Numerical_T_TargetPosition_NAME");
    BitInput _leftLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_LeftLimit_NAME");
    BitInput _middleLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_MiddleLimit_NAME");
    BitInput _rightLimit = new BitInput("$C_StackerCrane_OM_Numerical_T_RightLimit_NAME");
    BitInput _cartMoving = new BitInput("$C_StackerCrane_OM_Numerical_T_CartMoving_NAME");
    BitInput _platformMoving = new BitInput("$C_StackerCrane_OM_Numerical_T_PlatformMoving_NAME");
    BitOutput _forksToLeft = new BitOutput("$C_StackerCrane_OM_Numerical_T_ForksToLeft_NAME");
    BitOutput _forksToRight = new BitOutput("$C_StackerCrane_OM_Numerical_T_ForksToRight_NAME");
    BitOutput _lift = new BitOutput("$C_StackerCrane_OM_Numerical_T_Lift_NAME");

    public Transform anchorTargetPosition;
    public Transform anchorCartMoving;
    public Transform anchorPlatformMoving;
    public Transform anchorLeftLimit;
    public Transform anchorMiddleLimit;
    public Transform anchorRightLimit;
    public Transform anchorForksToLeft;
    public Transform anchorForksToRight;
    public Transform anchorLift;

    /// <summary>
    /// Set outside Run and for out-of-range targets, and cleared only when a target of 1–54 is
    /// accepted.
    /// </summary>
    bool _isOnIdlePos = false;

    protected override void Awake()
    {
        base.Awake();
        _crane = GetComponent<StackerCrane>();

        // Registration order gives index 0 to the target, 1–5 to the moving and limit inputs, and
        // 6–8 to forksToLeft, forksToRight and lift.
        CreateGroupIO("targetPosition", anchorTargetPosition, _targetPosition);
        CreateGroupIO("cartMoving", anchorCartMoving, _cartMoving);
        CreateGroupIO("platformMoving", anchorPlatformMoving, _platformMoving);
        CreateGroupIO("leftLimit", anchorLeftLimit, _leftLimit);
        CreateGroupIO("middleLimit", anchorMiddleLimit, _middleLimit);
        CreateGroupIO("rightLimit", anchorRightLimit, _rightLimit);
        CreateGroupIO("forksToLeft", anchorForksToLeft, _forksToLeft);
        CreateGroupIO("forksToRight", anchorForksToRight, _forksToRight);
        CreateGroupIO("lift", anchorLift, _lift);
    }

    float GetCartTargetPosition(int targetNumber)
    {
        // Targets form rows of nine columns, each 1.125 apart from a base of 1.5. Example: target
        // 54 gives column 8, so 1.5 + 9 = 10.5.
        int targetPosition = (targetNumber - 1) % 9;
        return 1.5f + targetPosition * 9 * 0.125f;
    }

    float GetPlatformTargetPosition(int targetPosition)
    {
        // Example: target 54 gives row 5, so 0.25 + 5.625 = 5.875 with lift off and 0.5 + 5.625 =
        // 6.125 with lift on.
        int targetRow = (targetPosition - 1) / 9;
        return (_lift.Value ? 4 : 2) * 0.125f + targetRow * 9 * 0.125f;
    }

    void Update()
    {
        _leftLimit.Value = _crane.LeftLimit;
        _middleLimit.Value = _crane.MiddleLimit;
        _rightLimit.Value = _crane.RightLimit;
        _platformMoving.Value = _crane.MovingVertically;
        _cartMoving.Value = _crane.MovingHorizontally;

        if(mediator.Current != Contexts.Run)
        {
            _isOnIdlePos = true;
            return;
        }

        // Values above 54 move the cart to 0 and park the platform. Zero or negative values match
        // neither branch and keep the previous targets.
        if (_targetPosition.Value > 54)
        {
            _isOnIdlePos = true;
            _crane.CartTargetPos = 0;
        }
        else if(_targetPosition.Value > 0)
        {
            _isOnIdlePos = false;
            _crane.CartTargetPos = GetCartTargetPosition(_targetPosition.Value);
            _crane.PlatformTargetPos = GetPlatformTargetPosition(_targetPosition.Value);
        }

        if (_isOnIdlePos)
        {
            // The lift output raises the idle height from 0 to 0.375.
            _crane.PlatformTargetPos = _lift.Value ? 0.375f : 0.0f;
        }

        // Exactly one fork bit set drives the forks to the signed upper limit, positive for left
        // and negative for right; both or neither centre them.
        _crane.ForksTargetPos = (_forksToLeft.Value ^ _forksToRight.Value) ? _crane.ForksUpperLimit * (_forksToLeft.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(System.Xml.XmlNode node, Version version)
    {
        // From 2.0 on the base class restores every group by description.
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }
        else
        {
            try
            {
                // Nodes are read by position into the Awake indices: the cart node's outputs fill
                // 6–8, and the platform node's input and IntOutput fill 1 and 0.
                System.Xml.XmlNodeList xmlNodeList = node.SelectNodes("GroupIO");

                // cart
                System.Xml.XmlNodeList childNodelist = xmlNodeList[0].SelectNodes("BinaryInput");
                groupIOList[4].BinaryInputs[0].Deserialize(childNodelist[0]);
                childNodelist = xmlNodeList[0].SelectNodes("BinaryOutput");
                groupIOList[6].BinaryOutputs[0].Deserialize(childNodelist[0]);
                groupIOList[7].BinaryOutputs[0].Deserialize(childNodelist[1]);
                groupIOList[8].BinaryOutputs[0].Deserialize(childNodelist[2]);

                // platform
                childNodelist = xmlNodeList[1].SelectNodes("BinaryInput");
                groupIOList[1].BinaryInputs[0].Deserialize(childNodelist[0]);
                childNodelist = xmlNodeList[1].SelectNodes("IntOutput");
                groupIOList[0].IntegerOutputs[0].Deserialize(childNodelist[0]);

                // right limit
                childNodelist = xmlNodeList[2].SelectNodes("BinaryInput");
                groupIOList[2].BinaryInputs[0].Deserialize(childNodelist[0]);
                // left limit
                childNodelist = xmlNodeList[3].SelectNodes("BinaryInput");
                groupIOList[3].BinaryInputs[0].Deserialize(childNodelist[0]);
                // middle limit
                childNodelist = xmlNodeList[4].SelectNodes("BinaryInput");
                groupIOList[5].BinaryInputs[0].Deserialize(childNodelist[0]);

                return true;
            }            
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                return false;
            }
        }

    }
}
