/// <summary>
/// Gives this curved conveyor type its own static instance-number sequence, shared by all
/// instances.
/// </summary>
public class CurvedBeltConveyor : CurvedConveyor
{
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get => s_instanceNumbers;
    }
}
