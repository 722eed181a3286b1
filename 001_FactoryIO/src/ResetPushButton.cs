/// <summary>
/// Push button with its own instance numbering and no other behavior.
/// </summary>
public class ResetPushButton : PushButton {

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
