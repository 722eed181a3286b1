/*
 * Momentary-action mode: the button is pressed only while held. It reports that state as one bit
 * input and lights the button from one bit output.
 */
using UnityEngine.Assertions;

public class PushButtonMomentary : OperatingMode {

    private PushButton  _button;
    private BitInput    _input = new BitInput("$C_PushButton_OM_MomentaryAction_T_OnOff_NAME");
    private BitOutput   _light = new BitOutput("$C_PushButton_OM_MomentaryAction_T_Light_NAME");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _button = GetComponent<PushButton>();
        CreateGroupIO("Default", anchor, _input, _light);
    }

    protected override void OnEnable() {
        base.OnEnable();
        _button.AlternateMode = false;
        OnIONamesChanged();
    }

    private void Update() {
        // For normally closed buttons the input is inverted, so a released button reads true and a
        // held one false.
        _input.Value = _button.IsNormallyClosed ? !_button.IsPressed : _button.IsPressed;
        // The light follows the controller only in Run; otherwise LightButtonOn keeps its last
        // value.
        if (mediator.Current == Contexts.Run)
            _button.LightButtonOn = _light.Value;
    }

    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _button.LabelText = $"{_input.Name}";
    }

    #endregion

}
