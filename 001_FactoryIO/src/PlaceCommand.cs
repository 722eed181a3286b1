/*
 * Creates a new voxel object from a prefab name at the point under the mouse. Initialize casts the
 * mouse ray against a horizontal plane at placement height and against the world's x and z limit
 * planes, and takes the nearest hit. It then creates and selects a proxy with a fresh Guid, lifts
 * the object to its own placement height and pushes it back inside the world. Finally it queues a
 * horizontal drag and finishes within Initialize. Undo destroys the object and restores the
 * earlier selection; Redo recreates the same proxy.
 */
using System;
using UnityEngine;
using Input = UnityEngine.Input;
using FactoryIO.Scripting;

public class PlaceCommand : TranslateCommand
{
    /// <summary>
    /// This is added to the pivot height in voxel units before the 0.125 scale; e.g. a floored
    /// object with PivotHeight 4 is placed at (4 + 0.25) * 0.125 = 0.53125.
    /// </summary>
    public const float HeightOffsetCoef = 0.25f;
    private VoxelObjectProxy[] _prevSelectedProxies;
    private VoxelObjectProxy _newProxy;
    private string _prefabName;
    private bool _dragable;

    private CameraManager _cameraManager;

    public PlaceCommand(EditContext receiver, string prefabName, bool dragable) : base(receiver)
    {
        _prefabName = prefabName;
        _dragable = dragable;
        _cameraManager = GameObject.FindWithTag("Scripting").GetComponent<CameraManager>();
    }

    public override void Initialize()
    {
        // Saved before Select replaces the selection, for Undo.
        _prevSelectedProxies = _receiver.GetSelectionListProxies();

        float height = GetPlacementHeightForSelection();

        Plane plane = new Plane(Vector3.up, Vector3.up * height);
        VoxelWorld world = _receiver.World;
        // These planes lie at the world's x and z limits, and each counts only when the ray starts
        // on its positive side. Because the smallest distance is kept, a ray that reaches a limit
        // before the floor plane stops there.
        Plane forwardPlane = new Plane(-Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(world.Dimensions.x, 0, 0)));
        Plane forwardPlane2 = new Plane(Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));
        Plane rightPlane = new Plane(-Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, world.Dimensions.z)));
        Plane rightPlane2 = new Plane(Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));

        float distance = float.MaxValue;
        Ray r = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        float f;
        if (plane.Raycast(r, out f))
        {
            distance = Mathf.Min(distance, f);
        }
        float fp;
        if (forwardPlane.GetSide(r.origin) && forwardPlane.Raycast(r, out fp))
        {
            distance = Mathf.Min(distance, fp);
        }
        float fp2;
        if (forwardPlane2.GetSide(r.origin) && forwardPlane2.Raycast(r, out fp2))
        {
            distance = Mathf.Min(distance, fp2);
        }
        float rp;
        if (rightPlane.GetSide(r.origin) && rightPlane.Raycast(r, out rp))
        {
            distance = Mathf.Min(distance, rp);
        }
        float rp2;
        if (rightPlane2.GetSide(r.origin) && rightPlane2.Raycast(r, out rp2))
        {
            distance = Mathf.Min(distance, rp2);
        }

        Vector3 position = r.GetPoint(distance);
        _newProxy = new VoxelObjectProxy(_prefabName, Guid.NewGuid(), Voxel.GetVoxelFromPosition(position));
        _receiver.CreateVoxelObject(_newProxy);
        _receiver.Select(_newProxy);

        // Recomputed because the new object is now the selection, so its own pivot height and
        // Floored constraint set the height.
        position.y = GetPlacementHeightForSelection();
        MoveToValidPosition(position);
    }

    private float GetPlacementHeightForSelection()
    {
        int h = 0;
        // If any selected object is Floored, the height stands alone; otherwise the camera
        // target's y is added to it.
        bool floored = false;
        for (var i = 0; i < _receiver.SelectionList.Count; i++)
        {
            h = Mathf.Max(h, _receiver.SelectionList[i].PivotHeight);
            floored = floored || _receiver.SelectionList[i].Constraints.IsSet(Constraint.Floored);
        }
        float height = (h + HeightOffsetCoef) * 0.125f;
        if (!floored)
        {
            height += _cameraManager.CurrentCameraModel.Target.y;
        }
        return height;
    }

    private void MoveToValidPosition(Vector3 position)
    {
        if (IsDone)
        {
            return;
        }

        MoveSelectionAndTransformTool(Voxel.GetVoxelFromPosition(position));

        Vector3Int outOfWorld = Vector3Int.zero;

        // Per axis, a non-negative OutOfWorld raises the running value to the largest seen and a
        // negative one lowers it; e.g. x values 1 then 3 give 3, and the selection is shifted by
        // -3 on x.
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            Vector3Int listOutOfWorld = _receiver.SelectionList[i].OutOfWorld;
            outOfWorld.x = (listOutOfWorld.x >= 0) ? Mathf.Max(outOfWorld.x, listOutOfWorld.x) : Mathf.Min(outOfWorld.x,
                listOutOfWorld.x);
            outOfWorld.y = (listOutOfWorld.y >= 0) ? Mathf.Max(outOfWorld.y, listOutOfWorld.y) : Mathf.Min(outOfWorld.y,
                listOutOfWorld.y);
            outOfWorld.z = (listOutOfWorld.z >= 0) ? Mathf.Max(outOfWorld.z, listOutOfWorld.z) : Mathf.Min(outOfWorld.z,
                listOutOfWorld.z);
        }
        TranslateSelection(-outOfWorld);

        //after translating, obj proxies might change case the group held (now as mirrors)
        _newProxy = _receiver.GetSelectionListProxies()[0]; 

        // ChainUndoRedo is set on the queued drag, and IsDone is set here so a second call returns
        // at the guard above.
        var command = new HorizontalTranslateSelectionCenterCommand(_receiver, _dragable);
        command.ChainUndoRedo = true;
        _receiver.CommandHolder.AddCommand(command);
        IsDone = true;
    }

    public override void Undo()
    {
        // _newProxy was refreshed after the clamp, so it names the object as it ended up.
        _receiver.DestroyVoxelObject(_newProxy);
        _receiver.Select(_prevSelectedProxies);
    }

    public override void Redo()
    {
        _receiver.CreateVoxelObject(_newProxy);
        _receiver.Select(_newProxy);
    }

    public override string ToString()
    {
        return "[Place Command]";
    }
}
