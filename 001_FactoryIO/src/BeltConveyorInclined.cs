/// <summary>
/// Gives this conveyor type its own static instance-number sequence, shared by all its instances.
/// </summary>
public class BeltConveyorInclined : BeltConveyor
{
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get => s_instanceNumbers;
    }
}
