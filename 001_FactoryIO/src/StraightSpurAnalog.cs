/*
 * Drives a BeltConveyor's target speed from a -10..10 V float output. If the conveyor has a gate,
 * an IsOpen bit input joins the same IO group and is refreshed every frame in any context. The
 * speed is updated only in Run.
 */
using UnityEngine;

public class StraightSpurAnalog : OperatingMode {

    private BeltConveyor _conveyor;

    private BitInput     _isOpen;
    private FloatOutput  _voltage = new FloatOutput(-10, 10, "$C_BeltConveyor_OM_Analogue_T_Voltage_NAME");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _conveyor = GetComponent<BeltConveyor>();
        var defaultGroup = CreateGroupIO("Default", anchor, _voltage);
        if (_conveyor.ConveyorGate != null) {
            _isOpen = new BitInput("$C_BeltConveyor_OM_SingleBinary_T_IsOpen_NAME");
            defaultGroup.Add(_isOpen);
        }
    }

    private void Update() {
        // The gate status is written before the Run check, so the controller sees it in Edit too.
        if (_conveyor.ConveyorGate != null) _isOpen.Value = _conveyor.ConveyorGate.IsOpen;
        if (mediator.Current != Contexts.Run) return;

        float positiveSpan = _conveyor.MaxSpeed - _conveyor.MinSpeed;
        float negativeSpan = _conveyor.MaxSpeed + _conveyor.MinSpeed;

        if (!float.IsNaN(_voltage.Value)) {
            // The voltage maps linearly, -10 V to MinSpeed and +10 V to MaxSpeed. E.g. with
            // MinSpeed 0 and MaxSpeed 2, 0 V gives (0 + 20) / 20 = 1. A NaN voltage leaves the
            // previous target speed unchanged.
            _conveyor.TargetSpeed = ((Mathf.Clamp(_voltage.Value, -10f, 10f) * positiveSpan) + (10f * negativeSpan)) / 20f;
        }
    }

    #endregion

}
