using UnityEngine;
using Input = UnityEngine.Input;
using FactoryIO.Scripting;

/// <summary>
/// This command is used to vertically move EditObjects on the screen.
/// </summary>
public class VerticalTranslateContextMenuCommand : VerticalTranslateCommand
{
    public VerticalTranslateContextMenuCommand(EditContext receiver, bool dragable) : base(receiver, dragable) { }

    public override void Initialize()
    {
        // -------------------------
        // Determine Picked Y Value
        // -------------------------

        // Center of selection
        Vector3 center = Voxel.GetVoxelCenter(_receiver.SelectionList.Center);

        // Find plane at selection center and normal to camera view direction but Y is kept 0
        Vector3 toCamera = _raycastCamera.transform.position - center;
        // Zeroing Y keeps the plane vertical, so vertical mouse motion maps to a change in height
        // rather than depth.
        toCamera.y = 0;
        toCamera.Normalize();

        // Cast ray from mouse and find intersection
        Ray ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(toCamera, center);
        float distance;
        // Raycast returns false when the ray is parallel to the plane or the plane lies behind the
        // ray origin.
        if (plane.Raycast(ray, out distance))
        {
            Vector3 hit = ray.origin + ray.direction * distance;
            pickedVoxel = Voxel.GetVoxelFromPosition(hit);
        }
        else
        {
            ToCancel = true; // If cannot intersect than we cancel
        }

        // The picked cell becomes the drag start point.
        initialPosition = pickedVoxel;
        _cursorManager.SetCursor(CursorManager.Cursors.VerticalDrag, true);
    }

    public override string ToString()
    {
        return "[Vertical Translate Option Wheel Command]";
    }

}
