/*
 * Rotates every selected object about a pivot taken in Initialize from the selection center, so
 * Execute, Undo and Redo all turn about that same voxel. Undo applies VoxelUtils.InverseRotation
 * of the stored rotation.
 */
using UnityEngine;

/// <summary>
/// Commands are using command's pattern
/// Each method of the EditContext aggregates an inner command to perform actions.
/// </summary>
public class RotateCommand : Command
{
    private Rotation _rotation;
    private Vector3Int _rotationCenter;

    public RotateCommand(EditContext receiver, Rotation rotation) : base(receiver)
    {
        _rotation = rotation;
    }

    private void Rotate(Rotation rotation)
    {
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _receiver.SelectionList[i].Rotate(rotation, _rotationCenter);
        }
        // Bounds are refreshed once all objects have turned, then the rotation handler and
        // CheckUnregistered run once per call.
        _receiver.SelectionList.UpdateBounds();
        _receiver.RotationChangedHandler(rotation);
        _receiver.CheckUnregistered();
    }

    public override void Initialize()
    {
        _rotationCenter = _receiver.SelectionList.Center;
    }

    public override void Execute()
    {
        Rotate(_rotation);
        IsDone = true;
    }

    public override void Undo()
    {
        Rotate(VoxelUtils.InverseRotation(_rotation));
    }

    public override void Redo()
    {
        Rotate(_rotation);
    }

    public override string ToString()
    {
        return "[Rotate Command]";
    }
}
