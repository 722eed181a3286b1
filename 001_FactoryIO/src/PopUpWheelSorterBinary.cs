/*
 * Drives a PopUpWheelSorter from three binary outputs: one raises the rollers and spins the
 * wheels, and two steer left or right. In run mode, Update turns the bits into the sorter's
 * targets every frame. Deserialize maps layouts saved before version 2.0.0 onto the three groups.
 */
using BulletSharp;
using System;
using System.Xml;
using UnityEngine;

public class PopUpWheelSorterBinary : OperatingMode
{
    private PopUpWheelSorter _sorter;
    private BitOutput _left = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Left_NAME"),
        _right = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Right_NAME"),
        _forward = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Roll_NAME");

    public Transform anchorLeft;
    public Transform anchorRight;
    public Transform anchorForward;

    protected override void Awake()
    {
        base.Awake();
        _sorter = component as PopUpWheelSorter;

        CreateGroupIO("Left", anchorLeft, _left);
        CreateGroupIO("Right", anchorRight, _right);
        CreateGroupIO("Forward", anchorForward, _forward);
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        // Roll set raises the frame and runs the wheels at WheelsSpeed; roll clear lowers the
        // frame and stops them. Left and right both set, or both clear, keep the middle heading.
        _sorter.AxisTargetPosition = _forward.Value ? _sorter.AxisMaxPosition : _sorter.AxisMinPosition;
        _sorter.WheelsTargetSpeed = _forward.Value ? _sorter.WheelsSpeed : 0;
        _sorter.RollerTargetDirection = _left.Value == _right.Value ?
            _sorter.RollerMiddleDirection : (_left.Value ?
            _sorter.RollerLeftDirection : _sorter.RollerRightDirection);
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
                // Older files keep all three outputs under the first GroupIO node with the roll
                // output first. Node 0 goes to the third group, and nodes 1 and 2 go to the first
                // two.
                XmlNodeList nodeList = node.SelectNodes("GroupIO")[0].SelectNodes("BinaryOutput");
                groupIOList[0].BinaryOutputs[0].Deserialize(nodeList[1]);
                groupIOList[1].BinaryOutputs[0].Deserialize(nodeList[2]);
                groupIOList[2].BinaryOutputs[0].Deserialize(nodeList[0]);
                return true;
            }
            catch (Exception ex)
            {
                // A missing node or index throws here; the message is logged and the load reports
                // failure.
                Debug.Log(ex.Message);
                return false;
            }
        }
    }
}
