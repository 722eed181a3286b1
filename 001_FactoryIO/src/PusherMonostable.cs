/*
 * Monostable operating mode for a Pusher: one push output drives the board out while set and back
 * while clear, with separate front and back limit inputs. fastMode switches between default and
 * maximum speed. Deserialize maps layouts saved before version 2.0.0.
 */
using System;
using UnityEngine;
using System.Xml;

public class PusherMonostable : OperatingMode
{
    private Pusher _pusher;

    private BitOutput _push = new BitOutput("$C_Pusher_OM_Monostable_T_Push_NAME");

    private BitInput _frontLimit = new BitInput("$C_Pusher_OM_Monostable_T_FrontLimit_NAME"),
        _backLimit = new BitInput("$C_Pusher_OM_Monostable_T_BackLimit_NAME");

    public Transform frontAnchor;
    public Transform backAnchor;
    /// <summary>
    /// Selects MaxSpeed instead of DefaultSpeed, for both directions.
    /// </summary>
    public bool fastMode;

    protected override void Awake()
    {
        base.Awake();
        _pusher = GetComponent<Pusher>();

        CreateGroupIO("Default", anchor, _push);
        CreateGroupIO("Front", frontAnchor, _frontLimit);
        CreateGroupIO("Back", backAnchor, _backLimit);
    }

    void Update()
    {
        _frontLimit.Value = _pusher.FrontLimit;
        _backLimit.Value = _pusher.BackLimit;

        if (mediator.Current != Contexts.Run) return;

        // There is no stop state: a clear bit always drives back. For example, with DefaultSpeed 1
        // the target is -1.
        _pusher.TargetSpeed = (fastMode ?
            _pusher.MaxSpeed : _pusher.DefaultSpeed) * (_push.Value ? 1 : -1);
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
                // Older files: BinaryInput nodes 0 and 1 go to groups 1 and 2, the limit groups,
                // and BinaryOutput node 0 goes to group 0, the push group.
                XmlNodeList containerNodeList = node.SelectNodes("GroupIO");
                XmlNodeList nodeList = containerNodeList[0].SelectNodes("BinaryInput");
                groupIOList[1].BinaryInputs[0].Deserialize(nodeList[0]);
                groupIOList[2].BinaryInputs[0].Deserialize(nodeList[1]);
                nodeList = containerNodeList[0].SelectNodes("BinaryOutput");
                groupIOList[0].BinaryOutputs[0].Deserialize(nodeList[0]);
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
