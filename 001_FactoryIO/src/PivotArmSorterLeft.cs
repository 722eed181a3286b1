/*
 * Operating mode that swings the pivot arm toward 45 on the Turn output and runs its belt from the
 * Rotate and Reverse outputs. Each output has its own IO group, values reach the sorter only in
 * Run, and files older than 2.0.0 are read from a flat layout.
 */
using System.Xml;
using UnityEngine;

public class PivotArmSorterLeft : OperatingMode
{
    private BitOutput _turn = new BitOutput("$C_PivotArmSorter_OM_TurnLeft_T_Turn_NAME");
    private BitOutput _rotateBelt = new BitOutput("$C_PivotArmSorter_OM_TurnLeft_T_RotateBelt_NAME");
    private BitOutput _reverseBelt = new BitOutput("$C_PivotArmSorter_OM_TurnLeft_T_ReverseBelt_NAME");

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

        // Set on every enable, so switching from the right-hand mode moves the arm's range to
        // 0..45. The next tick clamps the setpoint into this range.
        _pivotArmSorter.LowLimit = 0;
        _pivotArmSorter.HighLimit = 45;
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Turn on steps the arm toward 45, and off steps it back toward 0. Rotate alone gives
        // +BeltSpeed and Reverse alone -BeltSpeed; both or neither stop the belt.
        _pivotArmSorter.RotateDirection = _turn.Value == true ? 1 : -1;
        _pivotArmSorter.BeltTargetSpeed = _rotateBelt.Value ^ _reverseBelt.Value ? _pivotArmSorter.BeltSpeed * (_rotateBelt.Value == true ? 1 : -1) : 0;
    }

    public override bool Deserialize(XmlNode node, System.Version version)
    {
        // Older files keep all three BinaryOutput nodes under the first GroupIO node. They go to
        // groups 0, 1 and 2 in Awake's order, and any failure is logged and returns false.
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
