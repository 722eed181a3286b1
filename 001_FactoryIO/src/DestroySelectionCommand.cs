/*
 * Deletes the current selection as an undoable step. Execute snapshots the selected objects and
 * their group keys before destroying them. Undo recreates the objects, restores their groups and
 * reselects them, and Redo destroys them again.
 */
using System;

/// <summary>
/// Command para destruir a seleção.
/// </summary>
public class DestroySelectionCommand: Command
{
    private VoxelObjectProxy[] _proxies;
    private Guid[] _groups;

    public DestroySelectionCommand(EditContext receiver) : base (receiver)
    {
    }

    public override void Execute()
    {
        _proxies = _receiver.GetSelectionListProxies();

        //Salva o estado dos grupos.
        _groups = _receiver.GetSelectionListGroups();

        _receiver.DestroyVoxelObject(_proxies);
        _receiver.ClearSelection();

        IsDone = true;
    }
    
    public override void Undo()
    {
        VoxelObject[] vos = _receiver.CreateVoxelObject(_proxies);
        
        // Groups are applied to the returned objects by index, so they must come back in the same
        // order as _proxies.
        _receiver.ChangeVOGroup(vos, _groups);
        _receiver.Select(_proxies);
    }
    
    public override void Redo()
    {
        _receiver.DestroyVoxelObject(_proxies);
        _receiver.ClearSelection();
    }

    public override string ToString()
    {
        return "[Destroy Command]";
    }
}
