/*
 * Duplicates the selection as an undoable step and queues a chained horizontal move of the copies.
 * Execute builds proxy copies with fresh keys and creates the objects, then snapshots them again.
 * It gives each original group one new group shared by its copies. Undo destroys the copies and
 * reselects the originals; Redo recreates them with the same keys and groups.
 */
using System;
using System.Collections.Generic;

public class DuplicateCommand : Command
{
    private VoxelObjectProxy[] _originalProxies;
    private VoxelObjectProxy[] _duplicateProxies;
    private Guid[] _duplicateGroups;
    private bool _dragable;

    public DuplicateCommand(EditContext receiver, bool dragable): base (receiver)
    {
        _dragable = dragable;
    }

    public override void Execute()
    {
        _originalProxies = _receiver.GetSelectionListProxies();
        _receiver.ClearSelection();

		_duplicateProxies = new VoxelObjectProxy[_originalProxies.Length];
		for (int i = 0; i < _originalProxies.Length; i++)
		{
			_duplicateProxies[i] = new VoxelObjectProxy(
				_originalProxies[i].PrefabName, 
				Guid.NewGuid(), 
				_originalProxies[i].Position, 
				_originalProxies[i].Rotation, 
				_originalProxies[i].Forward, 
				_originalProxies[i].Up, 
				_originalProxies[i].Right, 
				_originalProxies[i].ComponentProxy);
			_duplicateProxies[i].FineRotation = _originalProxies[i].FineRotation;
			_duplicateProxies[i].FinePosition = _originalProxies[i].FinePosition;

			if(_duplicateProxies[i].ComponentProxy?.Points != null)
			{
				List<PointIOProxy> proxies = _duplicateProxies[i].ComponentProxy.Points;
				for (int j = 0, points = proxies.Count; j < points; j++)
				{
					proxies[j].KeepIdentity = false;
				}
			}
		}

		//Apenas para pegar as keys e criar o novo grupo.
		var createdVOs = _receiver.CreateVoxelObject(_duplicateProxies);

		//Atualiza as proxies de duplicados.
		for (int i = 0, count = createdVOs.Length; i < count; i++)
		{
			// The proxies are rebuilt from the created objects, so Redo recreates exactly what now
			// exists rather than the template built before creation.
			_duplicateProxies[i] = new VoxelObjectProxy(createdVOs[i]);
		}

		//Repassa os grupos dos objetos dulicados
		_duplicateGroups = new Guid[_duplicateProxies.Length];
        Dictionary<Guid, Guid> grupoCorrespondente = new Dictionary<Guid, Guid>(); //relate the old group with the duplicate.

        for (int i = 0; i < _originalProxies.Length; i++)
        {
            // Groups are read from the live originals; index i must match createdVOs[i], so
            // CreateVoxelObject is expected to return objects in proxy order.
            Guid originalGroup = _receiver.GetVoxelObjectFromKey(_originalProxies[i].Key).GroupKey;
            Guid createdGroup = Guid.Empty;
            // Ungrouped originals keep Guid.Empty, and each distinct original group maps to one
            // new group. For example, originals in groups A, A and none give copies in N, N and
            // Empty.
            if(originalGroup != Guid.Empty && !grupoCorrespondente.TryGetValue(originalGroup, out createdGroup))
            {
                createdGroup = Guid.NewGuid();
                grupoCorrespondente[originalGroup] = createdGroup;
            }

            _duplicateGroups[i] = createdGroup;
        }

        _receiver.ChangeVOGroup(createdVOs, _duplicateGroups);
        _receiver.Select(_duplicateProxies);
        _receiver.CheckUnregistered();

        TranslateCommand trans = new HorizontalTranslateSelectionCenterCommand(_receiver, _dragable);
        // Chained so that one Undo of the move also undoes the duplication, and Redo of the
        // duplication also reapplies the move.
        trans.ChainUndoRedo = true;
        _receiver.CommandHolder.AddCommand(trans);

        IsDone = true;
    }

    public override void Undo()
    {
        _receiver.DestroyVoxelObject(_duplicateProxies);
        _receiver.Select(_originalProxies);
    }

    public override void Redo()
    {
        VoxelObject[] createdVOs = _receiver.CreateVoxelObject(_duplicateProxies);
        _receiver.ChangeVOGroup(createdVOs, _duplicateGroups);
        _receiver.Select(_duplicateProxies);
    }

    public override string ToString()
    {
        return "[Duplicate Command]";
    }
}
