/*
 * Bistable operating mode for a Pusher: push and retract outputs, each grouped with a limit input.
 * Limits are refreshed every frame, the speed target only in run mode. Deserialize maps layouts
 * saved before version 2.0.0.
 */
using System;
using UnityEngine;
using System.Xml;

public class PusherBistable : OperatingMode
{
    private Pusher _pusher;

    private BitOutput _push = new BitOutput("$C_Pusher_OM_Bistable_T_Push_NAME"),
        _retract = new BitOutput("$C_Pusher_OM_Bistable_T_Retract_NAME");

    private BitInput _frontLimit = new BitInput("$C_Pusher_OM_Monostable_T_FrontLimit_NAME"),
        _backLimit = new BitInput("$C_Pusher_OM_Monostable_T_BackLimit_NAME");

    public Transform frontAnchor;
    public Transform backAnchor;

    protected override void Awake()
    {
        base.Awake();
        _pusher = GetComponent<Pusher>();

        CreateGroupIO("Front", frontAnchor, _push, _frontLimit);
        CreateGroupIO("Back", backAnchor, _retract, _backLimit);
    }

    void Update()
    {
        // Mirrored before the run check, so the limit inputs stay current in edit mode too.
        _frontLimit.Value = _pusher.FrontLimit;
        _backLimit.Value = _pusher.BackLimit;

        if (mediator.Current != Contexts.Run) return;

        // With exactly one bit set, the board moves at DefaultSpeed, forward for push and back for
        // retract. Both bits set or neither set stops it.
        _pusher.TargetSpeed = _push.Value ^ _retract.Value ?
            _pusher.DefaultSpeed * (_push.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }
        else
        {
            try
            {
                // Older files keep everything under the first GroupIO node. BinaryInput nodes 0
                // and 1 go to groups 0 and 1 in order, then BinaryOutput nodes 0 and 1 do the
                // same.
                XmlNodeList containerNodeList = node.SelectNodes("GroupIO");
                XmlNodeList nodeList = containerNodeList[0].SelectNodes("BinaryInput");
                groupIOList[0].BinaryInputs[0].Deserialize(nodeList[0]);
                groupIOList[1].BinaryInputs[0].Deserialize(nodeList[1]);
                nodeList = containerNodeList[0].SelectNodes("BinaryOutput");
                groupIOList[0].BinaryOutputs[0].Deserialize(nodeList[0]);
                groupIOList[1].BinaryOutputs[0].Deserialize(nodeList[1]);
                return true;
            }
            catch (Exception ex)
            {
                // A missing node or index lands here; the message is logged and the load reports
                // failure.
                Debug.Log(ex.Message);
                return false;
            }
        }
    }
}
