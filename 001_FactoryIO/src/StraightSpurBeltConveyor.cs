/// <summary>
/// Spur conveyor with its own instance numbering, separate from other conveyor types.
/// </summary>
public class StraightSpurBeltConveyor : BeltConveyor {

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
