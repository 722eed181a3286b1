/*
 * Wires a turntable in bistable mode: four command bits (roll, reverse, turn, return) drive the
 * rollers and rotor, and four sensor bits report limit switches 0 and 90 and the front and back
 * limits. Update mirrors the sensors every frame but applies commands only in Run. Deserialize
 * reads older files by hand.
 */
using System;
using System.Xml;
using UnityEngine;


public class TurntableBistable : OperatingMode
{
    private Turntable _turntable;
 
    // Inputs group.
    // Frescas
    private BitOutput _roll = new BitOutput("$C_Turntable_OM_Monostable_T_Roll_NAME");
    private BitOutput _reverse = new BitOutput("$C_Turntable_OM_Monostable_T_Reverse_NAME");
    private BitOutput _turn = new BitOutput("$C_Turntable_OM_Bistable_T_Turn_NAME");
    private BitOutput _return = new BitOutput("$C_Turntable_OM_Bistable_T_Return_NAME");

    // Outputs group.
    // Azules
    private BitInput _limitSwitch0 = new BitInput("$C_Turntable_OM_Monostable_T_LimitSwitch0_NAME");
    private BitInput _limitSwitch90 = new BitInput("$C_Turntable_OM_Monostable_T_LimitSwitch90_NAME");
    private BitInput _frontLimit = new BitInput("$C_Turntable_OM_Monostable_T_FrontLimit_NAME");
    private BitInput _backLimit = new BitInput("$C_Turntable_OM_Monostable_T_BackLimit_NAME");

    public Transform AnchorRoll;
    public Transform AnchorReverse;
    public Transform AnchorTurn;
    public Transform AnchorReturnToOrigin;

    public Transform AnchorLimit0;
    public Transform AnchorLimit90;
    public Transform AnchorFrontLimit;
    public Transform AnchorBackLimit;

    protected override void Awake()
    {
        base.Awake();

        _turntable = GetComponent<Turntable>();

        // Inputs group
        CreateGroupIO("roll", AnchorRoll, _roll);
        CreateGroupIO("reverse", AnchorReverse, _reverse);
        CreateGroupIO("turn", AnchorTurn, _turn);
        CreateGroupIO("returnToOrigin", AnchorReturnToOrigin, _return);

        // Output group
        CreateGroupIO("limitSwitch0", AnchorLimit0, _limitSwitch0);
        CreateGroupIO("limitSwitch90", AnchorLimit90, _limitSwitch90);
        CreateGroupIO("frontLimit", AnchorFrontLimit, _frontLimit);
        CreateGroupIO("backLimit", AnchorBackLimit, _backLimit);
    }

    private void Update()
    {
        // Sensor bits are copied before the Run check, so they stay current outside Run too.
        _limitSwitch0.Value = _turntable.LimitSwitch0;
        _limitSwitch90.Value = _turntable.LimitSwitch90;
        _frontLimit.Value = _turntable.FrontLimitSwitch;
        _backLimit.Value = _turntable.BackLimitSwitch;

        // Commands act only in Run. There, roll alone gives RollDefaultSpeed, reverse alone gives
        // its negative, and both or neither stop the rollers; the turntable turns this linear
        // speed into roller degrees per second.
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Apply received input signals.
        _turntable.RollTargetSpeed = (_roll.Value ^ _reverse.Value) ? _turntable.RollDefaultSpeed * ((_roll.Value) ? 1 : -1) : 0f;
        // Only turn goes to MaxRotorRotation, and only return goes to MinRotorRotation; both or
        // neither hold the current angle, so the rotor stops where it is.
        _turntable.TargetRotorRotation = (_turn.Value ^ _return.Value) 
            ? (_turn.Value) ? _turntable.MaxRotorRotation : _turntable.MinRotorRotation 
            : _turntable.CurrentRotorRotation;
    }
 
    /// <summary>
    /// Files of version 2.0.0 or later go to the base reader; older ones use the fixed layout
    /// below.
    /// </summary>
    public override bool Deserialize(XmlNode node, Version version)
    {
        // This should call the electric circuit version.
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }

        // Prepare for possible exceptions
        try
        {
            // This local list of XML nodes shadows the groupIOList field, which is reached via
            // this.
            XmlNodeList groupIOList = node.SelectNodes("GroupIO");
            //Inputs
            // Roll
            XmlNodeList binaryOutputList = groupIOList[0].SelectNodes("BinaryOutput");
            // The old first GroupIO node holds all four command bits: roll, reverse, turn, return.
            this.groupIOList[0].BinaryOutputs[0].Deserialize(binaryOutputList[0]);

            // Reverse
            this.groupIOList[1].BinaryOutputs[0].Deserialize(binaryOutputList[1]);

            // Turn
            this.groupIOList[2].BinaryOutputs[0].Deserialize(binaryOutputList[2]);

            // ReturnToOrigin
            this.groupIOList[3].BinaryOutputs[0].Deserialize(binaryOutputList[3]);


            //Outputs:
            // FrontLimit
            XmlNodeList binaryInputList = groupIOList[1].SelectNodes("BinaryInput");
            // Each sensor has its own old node: node 1 front limit goes to slot 6, node 2 back
            // limit to 7, node 3 limit switch 0 to 4, and node 4 limit switch 90 to 5.
            this.groupIOList[6].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // BackLimit
            binaryInputList = groupIOList[2].SelectNodes("BinaryInput");
            this.groupIOList[7].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // LimitSwitch0
            binaryInputList = groupIOList[3].SelectNodes("BinaryInput");
            this.groupIOList[4].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // LimitSwitch90
            binaryInputList = groupIOList[4].SelectNodes("BinaryInput");
            this.groupIOList[5].BinaryInputs[0].Deserialize(binaryInputList[0]);

            return true;
        }
        catch (Exception e)
        {
            // Any exception while reading is logged by its message, and the load is reported as
            // failed.
            Debug.Log(e.Message);

            return false;
        }
    }
} 
