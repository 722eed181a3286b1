/*
 * Operating mode for the scale conveyor. Roll and Reverse outputs set belt speed in Run, and a
 * 0–10 Weight input is scaled from the measured weight every frame. Files older than 2.0.0 are
 * read from a flat layout.
 */
using System.Xml;
using UnityEngine;

public class ConveyorScaleDefault : OperatingMode
{
    private BitOutput _rotate = new BitOutput("$C_ConveyorScale_OM_Default_T_Roll_NAME");

    private BitOutput _reverse = new BitOutput("$C_ConveyorScale_OM_Default_T_Reverse_NAME");

    private FloatInput _weight = new FloatInput(0, 10, "$C_ConveyorScale_OM_Default_T_Weight_NAME");


    private ConveyorScale _conveyor;

    public Transform anchorRotate;

    public Transform anchorReverse;

    public Transform anchorWeight;

    public float maxWeight;

    protected override void Awake()
    {
        base.Awake();

        _conveyor = GetComponent<ConveyorScale>();

        CreateGroupIO("Rotate", anchorRotate, _rotate);
        CreateGroupIO("Reverse", anchorReverse, _reverse);
        CreateGroupIO("Weight", anchorWeight, _weight);
    }

    void Update()
    {
        // With maxWeight 20 and Weight 5, this gives 10*(5/20) = 2.5. Loads above maxWeight read
        // 10. The value is refreshed in every context, not only Run.
        var val = 10f * (_conveyor.Weight / maxWeight);
        _weight.Value = Mathf.Clamp(val, 0, 10);

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Roll alone gives -DefaultSpeed and Reverse alone +DefaultSpeed; both or neither give
        // zero.
        _conveyor.TargetSpeed = _rotate.Value ^ _reverse.Value ? _conveyor.DefaultSpeed * (_rotate.Value == true ? -1 : 1) : 0;
    }

    public override bool Deserialize(XmlNode node, System.Version version)
    {
        // From version 2.0.0 on, the base loader is used. Older files keep everything under the
        // first GroupIO node: its two BinaryOutput nodes go to groups 0 and 1 and its
        // AnalogueInput to group 2, in Awake's order. Any exception is logged and returns false.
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
            nodes = io[0].SelectNodes("AnalogueInput");
            groupIOList[2].AnalogueInputs[0].Deserialize(nodes[0]);
            return true;
        }
        catch (System.Exception err)
        {
            Debug.Log(err.Message);
            return false;
        }
    }
}
