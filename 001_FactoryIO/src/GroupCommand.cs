/*
 * Puts every selected object into one new group under a fresh Guid. Each object's previous group
 * key is remembered so Undo can restore the keys one by one, and Redo reapplies the same new key.
 */
using System;

public class GroupCommand : Command
{
    private VoxelObjectProxy[] _redoProxies;
    private Guid _redoGroup;
    private VoxelObjectProxy[] _undoProxies;
    private Guid[] _undoGroups;

    public GroupCommand(EditContext receiver) : base(receiver) { }

    public override void Initialize()
    {
        _undoProxies = _receiver.GetSelectionListProxies();
        _undoGroups = new Guid[_undoProxies.Length];

        for (int i = 0; i < _undoGroups.Length; ++i)
        {
            // Pairs SelectionList[i] with proxy i, so this relies on the proxies coming back in
            // selection order.
            _undoGroups[i] = _receiver.SelectionList[i].GroupKey;
        }

        _redoProxies = _undoProxies;
        _redoGroup = Guid.NewGuid();

        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_redoProxies), _redoGroup);

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_undoProxies), _undoGroups);
    }

    public override void Redo()
    {
        _receiver.ChangeVOGroup(_receiver.GetVoxelObjectFromProxy(_redoProxies), _redoGroup);
    }


    public override string ToString()
    {
        return "[Group Command]";
    }
}
