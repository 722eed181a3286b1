/*
 * Turns the potentiometer's -90..90 degree position into a float input for the controller, ranging
 * from minValue to maxValue. OnEnable pushes resetPosition to the knob and forces a reset, so the
 * chosen start position takes effect.
 */
using UnityEngine.Assertions;

public class PotentiometerBaseOM : OperatingMode {

    private Potentiometer _potentiometer;

    public Potentiometer.PositionMode resetPosition;

    public float minValue = -10;
    public float maxValue = 10;
    private FloatInput _value;
    private float _voltageValue;

    #region Messages

    protected override void Awake() {
        base.Awake();
        _potentiometer = GetComponent<Potentiometer>();
        // minValue and maxValue are read here, so changes after Awake do not alter the input's
        // range.
        _value = new FloatInput(minValue, maxValue, "$C_Potentiometer_OM_-10to10V_T_SetValue_NAME");
        CreateGroupIO("Default", anchor, _value);
    }

    protected override void OnEnable() {
        base.OnEnable();
        _potentiometer.ResetPositionMode = resetPosition;
        _potentiometer.ForceReset();
        OnIONamesChanged();
    }

    private void Update() {
        // Passes the knob reading, its -90..90 range and the min..max output range to
        // LinearizedValue.
        if (mediator.Current == Contexts.Run)
            _voltageValue = DriverUtils.LinearizedValue(_potentiometer.Value, -90.0f, 90.0f, minValue, maxValue);

        // Outside Run the last computed value, 0 at first, is still written each frame, so the
        // controller input holds steady.
        _value.Value = _voltageValue;
    }

    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _potentiometer.LabelText = _value.Name;
    }

    #endregion

}
