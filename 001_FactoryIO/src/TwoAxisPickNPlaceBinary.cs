/*
 * Binary control mode: single bits drive the picker and arm to one end of their travel or the
 * other and switch suction, while bit inputs report item detection, motion and rotation. Update
 * publishes status in every context and writes commands only in Run. Rotation bits act on rising
 * edges only and are ignored while that axis is still rotating. The previous values are seeded
 * when Run starts, so tags already set then do not fire. Scene files older than 2.3.0 get their
 * rotation tags filled in after loading.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public class TwoAxisPickNPlaceBinary : OperatingMode 
{
    private BitOutput _movePicker = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_MovePicker_NAME");
    private BitOutput _moveArm = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_MoveArm_NAME");
    private BitOutput _grab = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_Grab_NAME");
    private BitInput _itemDetected = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_ItemDetected_NAME");
    private BitInput _movingVertically = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_MovingVertically_NAME");
    private BitInput _movingHorizontally = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_MovingHorizontally_NAME");

    private BitOutput _rotateArmRight = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateArmRight_NAME");
    private BitOutput _rotateArmLeft = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateArmLeft_NAME");
    private BitOutput _rotateGripperRight = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateGripperRight_NAME");
    private BitOutput _rotateGripperLeft = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateGripperLeft_NAME");

    private BitInput _rotatingArm = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_RotatingArm_NAME");
    private BitInput _rotatingGripper = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_RotatingGripper_NAME");

    private TwoAxisPickNPlace _pickNPlace;
    public Transform armAnchor;
    public Transform armRotateAnchor;
    public Transform gripperAnchor;
    public Transform gripperRotateAnchor;
    private bool _prevRotateArmRight;
    private bool _prevRotateArmLeft;
    private bool _prevRotateGripperRight;
    private bool _prevRotateGripperLeft;

    #region UnityMessages
    protected override void Awake()
    {
        base.Awake();
        // Links to the simulated device; the five groups attach the tags to their anchors.
        _pickNPlace = component as TwoAxisPickNPlace;
        CreateGroupIO("Picker", anchor, _movePicker, _movingVertically);
        CreateGroupIO("Arm", armAnchor, _moveArm, _movingHorizontally);
        CreateGroupIO("Gripper", gripperAnchor, _grab, _itemDetected);
        CreateGroupIO("ArmRotate", armRotateAnchor,_rotateArmRight, _rotateArmLeft, _rotatingArm);
        CreateGroupIO("GripperRotate", gripperRotateAnchor, _rotateGripperRight, _rotateGripperLeft, _rotatingGripper);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed while enabled and removed in OnDisable when the mediator still exists.
        mediator.SwitchedToRun += OnSwitchToRun;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (mediator)
        {
            mediator.SwitchedToRun -= OnSwitchToRun;
        }
    }

    private void OnSwitchToRun(ContextMediator mediator)
    {
        // Seeds the edge detectors so outputs already set when Run starts do not count as edges.
        _prevRotateArmRight = _rotateArmRight.Value;
        _prevRotateArmLeft = _rotateArmLeft.Value;
        _prevRotateGripperRight = _rotateGripperRight.Value;
        _prevRotateGripperLeft = _rotateGripperLeft.Value;
    }

    private void Update()
    {
        _itemDetected.Value = _pickNPlace.ItemDetected;
        // Horizontal motion comes from the arm's servo error, and vertical motion from the
        // picker's averaged velocity.
        _movingHorizontally.Value = _pickNPlace.ArmMoving;
        _movingVertically.Value = _pickNPlace.PickerMoving;
        
        _rotatingArm.Value = _pickNPlace.RotorRotating;
        _rotatingGripper.Value = _pickNPlace.GripperRotating;

        // Commands below are written only in Run.
        if (mediator.Current != Contexts.Run) return;

        _pickNPlace.SuctionOn = _grab.Value;
        // A set bit targets the upper limit and a clear bit the lower limit; InternalTick then
        // clamps the target and ramps toward it.
        _pickNPlace.ArmTargetPos = _moveArm.Value ? _pickNPlace.ArmUpperLimit : _pickNPlace.ArmLowerLimit;
        _pickNPlace.PickerTargetPos = _movePicker.Value ? _pickNPlace.PickerUpperLimit : _pickNPlace.PickerLowerLimit;


        // A rising edge rotates one step unless the rotor is still turning. Edges during a
        // rotation are lost, because the previous values are updated regardless.
        if (!_pickNPlace.RotorRotating)
        {
            if (_rotateArmRight.Value && !_prevRotateArmRight)
            {
                _pickNPlace.RotateRight();
            }

            if (_rotateArmLeft.Value && !_prevRotateArmLeft)
            {
                _pickNPlace.RotateLeft();
            }
        }
        _prevRotateArmRight = _rotateArmRight.Value;
        _prevRotateArmLeft = _rotateArmLeft.Value;

        // Same rising-edge handling for the gripper, blocked while it is still rotating.
        if (!_pickNPlace.GripperRotating)
        {
            if (_rotateGripperRight.Value && !_prevRotateGripperRight)
            {
                _pickNPlace.RotateGripperRight();
            }

            if (_rotateGripperLeft.Value && !_prevRotateGripperLeft)
            {
                _pickNPlace.RotateGripperLeft();
            }
        }
        _prevRotateGripperRight = _rotateGripperRight.Value;
        _prevRotateGripperLeft = _rotateGripperLeft.Value;
    }

    public override bool Deserialize(XmlNode node, Version version)
    {
        bool ret = base.Deserialize(node, version);

        // Files saved before version 2.3.0 trigger FillRotateIO.
        if (version < new Version(2, 3, 0))
        {
            StartCoroutine(FillRotateIO());
        }

        return ret;
    }

    private IEnumerator FillRotateIO()
    {
        // Waits one frame, then calls GetFreeMemory on each rotation tag and names it "-".
        yield return null;
        _rotateArmRight.GetFreeMemory();
        _rotateArmRight.Name = "-";
        _rotateArmLeft.GetFreeMemory();
        _rotateArmLeft.Name = "-";
        _rotatingArm.GetFreeMemory();
        _rotatingArm.Name = "-";
        _rotateGripperRight.GetFreeMemory();
        _rotateGripperRight.Name = "-";
        _rotateGripperLeft.GetFreeMemory();
        _rotateGripperLeft.Name = "-";
        _rotatingGripper.GetFreeMemory();
        _rotatingGripper.Name = "-";
    }
    #endregion
}
