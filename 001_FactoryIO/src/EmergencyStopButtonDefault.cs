/*
 * Exposes the emergency stop to the controller as one bit input and mirrors the input's name onto
 * the button label.
 */
using UnityEngine.Assertions;

public class EmergencyStopButtonDefault : OperatingMode {

    private EmergencyStopButton _button;
    private BitInput            _input = new BitInput("$C_PushButton_OM_AlternateAction_T_OnOff_NAME");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _button = GetComponent<EmergencyStopButton>();
        CreateGroupIO("Default", anchor, _input);
    }

    protected override void OnEnable() {
        base.OnEnable();
        OnIONamesChanged();
    }

    private void Update() {
        // Inverted so the controller reads true while the stop is released and false once it is
        // latched. The value is written in every context.
        _input.Value = !_button.Locked;
    }

    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _button.LabelText = _input.Name;
    }

    #endregion

}
