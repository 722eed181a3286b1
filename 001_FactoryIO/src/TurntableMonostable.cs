/*
 * Wires a turntable in monostable mode: three command bits (roll, reverse, turn) drive the rollers
 * and rotor, and four sensor bits report limit switches 0 and 90 and the front and back limits.
 * Update mirrors the sensors every frame but applies commands only in Run. Deserialize reads
 * pre-2.0.0 files by hand.
 */
using System;
using System.Xml;
using UnityEngine;

public class TurntableMonostable : OperatingMode
{
    private Turntable _turntable;

    // Inputs group.
    // Frescas
    private BitOutput _roll = new BitOutput("$C_Turntable_OM_Monostable_T_Roll_NAME");
    private BitOutput _reverse = new BitOutput("$C_Turntable_OM_Monostable_T_Reverse_NAME");
    private BitOutput _turn = new BitOutput("$C_Turntable_OM_Monostable_T_Turn_NAME");

    // Outputs group.
    // Azules
    private BitInput _limitSwitch0 = new BitInput("$C_Turntable_OM_Monostable_T_LimitSwitch0_NAME");
    private BitInput _limitSwitch90 = new BitInput("$C_Turntable_OM_Monostable_T_LimitSwitch90_NAME");
    private BitInput _frontLimit = new BitInput("$C_Turntable_OM_Monostable_T_FrontLimit_NAME");
    private BitInput _backlimit = new BitInput("$C_Turntable_OM_Monostable_T_BackLimit_NAME");

    public Transform AnchorRoll;
    public Transform AnchorReverse;
    public Transform AnchorTurn;

    public Transform AnchorLimitSwitch0;
    public Transform AnchorLimitSwitch90;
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

        // Output group
        CreateGroupIO("limitSwitch0", AnchorLimitSwitch0, _limitSwitch0);
        CreateGroupIO("limitSwitch90", AnchorLimitSwitch90, _limitSwitch90);
        CreateGroupIO("frontLimit", AnchorFrontLimit, _frontLimit);
        CreateGroupIO("backLimit", AnchorBackLimit, _backlimit);
    }
    private void Update()
    {
        // Sensor bits update before the Run check, so they track the turntable outside Run too.
        _limitSwitch0.Value = _turntable.LimitSwitch0;
        _limitSwitch90.Value = _turntable.LimitSwitch90;
        _frontLimit.Value = _turntable.FrontLimitSwitch;
        _backlimit.Value = _turntable.BackLimitSwitch;

        // Commands act only in Run: roll alone gives RollDefaultSpeed, reverse alone gives its
        // negative, and both or neither stop the rollers.
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Apply received input signals.
        _turntable.RollTargetSpeed = (_roll.Value ^ _reverse.Value) ? _turntable.RollDefaultSpeed * ((_roll.Value) ? 1 : -1) : 0f;
        // While turn is held the rotor goes to MaxRotorRotation; once released it returns to
        // MinRotorRotation, so dropping the bit always brings it back.
        _turntable.TargetRotorRotation = (_turn.Value) ? _turntable.MaxRotorRotation : _turntable.MinRotorRotation;
    }

    /// <summary>
    /// Version 2.0.0 and later use the base reader; older files use the fixed layout below.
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
            // Local XML node list; the groupIOList field is reached via this.
            XmlNodeList groupIOList = node.SelectNodes("GroupIO");
            //Inputs
            // Roll
            XmlNodeList binaryOutputList = groupIOList[0].SelectNodes("BinaryOutput");
            // The old first GroupIO node lists roll, reverse and turn as its BinaryOutputs.
            this.groupIOList[0].BinaryOutputs[0].Deserialize(binaryOutputList[0]);

            // Reverse
            this.groupIOList[1].BinaryOutputs[0].Deserialize(binaryOutputList[1]);

            // Turn
            this.groupIOList[2].BinaryOutputs[0].Deserialize(binaryOutputList[2]);

            //Outputs:
            // FrontLimit
            XmlNodeList binaryInputList = groupIOList[1].SelectNodes("BinaryInput");
            // Old nodes 1 to 4 hold one sensor each: front limit goes to slot 5, back limit to 6,
            // limit switch 0 to 3, and limit switch 90 to 4.
            this.groupIOList[5].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // BackLimit
            binaryInputList = groupIOList[2].SelectNodes("BinaryInput");
            this.groupIOList[6].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // LimitSwitch0
            binaryInputList = groupIOList[3].SelectNodes("BinaryInput");
            this.groupIOList[3].BinaryInputs[0].Deserialize(binaryInputList[0]);

            // LimitSwitch90
            binaryInputList = groupIOList[4].SelectNodes("BinaryInput");
            this.groupIOList[4].BinaryInputs[0].Deserialize(binaryInputList[0]);

            return true;
        }
        catch (Exception e)
        {
            // A failure anywhere is logged by its message, and the load is reported as false.
            Debug.Log(e.Message);

            return false;
        }
    }
} 
