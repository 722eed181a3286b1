/*
 * Replaces the selection with the objects caught by a rectangle. The constructor drops members of
 * groups that are not wholly inside. It also records the transform tool position, bounds center
 * and selection center so Undo can restore the old layout.
 */
using FactoryIO.Scripting;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectSelectCommand : Command
{
    private VoxelObjectProxy[] _redoProxies;
    private VoxelObjectProxy[] _undoProxies;
    private Vector3 prvTransformToolPosition;
    private Vector3 prvBoundsCenter;
    private Vector3Int prvSelectionListCenter;

    public RectSelectCommand(EditContext receiver, VoxelObject[] voxelObjects) : base(receiver)
    {
        List<VoxelObject> voxelObjectsList = new List<VoxelObject>(voxelObjects);
        for (int i = 0; i < voxelObjects.Length; i++)
        {
            // Members are removed from the list being tested, so once one member of a group is
            // dropped, the rest fail the whole-group check too; e.g. two of a three-member group
            // in the rectangle are both dropped.
            if (voxelObjects[i].GroupKey != Guid.Empty && !receiver.VoxelListHasWholeGroup(voxelObjectsList, voxelObjects[i].GroupKey) && voxelObjectsList.Contains(voxelObjects[i]))
            {
                voxelObjectsList.Remove(voxelObjects[i]);
            }
        }
        _redoProxies = VoxelObjectProxy.GetProxies(voxelObjectsList.ToArray());

        prvTransformToolPosition = receiver.TransformTool.position;
        prvBoundsCenter = receiver.SelectionList.Bounds.center;
        prvSelectionListCenter = receiver.SelectionList.Center;
    }

    public override void Execute()
    {
        _undoProxies = _receiver.GetSelectionListProxies();
        _receiver.Select(_redoProxies);

        // Cancels when the selection was and stays empty, or when the new proxies match the old
        // ones.
        if ((_undoProxies.Length == 0 && _redoProxies.Length == 0) || VoxelObjectProxy.CompareArray(_undoProxies, _redoProxies))
        {
            ToCancel = true;
            return;
        }

        IsDone = true;
    }

    public override void Undo()
    {
        // After Select, the saved center and bounds center are put back with the current bounds
        // size, and the change event is fired explicitly.
        _receiver.Select(_undoProxies, prvTransformToolPosition, false);
        _receiver.SelectionList.MoveTo(prvSelectionListCenter);
        _receiver.SelectionList.Bounds = new Bounds(prvBoundsCenter, _receiver.SelectionList.Bounds.size);
        _receiver.FireOnSelectionChanged();
    }

    public override void Redo()
    {
        _receiver.Select(_redoProxies);
    }

    public override string ToString()
    {
        return "[Rect Select Command]";
    }
}
