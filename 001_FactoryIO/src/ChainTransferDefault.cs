/*
 * Default operating mode for a chain transfer. Each frame in Run, it turns four bit outputs into
 * targets on the sibling ChainTransfer. The rolls run forward when only roll is set, run backward
 * when only reverse is set, and stop when both or neither are set. The platform rises and the
 * chain runs when exactly one divert bit is set, with left giving positive chain speed.
 * Deserialize reads files older than 2.0 using a fixed layout.
 */
using System.Xml;
using System;
using UnityEngine;

public class ChainTransferDefault : OperatingMode
{
    /// <summary>
    /// Anchors for the three extra groups. The roll group uses the inherited anchor.
    /// </summary>
    public Transform anchorReverse, anchorDLeft, anchorDRight;

    private BitOutput _roll = new BitOutput("$C_ChainTransfer_OM_Default_T_Roll_NAME");
    private BitOutput _reverse = new BitOutput("$C_ChainTransfer_OM_Default_T_Reverse_NAME");
    private BitOutput _divertLeft = new BitOutput("$C_ChainTransfer_OM_Default_T_DivertLeft_NAME");
    private BitOutput _divertRight = new BitOutput("$C_ChainTransfer_OM_Default_T_DivertRight_NAME");


    private ChainTransfer _chainTransfer;

    protected override void Awake()
    {
        base.Awake();

        _chainTransfer = GetComponent<ChainTransfer>();

        // The creation order fixes the groupIOList indexes that Deserialize relies on.
        this.CreateGroupIO("group_roll", anchor, _roll);
        this.CreateGroupIO("group1_reverse", anchorReverse, _reverse);
        this.CreateGroupIO("group2_divertleft", anchorDLeft, _divertLeft);
        this.CreateGroupIO("group3_divertright", anchorDRight, _divertRight);
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run)
            return;

        _chainTransfer.RollTargetSpeed = _roll.Value ^ _reverse.Value ? _chainTransfer.RollDefaultSpeed * (_roll.Value ? 1 : -1) : 0;

        _chainTransfer.ChainTargetSpeed = _divertLeft.Value ^ _divertRight.Value ? _chainTransfer.ChainDefaultSpeed * (_divertLeft.Value ? 1 : -1) : 0;
        // If both divert bits are set, the target is 0 and the platform lowers.
        _chainTransfer.TargetPosition = _divertLeft.Value ^ _divertRight.Value ? _chainTransfer.PlatformMaxPosition : 0;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        if (version >= new Version(2, 0, 0))
            return base.Deserialize(node, version);

        try
        {
            // Older files store four BinaryOutput nodes under the first GroupIO, read in group
            // order.
            XmlNodeList bits = node.SelectNodes("GroupIO")[0].SelectNodes("BinaryOutput");
            this.groupIOList[0].BinaryOutputs[0].Deserialize(bits[0]);
            this.groupIOList[1].BinaryOutputs[0].Deserialize(bits[1]);
            this.groupIOList[2].BinaryOutputs[0].Deserialize(bits[2]);
            this.groupIOList[3].BinaryOutputs[0].Deserialize(bits[3]);
            return true;
        }
        catch (Exception e)
        {
            // Any exception during the older-format read is logged, and the method returns false.
            UnityEngine.Debug.Log(e.Message);
            return false;
        }
    }

}
