/*
 * Drags the selection up and down with the mouse. Initialize picks the voxel under the cursor with
 * a BulletLite ray of up to 100 units against selectable objects, and cancels on a miss. Each
 * Execute projects the mouse onto a vertical plane through that voxel, keeps only the y change,
 * lets CanTranslateList shrink it and moves the selection. When the drag ends, the net move is
 * stored for Undo and Redo, or the command cancels if the move is zero.
 */
using UnityEngine;
using Input = UnityEngine.Input;
using FactoryIO.Scripting;

public class VerticalTranslateCommand : TranslateCommand
{
    protected Vector3Int pickedVoxel;
    protected Vector3Int initialPosition;
    protected Vector3Int amount;
    protected bool dragable;

    public VerticalTranslateCommand(EditContext receiver, bool dragable) : base(receiver)
    {
        this.dragable = dragable;
    }

    public override void Initialize()
    {
        BulletLite.BtClosestRayCallbackLazy rayResult;
        if (!BulletLite.RayCastLazy(_raycastCamera.ScreenPointToRay(Input.mousePosition), out rayResult, 100f,
            BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast))
        {
            ToCancel = true;
            return;
        }
        pickedVoxel = Voxel.GetVoxelFromPosition(rayResult.hitPoint);
        initialPosition = pickedVoxel;
        _cursorManager.SetCursor(CursorManager.Cursors.VerticalDrag, true);
    }

    public override void Execute()
    {
        Vector3 normal = _raycastCamera.transform.position - Voxel.GetVoxelCenter(pickedVoxel);
        // Dropping y keeps the plane vertical and facing the camera horizontally, even when the
        // camera looks down from above.
        normal.y = 0;
        normal.Normalize();
        Plane plane = new Plane(normal, Voxel.GetVoxelCenter(pickedVoxel));
        Ray r = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        Vector3Int amount = Vector3Int.zero;
        float f;
        if (plane.Raycast(r, out f))
        {
            amount = Voxel.GetVoxelFromPosition(r.origin + r.direction * f) - pickedVoxel;
            amount.x = amount.z = 0;
        }
        CanTranslateList(ref amount);

        if (amount != Vector3Int.zero)
        {
            // The picked voxel follows the selection, so the next frame's offset is measured from
            // the new height and the net move is pickedVoxel - initialPosition.
            pickedVoxel += amount;
            TranslateSelection(amount);
        }

        if (IsDoneVerification())
        {
            this.amount = (pickedVoxel - initialPosition);
            if (this.amount != Vector3Int.zero)
            {
                IsDone = true;
            }
            else
            {
                ToCancel = true;
            }
            _cursorManager.ReleaseCursor();
        }
    }

    protected override bool IsDoneVerification()
    {
        // A non-dragable drag ends on the frame button 0 is released; a dragable one ends on any
        // frame in which the button is not held.
        if (!dragable)
        {
            return cInput.GetMouseButtonUp(0);
        }
        else
        {
            return !cInput.GetMouseButton(0);
        }
    }

    public override void Undo()
    {
        TranslateSelection(-amount);
    }

    public override void Redo()
    {
        TranslateSelection(amount);
    }

    public override string ToString()
    {
        return "[Vertical Translate Command]";
    }
}
