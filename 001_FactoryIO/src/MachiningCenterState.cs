/// <summary>
/// Base for a state that runs Execute each step; Reset does nothing by default.
/// </summary>
public abstract class MachiningCenterState
{
    protected MachiningCenter machiningCenter;
    public abstract void Execute(float timeStep);

    public virtual void Reset() { }
}
