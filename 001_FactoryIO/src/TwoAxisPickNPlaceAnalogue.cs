/*
 * Analogue control mode for the pick-and-place: PLC float outputs set the picker and arm targets,
 * and float inputs report their positions on a 0 to 10 scale. Bit tags drive suction, item
 * detection and the two rotation axes. Update copies status to the inputs every frame but writes
 * commands only in Run. Rotation commands act on rising edges only and are ignored while that axis
 * is still rotating. The previous-value fields are seeded when Run starts, so tags already set at
 * that moment do not fire. Scene files older than 2.3.0 get their rotation tags filled in after
 * loading.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public class TwoAxisPickNPlaceAnalogue : OperatingMode 
{
    private FloatOutput _pickerVoltage = new FloatOutput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_PickerVoltage_NAME");
    private FloatOutput _armVoltage = new FloatOutput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_ArmVoltage_NAME");
    private FloatInput _pickerDistance = new FloatInput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_PickerDistance_NAME");
    private FloatInput _armDistance = new FloatInput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_ArmDistance_NAME");
    private BitOutput _grab = new BitOutput("$C_TwoAxisPickNPlace_OM_Analog_T_Grab_NAME");
    private BitInput _itemDetected = new BitInput("$C_TwoAxisPickNPlace_OM_Analog_T_ItemDetected_NAME");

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
        CreateGroupIO("Picker", anchor, _pickerVoltage, _pickerDistance);
        CreateGroupIO("Arm", armAnchor, _armVoltage, _armDistance);
        CreateGroupIO("Gripper", gripperAnchor, _grab, _itemDetected);
        CreateGroupIO("ArmRotate", armRotateAnchor, _rotateArmRight, _rotateArmLeft, _rotatingArm);
        CreateGroupIO("GripperRotate", gripperRotateAnchor,  _rotateGripperRight, _rotateGripperLeft, _rotatingGripper);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed while enabled and removed in OnDisable; the mediator check skips removal when
        // the mediator no longer exists.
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
        // Seeds the edge detectors with the current outputs.
        _prevRotateArmRight = _rotateArmRight.Value;
        _prevRotateArmLeft = _rotateArmLeft.Value;
        _prevRotateGripperRight = _rotateGripperRight.Value;
        _prevRotateGripperLeft = _rotateGripperLeft.Value;
    }

    private void Update()
    {
        _itemDetected.Value = _pickNPlace.ItemDetected;
        _pickerDistance.Value = _pickNPlace.PickerCurrentPosition;
        _armDistance.Value = _pickNPlace.ArmCurrentPosition;
        
        _rotatingArm.Value = _pickNPlace.RotorRotating;
        _rotatingGripper.Value = _pickNPlace.GripperRotating;

        // Status above is published in every context, but commands below are written only in Run.
        if (mediator.Current != Contexts.Run) return;

        
        _pickNPlace.SuctionOn = _grab.Value;
        // A NaN voltage leaves the previous target in place; otherwise DeNormalizedValue converts
        // the output using the lower and upper limits.
        if (!_pickerVoltage.Value.Equals(float.NaN))
            _pickNPlace.PickerTargetPos = _pickerVoltage.DeNormalizedValue(_pickNPlace.PickerLowerLimit,
                _pickNPlace.PickerUpperLimit);
        if (!_armVoltage.Value.Equals(float.NaN))
            _pickNPlace.ArmTargetPos = _armVoltage.DeNormalizedValue(_pickNPlace.ArmLowerLimit, _pickNPlace.ArmUpperLimit);

        // A rising edge rotates one step unless the rotor is still turning. An edge that arrives
        // during a rotation is lost, because the previous values are updated below either way.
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
