using UnityEngine;
using FactoryIO.Scripting;
using Microsoft.Scripting.Utils;


/// <summary>
/// Limits the base command's drag to the horizontal plane through the selection's lowered center.
/// </summary>
public class HorizontalTranslateSelectionCenterCommand : HorizontalAndVerticalTranslateCommand
{
    public HorizontalTranslateSelectionCenterCommand(EditContext receiver, bool dragable) : base(receiver, dragable)
    { }

    public override void Initialize()
    {
        VoxelWorld world = _receiver.World;

        // Define axial dragging planes based on the world dimensions
        _rightPlane = new Plane(-Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(world.Dimensions.x, 0, 0)));
        // Each boundary plane's normal points into the world. The left and right pair bound x
        // between voxel 0 and Dimensions.x, and the backward and forward pair bound z the same
        // way.
        _leftPlane = new Plane(Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));
        _forwardPlane = new Plane(-Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, world.Dimensions.z)));
        _backwardPlane = new Plane(Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));

        // For translating use the lowest center for maintaining the drag position of the initial click
        // while still usng the center for overall rotations
        _pickedVoxel = _receiver.SelectionList.LoweredCenter;

        // Define a horizontal dragging plane through the picked voxel
        _horizontalPlane = new Plane(Vector3.up, Voxel.GetVoxelCenter(_pickedVoxel));

        // Record the position of the initial center
        _initialPosition = _pickedVoxel;

        // Set the cursor
        _cursorManager.SetCursor(CursorManager.Cursors.HorizontalDrag, true);
    }

    public override string ToString()
    {
        return "[Horizontal and Vertical Translate Selection Center Command]";
    }
}
