/*
 * Two-bit conveyor control: Rotate and Reverse outputs, each in its own group at its own anchor,
 * set the target speed. An optional gate IsOpen input sits in a third group. Deserialize handles
 * saves older than 2.0.0 by reading the two outputs from one group node.
 */
using System;
using System.Xml;
using UnityEngine;

public class StraightSpurDoubleBinary : OperatingMode {

    public Transform    anchorOpen;
    public Transform    anchorRotate;
    public Transform    anchorReverse;

    private BeltConveyor    _conveyor;

    private BitInput        _isOpen;
    private BitOutput       _rotate              = new BitOutput("$C_BeltConveyor_OM_DoubleBinary_T_Roll_NAME");
    private BitOutput       _reverse             = new BitOutput("$C_BeltConveyor_OM_DoubleBinary_T_Reverse_NAME");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _conveyor = GetComponent<BeltConveyor>();
        CreateGroupIO("Rotate" , anchorRotate, _rotate);
        CreateGroupIO("Reverse", anchorReverse, _reverse);
        if (_conveyor.ConveyorGate != null) {
            _isOpen = new BitInput("$C_BeltConveyor_OM_SingleBinary_T_IsOpen_NAME");
            CreateGroupIO("Open", anchorOpen, _isOpen);
        }
    }
    
    private void Update() {
        if (_conveyor.ConveyorGate != null) _isOpen.Value = _conveyor.ConveyorGate.IsOpen;
        if (mediator.Current != Contexts.Run) return;

        // Exactly one bit active gives motion: rotate alone gives +DefaultSpeed, reverse alone
        // gives -DefaultSpeed, and both or neither give 0.
        _conveyor.TargetSpeed = (_rotate.Value ^ _reverse.Value) ? _conveyor.DefaultSpeed * (_rotate.Value ? 1 : -1) : 0;
    }

    public override bool Deserialize(XmlNode node, Version version) {

        const int vBinaryOutputsSwapped = 2;
        // Saves at version 2.0.0 or newer use the standard base deserialization.
        if (version >= new Version(vBinaryOutputsSwapped, 0, 0)) return base.Deserialize(node, version);

        try {
            // Older saves hold both binary outputs under the first GroupIO node. The first goes to
            // groupIOList[0] and the second to groupIOList[1].
            var nodes = node.SelectNodes("GroupIO")[0].SelectNodes("BinaryOutput");

            groupIOList[0].BinaryOutputs[0].Deserialize(nodes[0]);
            groupIOList[1].BinaryOutputs[0].Deserialize(nodes[1]);
            return true;
        } catch (Exception exception) {
            Debug.Log(exception.Message);
            return false;
        }

    }

    #endregion

}
