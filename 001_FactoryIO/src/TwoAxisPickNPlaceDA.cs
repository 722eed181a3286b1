/*
 * Binds a two-axis pick-and-place to IO points in five groups. Each frame, in any context, Update
 * copies the machine's detection, positions and moving or rotating flags into the inputs. Only in
 * Run does it apply the outputs: suction from grab, picker and arm targets from the 0 to 10
 * voltages scaled to the machine's limits, and a rotation started on a rising edge of each rotate
 * output. Previous output values are captured on SwitchedToRun, so an output already held true at
 * start does not count as an edge. For files older than 2.3.0, Deserialize gives the rotate points
 * fresh memory one frame later.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

#region Class Documentation
/// <summary>
/// Decentralized Autonomous - Provides access to all the IO needed to control the Two Axis PickNPlace Component
/// </summary>
#endregion
public class TwoAxisPickNPlaceDA : OperatingMode 
{
	#region Variables

	#region Internal

	private TwoAxisPickNPlace _pickNPlace;

	#endregion

	#region From Inspector

	public Transform armAnchor;
	public Transform armRotateAnchor;
    public Transform gripperAnchor;
    public Transform gripperRotateAnchor;

	FloatOutput _pickerVoltage = new FloatOutput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_PickerVoltage_NAME");
	FloatOutput _armVoltage = new FloatOutput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_ArmVoltage_NAME");

	FloatInput _pickerDistance = new FloatInput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_PickerDistance_NAME");
	FloatInput _armDistance = new FloatInput(0, 10, "$C_TwoAxisPickNPlace_OM_Analog_T_ArmDistance_NAME");

	BitOutput _grab = new BitOutput("$C_TwoAxisPickNPlace_OM_Analog_T_Grab_NAME");
	BitInput _itemDetected = new BitInput("$C_TwoAxisPickNPlace_OM_Analog_T_ItemDetected_NAME");

	BitInput _movingVertically = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_MovingVertically_NAME");
	BitInput _movingHorizontally = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_MovingHorizontally_NAME");

	BitOutput _rotateArmRight = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateArmRight_NAME");
	BitOutput _rotateArmLeft = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateArmLeft_NAME");
	BitOutput _rotateGripperRight = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateGripperRight_NAME");
	BitOutput _rotateGripperLeft = new BitOutput("$C_TwoAxisPickNPlace_OM_Binary_T_RotateGripperLeft_NAME");
	BitInput _rotatingArm = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_RotatingArm_NAME");
	BitInput _rotatingGripper = new BitInput("$C_TwoAxisPickNPlace_OM_Binary_T_RotatingGripper_NAME");

	#endregion

	#endregion

	#region MonoBehaviour

	protected override void Awake() 
	{
		base.Awake();

		// Null if the component is of another type.
		_pickNPlace = component as TwoAxisPickNPlace;

		CreateGroupIO("Picker", anchor, new PointIO[] { _pickerVoltage, _pickerDistance, _movingVertically });
        CreateGroupIO("Arm", armAnchor, new PointIO[] { _armVoltage, _armDistance, _movingHorizontally });
		CreateGroupIO("Gripper", gripperAnchor, new PointIO[] { _grab, _itemDetected });
		CreateGroupIO("ArmRotate", armRotateAnchor, new PointIO[] { _rotateArmRight, _rotateArmLeft, _rotatingArm });
		CreateGroupIO("GripperRotate", gripperRotateAnchor, new PointIO[] { _rotateGripperRight, _rotateGripperLeft, _rotatingGripper });
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Subscribed while enabled. OnDisable checks the mediator first, since it may already be
		// destroyed.
		mediator.SwitchedToRun += OnSwitchToRun;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (mediator) mediator.SwitchedToRun -= OnSwitchToRun;
	}

	#endregion

	#region Events

	private bool _prevRotateArmRight;
	private bool _prevRotateArmLeft;
	private bool _prevRotateGripperRight;
	private bool _prevRotateGripperLeft;

	void OnSwitchToRun (ContextMediator mediator)
	{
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
		_movingHorizontally.Value = _pickNPlace.ArmMoving;
		_movingVertically.Value = _pickNPlace.PickerMoving;
		_rotatingArm.Value = _pickNPlace.RotorRotating;
		_rotatingGripper.Value = _pickNPlace.GripperRotating;

		if (mediator.Current != Contexts.Run) return;

		_pickNPlace.SuctionOn = _grab.Value;
		// DeNormalizedValue converts the voltage output into a position between the lower and
		// upper limit.
		_pickNPlace.PickerTargetPos = _pickerVoltage.DeNormalizedValue(_pickNPlace.PickerLowerLimit, _pickNPlace.PickerUpperLimit);
		_pickNPlace.ArmTargetPos = _armVoltage.DeNormalizedValue(_pickNPlace.ArmLowerLimit, _pickNPlace.ArmUpperLimit);

		// Edges that arrive while the arm is rotating are lost, since the previous values are
		// updated below either way.
		if (!_pickNPlace.RotorRotating)
		{
			// Example: with the previous value false and the output true, RotateRight is called
			// once. While the output stays true nothing more happens, and a new call needs it to
			// drop and rise again.
			if (_rotateArmRight.Value && !_prevRotateArmRight)
				_pickNPlace.RotateRight();

			if (_rotateArmLeft.Value && !_prevRotateArmLeft)
				_pickNPlace.RotateLeft();
		}

		_prevRotateArmRight = _rotateArmRight.Value;
		_prevRotateArmLeft = _rotateArmLeft.Value;

		// Same edge rule for the gripper; a right and a left edge in one frame call both methods.
		if (!_pickNPlace.GripperRotating)
		{
			if (_rotateGripperRight.Value && !_prevRotateGripperRight)
				_pickNPlace.RotateGripperRight();

			if (_rotateGripperLeft.Value && !_prevRotateGripperLeft)
				_pickNPlace.RotateGripperLeft();
		}

		_prevRotateGripperRight = _rotateGripperRight.Value;
		_prevRotateGripperLeft = _rotateGripperLeft.Value;
	}

	#endregion


	#region Deserialization

	/// <summary>
	/// Manual reflection
	/// </summary>
	public override bool Deserialize(XmlNode node, Version version)
	{
		// The base result is returned even when the rotate IO fill is scheduled.
		bool noErrors = base.Deserialize(node, version);

		if (version < new Version(2, 3, 0))
			StartCoroutine(FillRotateIO());

		return noErrors;
	}

	/// <summary>
	/// Allows to add IO after deserialization is completed so the internal index is correct. So, when the new
	/// IO is serialized is not in the XML. During deserialization the XML is mapped with the memory so we need
	/// to wait for after deserialization to add the new one. This way the IO is no mapped and we can recreate 
	/// the list.
	/// </summary>
	private IEnumerator FillRotateIO()
	{
		// Waits one frame so deserialization is finished before memory is claimed.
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
