/*
 * Drives a StackerCrane from six bit outputs that form a binary target cell, plus fork and lift
 * outputs, and reports the limit and motion sensors back as bit inputs. Awake registers every IO
 * in its own group, and the order of those calls fixes the groupIOList indices used by the legacy
 * branch of Deserialize. Each frame Update copies sensor states out, then either marks the crane
 * idle outside Run or decodes the target into cart and platform positions and sets the forks.
 * Deserialize renames limit descriptions for files from 2.0 up to before 2.4, and reads pre-2.0
 * files by fixed node positions.
 */
using System;
using UnityEngine;

public class StackerCraneBinary : OperatingMode
{
    private StackerCrane _crane;

    BitOutput _bit0 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit0_NAME");
    BitOutput _bit1 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit1_NAME");
    BitOutput _bit2 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit2_NAME");
    BitOutput _bit3 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit3_NAME");
    BitOutput _bit4 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit4_NAME");
    BitOutput _bit5 = new BitOutput("$C_StackerCrane_OM_Binary_T_Bit5_NAME");
    BitInput _cartMoving = new BitInput("$C_StackerCrane_OM_Binary_T_CartMoving_NAME");
    BitInput _platformMoving = new BitInput("$C_StackerCrane_OM_Binary_T_PlatformMoving_NAME");
    BitInput _leftLimit = new BitInput("$C_StackerCrane_OM_Binary_T_LeftLimit_NAME");
    BitInput _middleLimit = new BitInput("$C_StackerCrane_OM_Binary_T_MiddleLimit_NAME");
    BitInput _rightLimit = new BitInput("$C_StackerCrane_OM_Binary_T_RightLimit_NAME");

    BitOutput _forksToLeft = new BitOutput("$C_StackerCrane_OM_Binary_T_ForksToLeft_NAME");
    BitOutput _forksToRight = new BitOutput("$C_StackerCrane_OM_Binary_T_ForksToRight_NAME");
    BitOutput _lift = new BitOutput("$C_StackerCrane_OM_Binary_T_Lift_NAME");

    public Transform anchorBit0;
    public Transform anchorBit1;
    public Transform anchorBit2;
    public Transform anchorBit3;
    public Transform anchorBit4;
    public Transform anchorBit5;
    public Transform anchorCartMoving;
    public Transform anchorPlatformMoving;
    public Transform anchorLeftLimit;
    public Transform anchorMiddleLimit;
    public Transform anchorRightLimit;
    public Transform anchorForksToLeft;
    public Transform anchorForksToRight;
    public Transform anchorLift;

    /// <summary>
    /// Scratch buffer reused every frame for the six target bits, with bit0 as the least
    /// significant.
    /// </summary>
    bool[] _targetBits = new bool[6];
    /// <summary>
    /// When set, the platform is parked at its idle height each frame until a valid target arrives.
    /// </summary>
    bool _isOnIdlePos = false;

    protected override void Awake()
    {
        base.Awake();
        _crane = GetComponent<StackerCrane>();

        // Registration order gives indices 0–5 to the bits, 6–10 to the moving and limit inputs,
        // and 11–13 to forksToLeft, forksToRight and lift.
        CreateGroupIO("bit0", anchorBit0, _bit0);
        CreateGroupIO("bit1", anchorBit1, _bit1);
        CreateGroupIO("bit2", anchorBit2, _bit2);
        CreateGroupIO("bit3", anchorBit3, _bit3);
        CreateGroupIO("bit4", anchorBit4, _bit4);
        CreateGroupIO("bit5", anchorBit5, _bit5);
        CreateGroupIO("cartMoving", anchorCartMoving, _cartMoving);
        CreateGroupIO("platformMoving", anchorPlatformMoving, _platformMoving);
        CreateGroupIO("leftLimit", anchorLeftLimit, _leftLimit);
        CreateGroupIO("middleLimit", anchorMiddleLimit, _middleLimit);
        CreateGroupIO("rightLimit", anchorRightLimit, _rightLimit);
        CreateGroupIO("forksToLeft", anchorForksToLeft, _forksToLeft);
        CreateGroupIO("forksToRight", anchorForksToRight, _forksToRight);
        CreateGroupIO("lift", anchorLift, _lift);
    }

    float GetCartTargetPosition(int targetPosition)
    {
        // Targets 1–54 form rows of nine, and this picks the column. Example: target 11 gives
        // column 1, so 1.5 + 1·9·0.125 = 2.625.
        int targetNumber = (targetPosition - 1) % 9;
        return 1.5f + targetNumber * 9 * 0.125f;
    }

    float GetPlatformTargetPosition(int targetPosition)
    {
        // Example: target 11 gives row 1, so 0.25 + 1.125 = 1.375 with lift off and 0.5 + 1.125 =
        // 1.625 with lift on.
        int targetRow = (targetPosition - 1) / 9;
        return (_lift.Value ? 4 : 2) * 0.125f + targetRow * 9 * 0.125f;
    }

    /// <summary>
    /// Bit i adds 2^i, so bits 0 and 2 set give 5; six bits cover 0–63.
    /// </summary>
    int GetTargetPosition(bool[] bitArray)
    {
        int position = 0;
        for (int i = 0; i < bitArray.Length; i++)
        {
            if (bitArray[i])
            {
                position |= 1 << i;
            }
        }
        return position;
    }

    void Update()
    {
        // Sensor states are published before the context check so they stay current outside Run.
        _leftLimit.Value = _crane.LeftLimit;
        _middleLimit.Value = _crane.MiddleLimit;
        _rightLimit.Value = _crane.RightLimit;
        _platformMoving.Value = _crane.MovingVertically;
        _cartMoving.Value = _crane.MovingHorizontally;

        if (mediator.Current != Contexts.Run)
        {
            _isOnIdlePos = true;
            return;
        }

        _targetBits[0] = _bit0.Value;
        _targetBits[1] = _bit1.Value;
        _targetBits[2] = _bit2.Value;
        _targetBits[3] = _bit3.Value;
        _targetBits[4] = _bit4.Value;
        _targetBits[5] = _bit5.Value;

        int position = GetTargetPosition(_targetBits);

        // Values 55–63 park the cart at 0. A value of 0 matches neither branch, so the previous
        // targets and idle state are kept.
        if (position > 54)
        {
            _isOnIdlePos = true;
            _crane.CartTargetPos = 0;
        }
        else if (position > 0)
        {
            _isOnIdlePos = false;
            _crane.CartTargetPos = GetCartTargetPosition(position);
            _crane.PlatformTargetPos = GetPlatformTargetPosition(position);
        }

        // The idle height also follows the lift output: 0.375 when it is on and 0 when it is off.
        if (_isOnIdlePos)
        {
            _crane.PlatformTargetPos = _lift.Value ? 0.375f : 0;
        }

        // Exactly one fork output set sends the forks to +ForksUpperLimit for left or the negative
        // limit for right; both or neither centre them at 0.
        _crane.ForksTargetPos = (_forksToLeft.Value ^ _forksToRight.Value) ? _crane.ForksUpperLimit * (_forksToLeft.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(System.Xml.XmlNode node, Version version)
    {
        // Each GroupIO node passes through the switch once, so a node renamed to "middleLimit" is
        // not renamed again to "leftLimit".
        if((version >= new Version(2, 0, 0)) && (version < new Version(2, 4, 0)))
        {
            foreach (System.Xml.XmlNode groupIONode in node.SelectNodes("GroupIO"))
            {
                System.Xml.XmlAttribute xmlAttribute = groupIONode.Attributes["Description"];
                switch (xmlAttribute.Value)
                {
                    case "middleLimit":
                        xmlAttribute.Value = "leftLimit";
                        break;

                    case "rightLimit":
                        xmlAttribute.Value = "middleLimit";
                        break;

                    case "RightLimit":
                        xmlAttribute.Value = "rightLimit";
                        break;
                }
            }
        }

        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }
        else
        {
            try
            {
                // Legacy files are read by node position. Indices follow the Awake order, so the
                // cart node's three outputs load the fork and lift groups and the platform node's
                // six outputs load bit0–bit5.
                System.Xml.XmlNodeList xmlNodeList = node.SelectNodes("GroupIO");

                // cart
                System.Xml.XmlNodeList childNodelist = xmlNodeList[0].SelectNodes("BinaryInput");
                groupIOList[9].BinaryInputs[0].Deserialize(childNodelist[0]);
                childNodelist = xmlNodeList[0].SelectNodes("BinaryOutput");
                groupIOList[11].BinaryOutputs[0].Deserialize(childNodelist[0]);
                groupIOList[12].BinaryOutputs[0].Deserialize(childNodelist[1]);
                groupIOList[13].BinaryOutputs[0].Deserialize(childNodelist[2]);

                // platform
                childNodelist = xmlNodeList[1].SelectNodes("BinaryInput");
                groupIOList[6].BinaryInputs[0].Deserialize(childNodelist[0]);
                childNodelist = xmlNodeList[1].SelectNodes("BinaryOutput");
                groupIOList[0].BinaryOutputs[0].Deserialize(childNodelist[0]);
                groupIOList[1].BinaryOutputs[0].Deserialize(childNodelist[1]);
                groupIOList[2].BinaryOutputs[0].Deserialize(childNodelist[2]);
                groupIOList[3].BinaryOutputs[0].Deserialize(childNodelist[3]);
                groupIOList[4].BinaryOutputs[0].Deserialize(childNodelist[4]);
                groupIOList[5].BinaryOutputs[0].Deserialize(childNodelist[5]);

                // right limit
                childNodelist = xmlNodeList[2].SelectNodes("BinaryInput");
                groupIOList[7].BinaryInputs[0].Deserialize(childNodelist[0]);
                // left limit
                childNodelist = xmlNodeList[3].SelectNodes("BinaryInput");
                groupIOList[8].BinaryInputs[0].Deserialize(childNodelist[0]);
                // middle limit
                childNodelist = xmlNodeList[4].SelectNodes("BinaryInput");
                groupIOList[10].BinaryInputs[0].Deserialize(childNodelist[0]);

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
