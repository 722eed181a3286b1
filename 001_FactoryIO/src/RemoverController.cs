/*
 * Controller mode that exchanges item bitmasks with the Remover. Two int outputs select the parts
 * and bases to remove, where bit i means key i. Two int inputs report what is currently inside.
 * Remove is on when either selection is nonzero. Selections are pushed into the choices only when
 * they change. On switching to Run, the stored values are offset so the first Update applies them.
 */
using UnityEngine;
using System;
using BulletSharp;
using Object = UnityEngine.Object;

public class RemoverController : OperatingMode
{
    private IntOutput _partsToRemove = new IntOutput("$C_Remover_OM_Controller_T_Parts_NAME");
    private IntOutput _basesToRemove = new IntOutput("$C_Remover_OM_Controller_T_Bases_NAME");
    private IntInput _detectedParts = new IntInput("$C_Remover_OM_Controller_T_Detected_Parts_NAME");
    private IntInput _detectedBases = new IntInput("$C_Remover_OM_Controller_T_Detected_Bases_NAME");
    
    private Remover _remover;
    private int _prevPartsToRemove, _prevBasesToRemove;

    protected override void Awake()
    {
        base.Awake();

        _remover = component as Remover;
        mediator.SwitchedToRun += OnSwitchToRun;

        // The order here fixes the order of the points in the group.
        this.CreateGroupIO("Default", anchor, new PointIO[]
        {
            _basesToRemove,
            _partsToRemove,
            _detectedBases,
            _detectedParts
        });
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (mediator)
            mediator.SwitchedToRun -= OnSwitchToRun;
    }

    private void Update()
    {
        // This runs even in Edit, so the remover's color follows the masks.
        _remover.Remove = _partsToRemove.Value != 0 || _basesToRemove.Value != 0;

        if (mediator.Current == Contexts.Edit)
            return;

        // Only a changed mask rewrites the Used flags.
        if (_prevPartsToRemove != _partsToRemove.Value)
        {
            _prevPartsToRemove = _partsToRemove.Value;
            _remover.Choices.UpdateParts(_prevPartsToRemove);
        }

        if (_prevBasesToRemove != _basesToRemove.Value)
        {
            _prevBasesToRemove = _basesToRemove.Value;
            _remover.Choices.UpdateBases(_prevBasesToRemove);
        }

        // The detection masks are rebuilt from zero each frame.
        _detectedParts.Value = 0;
        _detectedBases.Value = 0;

        int i = 0;
        int c = _remover.Contents.Count;
        while (i < c)
        {
            var voxelObject = _remover.Contents[i].ParentVoxelObject;

            // A pallet's key goes into the base mask and any other item's key into the part mask.
            // The child's key is set in the same mask with the same keys. For example, keys
            // [A,B,C] with A and C inside give 5.
            bool isBase = voxelObject.ComponentIO is Transportables && (voxelObject.ComponentIO as Transportables).isPallet;
            int code = isBase ? _detectedBases.Value : _detectedParts.Value;
            var keys = isBase ? _remover.Choices.BaseKeys : _remover.Choices.PartKeys;
            ItemCode.Set(ref code, keys, voxelObject.ComponentIO.nameKey);
            
            if (voxelObject.ChildVoxelObject != null)
                ItemCode.Set(ref code, keys, voxelObject.ChildVoxelObject.ComponentIO.nameKey);

            if (isBase)
                _detectedBases.Value = code;
            else
                _detectedParts.Value = code;

            i++;
        }
    }

    private void OnSwitchToRun(ContextMediator mediator)
    {
        // Adding 1 guarantees a mismatch, so the next Update pushes the current masks.
        _prevPartsToRemove = _partsToRemove.Value + 1;
        _prevBasesToRemove = _basesToRemove.Value + 1;
    }

}
