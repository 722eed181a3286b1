/// <summary>
/// Reads one float output, limited to minValue and maxValue, and shows it on the sibling
/// DigitalDisplay with two decimals. Both limits are read in Awake to build the output, so they
/// must be set before then. Each Run frame copies the value to the display.
/// </summary>
public class DigitalDisplayFloatOM : OperatingMode {

    private DigitalDisplay  _display;
    public float  minValue;
    public float  maxValue;
    private FloatOutput _value;

    #region Messages

    protected override void Awake() {
        base.Awake();
        _display = GetComponent<DigitalDisplay>();
        _value = new FloatOutput(minValue, maxValue, "$C_DigitalDisplay_OM_Default_Value");
        CreateGroupIO("Default", anchor, _value);
    }
    
    protected override void OnEnable() {
        base.OnEnable();
        OnIONamesChanged();
        _display.SetFormatDataType(DigitalDisplay.FormatDataType.Float);
    }
    
    private void Update() {
        if (mediator.Current != Contexts.Run)
            return;

        _display.FloatInputValue = _value.Value;
    }
    
    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _display.LabelText = _value.Name;
    }

    #endregion

}
