/*
 * Analogue operating mode for a Pusher: a -10 to 10 output sets the board speed, and a 0 to 10
 * input reports its position.
 */
using UnityEngine;

public class PusherAnalogue : OperatingMode
{
    private Pusher _pusher;

    private FloatOutput _pushVoltage = new FloatOutput(-10, 10, "$C_Pusher_OM_Analogue_T_Voltage_NAME");
    private FloatInput _currentPos = new FloatInput(0, 10, "$C_Pusher_OM_Analogue_T_CurrentPosition_NAME");

    protected override void Awake()
    {
        base.Awake();
        _pusher = GetComponent<Pusher>();

        CreateGroupIO("Default", anchor, _pushVoltage, _currentPos);
    }

    void Update()
    {
        // For example, a position of 0.42 out of 0.84 reads 5. Values under 0.001, negatives
        // included, read 0. This runs before the run check, so it updates in every mode.
        float value = 10f * _pusher.CurrentPosition / _pusher.MaxPosition;
        if (value < 0.001f) value = 0;
        _currentPos.Value = value;

        if (mediator.Current != Contexts.Run) return;

        // NaN leaves the last speed in place. Otherwise 5 V with MaxSpeed 4 gives 2, and inputs
        // beyond plus or minus 10 are clamped first.
        if (!float.IsNaN(_pushVoltage.Value))
            _pusher.TargetSpeed = Mathf.Clamp(_pushVoltage.Value, -10, 10) * _pusher.MaxSpeed / 10;
    }
}
