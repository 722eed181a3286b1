/*
 * Operating mode for a Pusher that combines the analogue voltage and position signals with front
 * and back limit inputs, each in its own group.
 */
using UnityEngine;

public class PusherDA : OperatingMode
{
    private Pusher _pusher;

    private FloatOutput _pushVoltage = new FloatOutput(-10, 10, "$C_Pusher_OM_Analogue_T_Voltage_NAME");
    private FloatInput _currentPos = new FloatInput(0, 10, "$C_Pusher_OM_Analogue_T_CurrentPosition_NAME");
    private BitInput _frontLimit = new BitInput("$C_Pusher_OM_Monostable_T_FrontLimit_NAME"),
    _backLimit = new BitInput("$C_Pusher_OM_Monostable_T_BackLimit_NAME");

    public Transform frontAnchor;
    public Transform backAnchor;

    protected override void Awake()
    {
        base.Awake();
        _pusher = GetComponent<Pusher>();

        CreateGroupIO("Default", anchor, _pushVoltage, _currentPos);
        CreateGroupIO("Front", frontAnchor, _frontLimit);
        CreateGroupIO("Back", backAnchor, _backLimit);
    }

    void Update()
    {
        // Same scaling as the analogue mode: position over MaxPosition times 10, with values under
        // 0.001 read as 0.
        float value = 10f * _pusher.CurrentPosition / _pusher.MaxPosition;
        if (value < 0.001f) value = 0;
        _currentPos.Value = value;

		// Limits are mirrored before the run check, so they refresh outside run mode too.
		_frontLimit.Value = _pusher.FrontLimit;
        _backLimit.Value = _pusher.BackLimit;

        if (mediator.Current != Contexts.Run) return;

        // The clamped voltage times MaxSpeed/10 becomes the target; for example, -10 V gives full
        // speed back.
        _pusher.TargetSpeed = Mathf.Clamp(_pushVoltage.Value, -10, 10) * _pusher.MaxSpeed / 10;
    }
}
