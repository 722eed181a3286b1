/*
 * Selects a clicked object, or its whole group through VOGroupDic, keeping the previous selection
 * for Undo. Null or locked objects cancel. Clicking an object already in the selection queues a
 * HorizontalAndVerticalTranslateCommand and cancels, so no selection step is recorded. Otherwise
 * the same translate command is queued after selecting when _startTranslateCommand is set.
 */
using System;

public class SingleSelectCommand : Command
{
    protected VoxelObject _voxelObject;
    protected VoxelObjectProxy[] _redoProxies;
    protected VoxelObjectProxy[] _undoProxies;
    private bool _startTranslateCommand;

    public SingleSelectCommand(EditContext receiver, VoxelObject voxelObject, bool startTranslateCommand) : base(
        receiver)
    {
        _voxelObject = voxelObject;
        _startTranslateCommand = startTranslateCommand;
    }

    public override void Execute()
    {
        if (_voxelObject == null || _voxelObject.IsLocked)
        {
            ToCancel = true;
            return;
        }

        if (_receiver.SelectionList.Contains(_voxelObject))
        {
            _receiver.CommandHolder.AddCommand(new HorizontalAndVerticalTranslateCommand(_receiver, true));
            ToCancel = true;
            return;
        }

        if (_voxelObject.GroupKey != Guid.Empty)
        {
            // A proxy is built for each group member in VOGroupDic's list order.
            _redoProxies = new VoxelObjectProxy[_receiver.VOGroupDic[_voxelObject.GroupKey].Count];
            for (int i = 0; i < _redoProxies.Length; i++)
            {
                _redoProxies[i] = new VoxelObjectProxy(_receiver.VOGroupDic[_voxelObject.GroupKey][i]);
            }
        }
        else
        {
            _redoProxies = new VoxelObjectProxy[] {new VoxelObjectProxy(_voxelObject)};
        }

        _undoProxies = _receiver.GetSelectionListProxies();
        _receiver.Select(_redoProxies);

        if (_startTranslateCommand)
        {
            Command horizontalTranslateCommand = new HorizontalAndVerticalTranslateCommand(_receiver, true);
            _receiver.CommandHolder.AddCommand(horizontalTranslateCommand);
        }

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.Select(_undoProxies);
    }

    public override void Redo()
    {
        // _redoProxies is null only when Execute returned before building it.
        if (_redoProxies == null)
        {
            _receiver.ClearSelection();
        }
        else
        {
            _receiver.Select(_redoProxies);
        }
    }

    public override string ToString()
    {
        return "[Single Select Command]";
    }
}
