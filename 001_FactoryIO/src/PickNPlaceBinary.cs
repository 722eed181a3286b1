/*
 * Drives a PickNPlace component from twelve bit signals: eight outputs from the controller and
 * four sensor inputs back to it. Awake binds each signal to an anchor through CreateGroupIO.
 * Update copies the component's sensor flags into the inputs every frame. Only while the context
 * is Run does it turn rising edges on the six move and reverse outputs into fixed 0.125 steps of
 * the beam, head and picker targets, each clamped to that axis's limits. OnSwitchToRun primes the
 * edge detectors so that bits already high on entry are not counted as edges, and Deserialize
 * reads pre-2.0.0 layouts by fixed position.
 */
using System;
using System.Xml;
using UnityEngine;

public class PickNPlaceBinary : OperatingMode
{
    [ReferenceField(true)]
    public Transform anchorMoveBeam;
    [ReferenceField(false)]
    public Transform anchorReverseBeam;
    [ReferenceField(false)]
    public Transform anchorMovePicker;
    [ReferenceField(false)]
    public Transform anchorReversePicker;
    [ReferenceField(false)]
    public Transform anchorMoveHead;
    [ReferenceField(false)]
    public Transform anchorReverseHead;
    [ReferenceField(false)]
    public Transform anchorTurnGripper;
    [ReferenceField(false)]
    public Transform anchorGrab;
    [ReferenceField(false)]
    public Transform anchorBoxDetected;
    [ReferenceField(false)]
    public Transform anchorGripperLimit;
    [ReferenceField(false)]
    public Transform anchorMovingVertically;
    [ReferenceField(false)]
    public Transform anchorMovingHorizontally;

    private BitOutput _moveBeam = new BitOutput("$C_PickNPlace_OM_Binary_T_MoveBeam_NAME");
    private BitOutput _reverseBeam = new BitOutput("$C_PickNPlace_OM_Binary_T_ReverseBeam_NAME");
    private BitOutput _movePicker = new BitOutput("$C_PickNPlace_OM_Binary_T_MovePicker_NAME");
    private BitOutput _reversePicker = new BitOutput("$C_PickNPlace_OM_Binary_T_ReversePicker_NAME");
    private BitOutput _moveHead = new BitOutput("$C_PickNPlace_OM_Binary_T_MoveHead_NAME");
    private BitOutput _reverseHead = new BitOutput("$C_PickNPlace_OM_Binary_T_ReverseHead_NAME");
    private BitOutput _turnGripper = new BitOutput("$C_PickNPlace_OM_Binary_T_TurnGripper_NAME");
    private BitOutput _grab = new BitOutput("$C_PickNPlace_OM_Binary_T_Grab_NAME");
    private BitInput _boxDetected = new BitInput("$C_PickNPlace_OM_Binary_T_BoxDetected_NAME");
    private BitInput _gripperLimit = new BitInput("$C_PickNPlace_OM_Binary_T_GripperLimit_NAME");
    private BitInput _movingVertically = new BitInput("$C_PickNPlace_OM_Binary_T_MovingVert_NAME");
    private BitInput _movingHorizontally = new BitInput("$C_PickNPlace_OM_Binary_T_MovingHoriz_NAME");

    /// <summary>
    /// Found on the same GameObject in Awake; every other method reads and writes the machine
    /// through it.
    /// </summary>
    private PickNPlace _pickNPlace;
    /// <summary>
    /// One rising-edge detector per axis direction: x is the head, y the picker and z the beam,
    /// with p for the positive step and n for the negative one.
    /// </summary>
    private RTRIG _xpRT = new RTRIG(), _xnRT = new RTRIG();
    private RTRIG _zpRT = new RTRIG(), _znRT = new RTRIG();
    private RTRIG _ypRT = new RTRIG(), _ynRT = new RTRIG();

    protected override void Awake()
    {
        base.Awake();

        _pickNPlace = GetComponent<PickNPlace>();

        CreateGroupIO("moveBeam", anchorMoveBeam, _moveBeam);
        CreateGroupIO("reverseBeam", anchorReverseBeam, _reverseBeam);
        CreateGroupIO("movePicker", anchorMovePicker, _movePicker);
        CreateGroupIO("reversePicker", anchorReversePicker, _reversePicker);
        CreateGroupIO("moveHead", anchorMoveHead, _moveHead);
        CreateGroupIO("reverseHead", anchorReverseHead, _reverseHead);
        CreateGroupIO("turnGripper", anchorTurnGripper, _turnGripper);
        CreateGroupIO("grab", anchorGrab, _grab);
        CreateGroupIO("boxDetected", anchorBoxDetected, _boxDetected);
        CreateGroupIO("gripperLimit", anchorGripperLimit, _gripperLimit);
        CreateGroupIO("MovingVertically", anchorMovingVertically, _movingVertically);
        CreateGroupIO("MovingHorizontally", anchorMovingHorizontally, _movingHorizontally);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed in OnEnable and removed in OnDisable, so a disabled mode no longer reacts to
        // switches into Run.
        mediator.SwitchedToRun += OnSwitchToRun;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Skips the unsubscribe when mediator evaluates false, such as during teardown.
        if (mediator)
        {
            mediator.SwitchedToRun -= OnSwitchToRun;
        }
    }

    /// <summary>
    /// Update does not clock the detectors outside Run, so they still hold old values. Clocking
    /// them here with the current outputs means that a bit already true on entering Run gives no
    /// edge, and so no unexpected step in the first frame.
    /// </summary>
    private void OnSwitchToRun(ContextMediator mediator)
    {
        _zpRT.CLK(_moveBeam.Value);
        _znRT.CLK(_reverseBeam.Value);
        _xpRT.CLK(_moveHead.Value);
        _xnRT.CLK(_reverseHead.Value);
        _ypRT.CLK(_movePicker.Value);
        _ynRT.CLK(_reversePicker.Value);
    }


    /// <summary>
    /// Adds a signed step to the beam target and then clamps it. For example, with an upper limit
    /// of 10 and a target of 9.9, adding 0.125 gives 10.025, which is stored as 10. MoveX and MoveY
    /// follow the same pattern for the head and the picker.
    /// </summary>
    private void MoveZ(float val)
    {
        _pickNPlace.BeamTargetPos += val;
        _pickNPlace.BeamTargetPos = Mathf.Clamp(_pickNPlace.BeamTargetPos, _pickNPlace.BeamLowerLimit, _pickNPlace.BeamUpperLimit);
    }

    private void MoveX(float val)
    {
        _pickNPlace.HeadTargetPos += val;
        _pickNPlace.HeadTargetPos = Mathf.Clamp(_pickNPlace.HeadTargetPos, _pickNPlace.HeadLowerLimit, _pickNPlace.HeadUpperLimit);
    }

    private void MoveY(float val)
    {
        _pickNPlace.PickerTargetPos += val;
        _pickNPlace.PickerTargetPos = Mathf.Clamp(_pickNPlace.PickerTargetPos, _pickNPlace.PickerLowerLimit, _pickNPlace.PickerUpperLimit);
    }

    private void Update()
    {
        // Sensor inputs are refreshed every frame, also outside Run, so the controller sees the
        // machine state while editing or stopped.
        _gripperLimit.Value = _pickNPlace.GripperLimitReached;
        _boxDetected.Value = _pickNPlace.BoxDetected;
        _movingHorizontally.Value = _pickNPlace.MovingHorizontally;
        _movingVertically.Value = _pickNPlace.MovingVertically;

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Each output moves its axis once per false-to-true change; holding the bit true does not
        // repeat the step, so a controller must toggle it. If move and reverse rise in the same
        // frame the two steps cancel, except at a limit: at the upper limit the +0.125 is clamped
        // away and the -0.125 still applies.
        if (_zpRT.CLK(_moveBeam.Value))
        {
            MoveZ(0.125f);
        }

        if (_znRT.CLK(_reverseBeam.Value))
        {
            MoveZ(-0.125f);
        }

        if (_xpRT.CLK(_moveHead.Value))
        {
            MoveX(0.125f);
        }

        if (_xnRT.CLK(_reverseHead.Value))
        {
            MoveX(-0.125f);
        }

        if (_ypRT.CLK(_movePicker.Value))
        {
            MoveY(0.125f);
        }

        if (_ynRT.CLK(_reversePicker.Value))
        {
            MoveY(-0.125f);
        }

        // The gripper is either turned fully to GripperUpperLimit or back to 0; this mode has no
        // position in between.
        _pickNPlace.TurnTargetRot = _turnGripper.Value ? _pickNPlace.GripperUpperLimit : 0f;
        _pickNPlace.SuctionCupsOn = _grab.Value;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        // Files from 2.0.0 on use the base format; older ones are read below by fixed position.
        if (version >= new Version(2, 0, 0))
        {
            return base.Deserialize(node, version);
        }

        try
        {
            // The legacy file groups signals differently, so each BinaryInput or BinaryOutput node
            // of a legacy GroupIO is paired by hand with a fixed groupIOList position.
            XmlNodeList groupIOs = node.SelectNodes("GroupIO");
            XmlNodeList nodeList = groupIOs[0].SelectNodes("BinaryOutput");
            groupIOList[0].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[1].BinaryOutputs[0].Deserialize(nodeList[1]);

            nodeList = groupIOs[1].SelectNodes("BinaryInput");
            groupIOList[10].BinaryInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[1].SelectNodes("BinaryOutput");
            groupIOList[3].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[2].BinaryOutputs[0].Deserialize(nodeList[1]);

            nodeList = groupIOs[2].SelectNodes("BinaryInput");
            groupIOList[11].BinaryInputs[0].Deserialize(nodeList[0]);
            nodeList = groupIOs[2].SelectNodes("BinaryOutput");
            groupIOList[4].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[5].BinaryOutputs[0].Deserialize(nodeList[1]);

            nodeList = groupIOs[3].SelectNodes("BinaryInput");
            groupIOList[8].BinaryInputs[0].Deserialize(nodeList[0]);
            groupIOList[9].BinaryInputs[0].Deserialize(nodeList[1]);
            nodeList = groupIOs[3].SelectNodes("BinaryOutput");
            groupIOList[6].BinaryOutputs[0].Deserialize(nodeList[0]);
            groupIOList[7].BinaryOutputs[0].Deserialize(nodeList[1]);

            return true;
        }
        catch (Exception ex)
        {
            // A missing group or node makes the XmlNodeList indexer return null, and a later call
            // then throws. The message is logged and false tells the caller that loading failed;
            // entries read before the failure keep their new values.
            Debug.Log(ex.Message);
            return false;
        }
    }
}
