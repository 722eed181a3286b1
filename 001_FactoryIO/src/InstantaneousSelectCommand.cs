/// <summary>
/// Selects at construction through the base Execute; its own Execute is empty, so later calls
/// change nothing.
/// </summary>
public class InstantaneousSelectCommand : SingleSelectCommand
{
    public InstantaneousSelectCommand(EditContext receiver, VoxelObject voxelObject, bool startTranslateCommand) : base(receiver, voxelObject, startTranslateCommand)
    {
        base.Execute();
    }

    public override void Execute()
    {
    }
    
    public override string ToString()
    {
        return "[Instantaneous Single Select Command]";
    }
}
