/*
 * Ungroups the selection in Initialize by setting every selected object's group key to Guid.Empty,
 * so the command is complete before Execute. Each object's previous key is kept at the same index
 * as its proxy, which lets Undo hand the per-object keys back to ChangeVOGroup.
 */
using System;

public class UngroupCommand : Command
{
    private VoxelObjectProxy[] _redoProxies;
    private VoxelObjectProxy[] _undoProxies;
    private Guid[] _undoGroups;

    public UngroupCommand(EditContext receiver) : base(receiver)
    {
    }

    public override void Initialize()
    {
        _undoProxies = _receiver.GetSelectionListProxies();
        _undoGroups = new Guid[_undoProxies.Length];
        for (int i = 0; i < _undoGroups.Length; i++)
        {
            _undoGroups[i] = _receiver.SelectionList[i].GroupKey;
        }
        _redoProxies = _undoProxies;
        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_redoProxies), Guid.Empty);

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_undoProxies), _undoGroups);
    }

    public override void Redo()
    {
        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_redoProxies), Guid.Empty);
    }

    public override string ToString()
    {
        return "[Group Command]";
    }
}
