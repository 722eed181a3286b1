/// <summary>
/// Belt conveyor whose instances all draw numbers from one sequence of their own.
/// </summary>
public class BeltConveyor6M : BeltConveyor
{
    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
} 
