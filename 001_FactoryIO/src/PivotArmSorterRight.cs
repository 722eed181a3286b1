/*
 * Mirror of the left-hand mode: the Turn output swings the pivot arm toward -45, and the Rotate
 * and Reverse outputs run its belt. Each output has its own IO group, values reach the sorter only
 * in Run, and files older than 2.0.0 are read from a flat layout.
 */
using System.Xml;
using UnityEngine;

public class PivotArmSorterRight : OperatingMode
{
    private BitOutput _turn = new BitOutput("$C_PivotArmSorter_OM_TurnRight_T_Turn_NAME");
    private BitOutput _rotateBelt = new BitOutput("$C_PivotArmSorter_OM_TurnLeft_T_RotateBelt_NAME");
    private BitOutput _reverseBelt = new BitOutput("$C_PivotArmSorter_OM_TurnRight_T_ReverseBelt_NAME");

    private PivotArmSorter _pivotArmSorter;

    public Transform anchorTurn;

    public Transform anchorRotate;

    public Transform anchorReverse;

    protected override void Awake()
    {
        base.Awake();

        _pivotArmSorter = GetComponent<PivotArmSorter>();

        CreateGroupIO("Turn", anchorTurn, _turn);
        CreateGroupIO("Rotate", anchorRotate, _rotateBelt);
        CreateGroupIO("Reverse", anchorReverse, _reverseBelt);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Applied on every enable, so switching from the left-hand mode moves the range to -45..0.
        // The next tick clamps the setpoint into this range.
        _pivotArmSorter.LowLimit = -45;
        _pivotArmSorter.HighLimit = 0;
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Turn on steps the arm toward -45, and off steps it back toward 0. Rotate alone gives
        // -BeltSpeed and Reverse alone +BeltSpeed; both or neither stop the belt.
        _pivotArmSorter.RotateDirection = _turn.Value == true ? -1 : 1;
        _pivotArmSorter.BeltTargetSpeed = _rotateBelt.Value ^ _reverseBelt.Value ? _pivotArmSorter.BeltSpeed * (_rotateBelt.Value == true ? -1 : 1) : 0;
    }

    public override bool Deserialize(XmlNode node, System.Version version)
    {
        // For files older than 2.0.0, the first GroupIO node's three BinaryOutput nodes fill
        // groups 0, 1 and 2 in Awake's order. Any exception is logged and returns false.
        if (version >= new System.Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }

        try
        {
            var io = node.SelectNodes("GroupIO");
            var nodes = io[0].SelectNodes("BinaryOutput");
            groupIOList[0].BinaryOutputs[0].Deserialize(nodes[0]);
            groupIOList[1].BinaryOutputs[0].Deserialize(nodes[1]);
            groupIOList[2].BinaryOutputs[0].Deserialize(nodes[2]);
            return true;
        }
        catch (System.Exception err)
        {
            Debug.Log(err.Message);
            return false;
        }
    }
}
