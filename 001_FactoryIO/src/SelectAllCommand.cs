/// <summary>
/// Selects every voxel object and keeps the previous selection's proxies for Undo. Redo rebuilds
/// the list from VoxelObjects at that time, so it includes objects added since Execute.
/// </summary>
public class SelectAllCommand : Command
{
    private VoxelObjectProxy[] _proxies;

    public SelectAllCommand(EditContext receiver) : base(receiver)
    {
    }

    public override void Execute()
    {
        _proxies = _receiver.GetSelectionListProxies();
        _receiver.Select(VoxelObjectProxy.GetProxies(_receiver.VoxelObjects.ToArray()));
        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.Select(_proxies);
    }

    public override void Redo()
    {
        _receiver.Select(VoxelObjectProxy.GetProxies(_receiver.VoxelObjects.ToArray()));
    }

    public override string ToString()
    {
        return "[Select All Command]";
    }
}
