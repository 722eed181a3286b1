/*
 * Operating mode that exposes the tank's level and flow readings as analog inputs and its fill and
 * discharge valve openings as analog outputs, all in the range 0 to 10, each grouped at its own
 * anchor.
 */
using UnityEngine;

public class TankAnalogue : OperatingMode
{
    private FloatInput _levelMeter = new FloatInput(0, 10, "$C_Tank_OM_Analog_T_LevelMeter_NAME");

    private FloatInput _flowMeter = new FloatInput(0, 10, "$C_Tank_OM_Analog_T_FlowMeter_NAME");

    private FloatOutput _fillValve = new FloatOutput(0, 10, "$C_Tank_OM_Analog_T_FillValve_NAME");

    private FloatOutput _dischargeValve = new FloatOutput(0, 10, "$C_Tank_OM_Analog_T_DischargeValve_NAME");

    TankComponentIO _tank;

    public Transform flowMeterAnchor;
    public Transform fillValveAnchor;
    public Transform dischargeValveAnchor;

    protected override void Awake()
    {
        base.Awake();

        _tank = GetComponent<TankComponentIO>();

        CreateGroupIO("LevelMeter", anchor, _levelMeter);
        CreateGroupIO("FlowMeter", flowMeterAnchor, _flowMeter);
        CreateGroupIO("FillValve", fillValveAnchor, _fillValve);
        CreateGroupIO("DischargeValve", dischargeValveAnchor, _dischargeValve);
    }

    private void Update()
    {
        // Readings are copied every frame, even outside the run context, while outputs below are
        // applied only during a run.
        _levelMeter.Value = _tank.capacitanceLevelMeter.value;
        _flowMeter.Value = _tank.bottomValve.flowMeterValue;

        if (mediator.Current != Contexts.Run) return;

        // A NaN output leaves the current valve opening unchanged.
        if (!float.IsNaN(_fillValve.Value)) _tank.topValve.opening = _fillValve.Value;
        if (!float.IsNaN(_dischargeValve.Value)) _tank.bottomValve.opening = _dischargeValve.Value;
    }
}
