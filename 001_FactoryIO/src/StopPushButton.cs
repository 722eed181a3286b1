/// <summary>
/// Normally closed push button: Awake marks it so operating modes invert its input, reading true
/// while released. It has its own instance numbering.
/// </summary>
public class StopPushButton : PushButton {

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Messages

    protected override void Awake() {
        base.Awake();
        IsNormallyClosed = true;
    }

    #endregion

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
