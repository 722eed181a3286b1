/*
 * Maps a palletizer's command bits to its target speeds and positions, and copies its status flags
 * back to status bits. Awake registers every bit with an anchor transform. Update refreshes the
 * status bits every frame and writes the command values only in the Run context. The elevator
 * either goes straight to a limit or moves 0.125 per rising edge of its up or down command, with
 * edge detectors that are primed on each switch to Run.
 */
using BulletSharp;
using System;
using UnityEngine;

public class PalletizerDoubleBinary : OperatingMode
{
	BitOutput _movePusher = new BitOutput("$C_Palletizer_OM_Default_T_Pusher_NAME");
	BitOutput _moveElevator = new BitOutput("$C_Palletizer_OM_Default_T_ElevatorUp_NAME");
	BitOutput _moveElevatorToLimit = new BitOutput("$C_Palletizer_OM_Default_T_ElevatorMoveToLimit_NAME");
	BitOutput _reverseElevator = new BitOutput("$C_Palletizer_OM_Default_T_ElevatorDown_NAME");
	BitOutput _clamp = new BitOutput("$C_Palletizer_OM_Default_T_Clamp_NAME");
	BitOutput _openStripperPlate = new BitOutput("$C_Palletizer_OM_Default_T_StripperPlateOpen_NAME");
	BitOutput _moveBelt = new BitOutput("$C_Palletizer_OM_Default_T_RollBelt_NAME");
	BitOutput _reverseBelt = new BitOutput("$C_Palletizer_OM_Default_T_ReverseBelt_NAME");
	BitOutput _moveChain = new BitOutput("$C_Palletizer_OM_Default_T_RollChain_NAME");
	BitOutput _reverseChain = new BitOutput("$C_Palletizer_OM_Default_T_ReverseChain_NAME");
	BitOutput _turn = new BitOutput("$C_Palletizer_OM_Default_T_Turn_NAME");

	BitInput _stripperPlateOpened = new BitInput("$C_Palletizer_OM_Default_T_StripperPlateLimit_NAME");
	BitInput _elevatorFrontSensor = new BitInput("$C_Palletizer_OM_Default_T_ElevatorFrontLimit_NAME");
	BitInput _elevatorBackSensor = new BitInput("$C_Palletizer_OM_Default_T_ElevatorBackLimit_NAME");
	BitInput _elevatorMoving = new BitInput("$C_Palletizer_OM_Default_T_ElevatorMoving_NAME");
	BitInput _pusherLimit = new BitInput("$C_Palletizer_OM_Default_T_PusherLimit_NAME");
	BitInput _clamped = new BitInput("$C_Palletizer_OM_Default_T_Clamped_NAME");

	/// <summary>
	/// Edge detectors for the elevator up and down commands; their CLK result decides when MoveY
	/// takes a step.
	/// </summary>
	RTRIG _ypRT = new RTRIG();
	RTRIG _ynRT = new RTRIG();

	Palletizer _palletizer;

	public Transform anchorMovePusher;
	public Transform anchorMoveElevator;
	public Transform anchorMoveElevatorToLimit;
	public Transform anchorReverseElevator;
	public Transform anchorClamp;
	public Transform anchorOpenStripperPlate;
	public Transform anchorMoveBelt;
	public Transform anchorReverseBelt;
	public Transform anchorMoveChain;
	public Transform anchorReverseChain;
	public Transform anchorStripperPlateOpened;
	public Transform anchorElevatorFrontSensor;
	public Transform anchorElevatorBackSensor;
	public Transform anchorElevatorMoving;
	public Transform anchorPusherLimit;
	public Transform anchorClamped;
	public Transform anchorTurn;

	/// <summary>
	/// Requires a Palletizer component on the same object, since every later call reads or writes
	/// through it.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_palletizer = GetComponent<Palletizer>();

		CreateGroupIO("turn", anchorTurn, _turn);
		CreateGroupIO("movePusher", anchorMovePusher, _movePusher);
		CreateGroupIO("moveElevator", anchorMoveElevator, _moveElevator);
		CreateGroupIO("moveElevatorToLimit", anchorMoveElevatorToLimit, _moveElevatorToLimit);
		CreateGroupIO("reverseElevator", anchorReverseElevator, _reverseElevator);
		CreateGroupIO("clamp", anchorClamp, _clamp);
		CreateGroupIO("openStripperPlate", anchorOpenStripperPlate, _openStripperPlate);
		CreateGroupIO("moveBelt", anchorMoveBelt, _moveBelt);
		CreateGroupIO("reverseBelt", anchorReverseBelt, _reverseBelt);
		CreateGroupIO("moveChain", anchorMoveChain, _moveChain);
		CreateGroupIO("reverseChain", anchorReverseChain, _reverseChain);

		CreateGroupIO("stripperPlateOpened", anchorStripperPlateOpened, _stripperPlateOpened);
		CreateGroupIO("elevatorFrontSensor", anchorElevatorFrontSensor, _elevatorFrontSensor);
		CreateGroupIO("elevatorBackSensor", anchorElevatorBackSensor, _elevatorBackSensor);
		CreateGroupIO("elevatorMoving", anchorElevatorMoving, _elevatorMoving);
		CreateGroupIO("pusherLimit", anchorPusherLimit, _pusherLimit);
		CreateGroupIO("clamped", anchorClamped, _clamped);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		mediator.SwitchedToRun += OnSwitchToRun;

	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Unity object truthiness: the handler is removed only when the mediator still exists.
		if (mediator)
			mediator.SwitchedToRun -= OnSwitchToRun;
	}

	private void OnSwitchToRun(ContextMediator mediator)
	{
		// Clocking the triggers with the current command levels brings their state up to date, so
		// a command already on at the switch is not taken as a fresh edge.
		_ypRT.CLK(_moveElevator.Value);
		_ynRT.CLK(_reverseElevator.Value);
	}

	/// <summary>
	/// Shifts the target by val and keeps it within the slider limits; for example, 0.9 + 0.125
	/// with an upper limit of 1.0 gives 1.0.
	/// </summary>
	private void MoveY(float val)
	{
		_palletizer.ElevatorTargetPos += val;
		_palletizer.ElevatorTargetPos = Mathf.Clamp(_palletizer.ElevatorTargetPos, _palletizer.ElevatorLowerLimit, _palletizer.ElevatorUpperLimit);
	}

	private void Update()
	{
		// Status bits are updated in every context; only the commands below wait for Run.
		_stripperPlateOpened.Value = _palletizer.StripperPlateLimit;
		_elevatorBackSensor.Value = _palletizer.ElevatorBackSensor;
		_elevatorFrontSensor.Value = _palletizer.ElevatorFrontSensor;
		_elevatorMoving.Value = _palletizer.ElevatorMoving;
		_clamped.Value = _palletizer.Clamped;
		_pusherLimit.Value = _palletizer.PusherLimit;

		if (mediator.Current != Contexts.Run)
			return;

		// There is no stop state for the turner or pusher: a false bit drives them in reverse
		// rather than holding them still.
		_palletizer.TurnerTargetSpeed = _turn.Value ? 1f : -1f;
		_palletizer.PusherTargetSpeed = _palletizer.PusherBarDefaultSpeed * (_movePusher.Value ? 1f : -1f);

		// In limit mode, when up and down are both on or both off the target is left as it is. The
		// triggers are still clocked, so leaving limit mode with a command held does not produce a
		// step.
		if (_moveElevatorToLimit.Value)
		{
			if (_moveElevator.Value && !_reverseElevator.Value)
				_palletizer.ElevatorTargetPos = _palletizer.ElevatorUpperLimit;
			if (!_moveElevator.Value && _reverseElevator.Value)
				_palletizer.ElevatorTargetPos = _palletizer.ElevatorLowerLimit;

			_ypRT.CLK(_moveElevator.Value);
			_ynRT.CLK(_reverseElevator.Value);
		}
		else
		{
			if (_ypRT.CLK(_moveElevator.Value))
				MoveY(0.125f);
			if (_ynRT.CLK(_reverseElevator.Value))
				MoveY(-0.125f);
		}

		_palletizer.StripperPlateTargetPos = _openStripperPlate.Value ? _palletizer.StripperPlateUpperLimit : _palletizer.StripperPlateLowerLimit;
		_palletizer.ClampersTargetSpeed = _palletizer.ClampBarsDefaultSpeed * (_clamp.Value ? 1f : -1f);
		// XOR: belt or chain runs only when exactly one of its forward and reverse bits is set,
		// and stops when both or neither are.
		_palletizer.BeltTargetSpeed = _moveBelt.Value ^ _reverseBelt.Value ? _palletizer.BeltDefaultSpeed * (_moveBelt.Value ? 1f : -1f) : 0f;
		_palletizer.ChainTargetSpeed = _moveChain.Value ^ _reverseChain.Value ? _palletizer.ChainDefaultSpeed * (_moveChain.Value ? 1f : -1f) : 0f;
	}
}
