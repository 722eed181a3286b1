/// <summary>
/// Stopper whose only addition is its own per-class instance counter.
/// </summary>
public class StopBlade : Stopper
{
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }
}
