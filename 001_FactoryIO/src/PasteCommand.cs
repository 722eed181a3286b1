/*
 * Pastes the copied proxies as new objects with fresh Guids and gives each copied group one new
 * group key. It then selects the result and queues a translate command with ChainUndoRedo set.
 * Undo destroys the pasted objects and restores the previous selection. Redo recreates them from
 * the stored proxies with the same group keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PasteCommand : Command
{
    private VoxelObjectProxy[] _selectedBeforeProxies;
    private VoxelObjectProxy[] _pastedProxies;

    private Guid[] _pastedGroups;

    public PasteCommand(EditContext receiver) : base(receiver) { }

    public override void Execute()
    {
        // With nothing copied there is nothing to paste, so the command cancels.
        if (_receiver.CopyProxies == null || _receiver.CopyProxies.Length == 0)
        {
            ToCancel = true;
            return;
        }

        _selectedBeforeProxies = _receiver.GetSelectionListProxies();

        _receiver.ClearSelection();

        var proxies = _receiver.CopyProxies;
        var copyGroups = _receiver.CopyGroupKeys;
        _pastedProxies = new VoxelObjectProxy[proxies.Length];

        for (int i = 0; i < proxies.Length; ++i)
        {
            _pastedProxies[i] = new VoxelObjectProxy(proxies[i].PrefabName, System.Guid.NewGuid(), proxies[i].Position, proxies[i].Rotation, proxies[i].Forward, proxies[i].Up, proxies[i].Right, proxies[i].ComponentProxy);
            _pastedProxies[i].FineRotation = proxies[i].FineRotation;
            _pastedProxies[i].FinePosition = proxies[i].FinePosition;

            if (_pastedProxies[i].ComponentProxy != null && _pastedProxies[i].ComponentProxy.Points != null)
            {
                var list = _pastedProxies[i].ComponentProxy.Points;
                for (int j = 0, count = list.Count; j < count; ++j)
                {
                    list[j].KeepIdentity = false;
                }
            }
        }

        var createdVOs = _receiver.CreateVoxelObject(_pastedProxies);

        for (int i = 0, count = createdVOs.Length; i < count; ++i)
        {
            // Replaces each proxy with one read from its created object, relying on
            // CreateVoxelObject returning objects in proxy order; Redo rebuilds from these
            // proxies.
            _pastedProxies[i] = new VoxelObjectProxy(createdVOs[i]);
        }

        _pastedGroups = new Guid[_pastedProxies.Length];

        var anotherGuidDic = new Dictionary<Guid, Guid>();

        for (int i = 0; i < copyGroups.Length; ++i)
        {
            var newGroupKey = Guid.Empty;
            // Maps each distinct copied key to one new Guid and leaves empty keys empty, so copied
            // keys [A, A, empty, B] become [N1, N1, empty, N2]. copyGroups[i] belongs to proxy i,
            // so it must not be longer than the copied proxies.
            if (copyGroups[i] != Guid.Empty && !anotherGuidDic.TryGetValue(copyGroups[i], out newGroupKey))
            {
                anotherGuidDic[copyGroups[i]] = newGroupKey = Guid.NewGuid();
            }
            _pastedGroups[i] = newGroupKey;
        }

        _receiver.ChangeVOGroup(createdVOs, _pastedGroups);

        _receiver.Select(_pastedProxies);
        _receiver.CheckUnregistered();

        var command = new HorizontalTranslateSelectionCenterCommand(_receiver, false)
        {
            ChainUndoRedo = true,
        };

        _receiver.CommandHolder.AddCommand(command);

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.DestroyVoxelObject(_pastedProxies);
        _receiver.Select(_selectedBeforeProxies);
    }

    public override void Redo()
    {
        var createdVOs = _receiver.CreateVoxelObject(_pastedProxies);
        _receiver.ChangeVOGroup(createdVOs, _pastedGroups);
        _receiver.Select(_pastedProxies);
    }

    public override string ToString()
    {
        return "[Paste Command]";
    }
}
