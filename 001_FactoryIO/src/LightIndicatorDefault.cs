/// <summary>
/// Drives the sibling LightIndicator from one bit output: every frame, in any context, On follows
/// the output's value. The output's name is copied to the indicator label on enable and on rename.
/// </summary>
public class LightIndicatorDefault : OperatingMode {

    private LightIndicator _lightIndicator;

    private BitOutput _lightUp = new BitOutput("$C_LigthIndicator_OM_Default_T_OnOff_NAME");

    #region Messages

    protected override void Awake() {
        base.Awake();
        _lightIndicator = GetComponent<LightIndicator>();
        CreateGroupIO("Default", anchor, _lightUp);
    }

    protected override void OnEnable() {
        base.OnEnable();
        OnIONamesChanged();
    }

    private void Update() {
        _lightIndicator.On = _lightUp.Value;
    }

    protected override void OnIONamesChanged() {
        base.OnIONamesChanged();
        _lightIndicator.LabelText = _lightUp.Name;
    }

    #endregion

}
