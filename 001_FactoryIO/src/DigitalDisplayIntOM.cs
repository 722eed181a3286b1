/// <summary>
/// Reads one integer output from the controller and shows it in decimal on the sibling
/// DigitalDisplay. Awake registers the IO group, OnEnable sets the label and integer format, and
/// each Run frame copies the value to the display.
/// </summary>
public class DigitalDisplayIntOM : OperatingMode {

    private DigitalDisplay _display;
    private IntOutput      _value = new IntOutput("$C_DigitalDisplay_OM_Default_Value");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _display = GetComponent<DigitalDisplay>();
        CreateGroupIO("Default", anchor, _value);
    }

    protected override void OnEnable() {
        base.OnEnable();
        OnIONamesChanged();
        _display.SetFormatDataType(DigitalDisplay.FormatDataType.Integer);
    }

    private void Update() {
        if (mediator.Current != Contexts.Run)
            return;

        _display.IntInputValue = _value.Value;
    }

    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _display.LabelText = _value.Name;
    }

    #endregion

}
