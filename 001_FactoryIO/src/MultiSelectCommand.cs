/*
 * Toggles the clicked object, or its whole group, in or out of the current selection. Execute
 * raycasts under the mouse and cancels on a miss or on a locked object. When the whole selection
 * is one group that contains the clicked object, the selection narrows to that object alone. Undo
 * reselects the earlier proxies and restores the tool position, selection center and bounds center
 * captured at construction. Redo reselects the computed list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiSelectCommand : Command
{
    private VoxelObjectProxy[] _redoProxies;
    private VoxelObjectProxy[] _undoProxies;
    private Camera _raycastCamera;
    private Vector3 _prvTransformToolPosition;
    private Vector3 _prvBoundsCenter;
    private Vector3Int _prvSelectionListCenter;

    public MultiSelectCommand(EditContext receiver) : base(receiver)
    {
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        // Captured before Execute changes the selection, so Undo can put these back.
        _prvTransformToolPosition = receiver.TransformTool.position;
        _prvBoundsCenter = receiver.SelectionList.Bounds.center;
        _prvSelectionListCenter = receiver.SelectionList.Center;
    }

    public override void Execute()
    {
        if (!BulletLite.RayCastLazy(_raycastCamera.ScreenPointToRay(Input.mousePosition), out var hitClosest, 100, BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast))
        {
            ToCancel = true;
            return;
        }

        var voSelected = hitClosest.BtRigidBody.ParentVoxelObject;

        // The implicit bool test also rejects a destroyed or missing object.
        if (!voSelected || voSelected.IsLocked)
        {
            ToCancel = true;
            return;
        }

        var voProxy = new VoxelObjectProxy(voSelected);
        List<VoxelObjectProxy> voProxies = new List<VoxelObjectProxy>();
        _undoProxies = _receiver.GetSelectionListProxies();

        if (_receiver.IsSelectionSameGroup() && _receiver.SelectionList[0].GroupKey == voSelected.GroupKey)
        {
            voProxies.Add(voProxy);
        }
        else
        {
            voProxies = new List<VoxelObjectProxy>(_undoProxies);
            // Removal goes through List.Remove, so it relies on proxies comparing equal to those
            // taken from the selection.
            if (_receiver.SelectionList.Contains(voSelected))
            {
                // An object in a group is removed together with every member listed for that
                // group.
                if (voSelected.GroupKey != System.Guid.Empty)
                {
                    var proxies = VoxelObjectProxy.GetProxies(_receiver.VOGroupDic[voSelected.GroupKey].ToArray());
                    for (int i = 0; i < proxies.Length; ++i)
                    {
                        voProxies.Remove(proxies[i]);
                    }
                }
                else
                {
                    voProxies.Remove(voProxy);
                }
            }
            else if (voSelected.GroupKey != System.Guid.Empty)
            {
                // Selecting an unselected grouped object adds every member of its group.
                var proxies = VoxelObjectProxy.GetProxies(_receiver.VOGroupDic[voSelected.GroupKey].ToArray());
                for (int i = 0; i < proxies.Length; ++i)
                {
                    voProxies.Add(proxies[i]);
                }
            }
            else
            {
                voProxies.Add(voProxy);
            }
        }

        _redoProxies = voProxies.ToArray();
        _receiver.Select(_redoProxies);

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.Select(_undoProxies, _prvTransformToolPosition, false);
        _receiver.SelectionList.MoveTo(_prvSelectionListCenter);
        // Keeps the current bounds size but restores the earlier center.
        _receiver.SelectionList.Bounds = new Bounds(_prvBoundsCenter, _receiver.SelectionList.Bounds.size);
        _receiver.FireOnSelectionChanged();
    }

    public override void Redo()
    {
        _receiver.Select(_redoProxies);
    }

    public override string ToString()
    {
        return "[MultiSelect Command]";
    }
}
