/*
 * Creates one object from a prefab name at a world position and rotation, snapped to the voxel
 * grid, and selects it; all of this happens in Initialize. Undo destroys that object and restores
 * the previous selection. Redo recreates it from the same proxy, Guid included.
 */
using UnityEngine;

public class PlaceAtPosCommand : Command
{
    private VoxelObjectProxy[] _prevSelectedProxies;
    private VoxelObjectProxy _newProxy;
    private readonly string _prefabName;
    private readonly Quaternion _rotation;
    private readonly Vector3 _position;

    public PlaceAtPosCommand(EditContext receiver, string prefabName, Vector3 position, Quaternion rotation) : base(receiver)
    {
        _prefabName = prefabName;
        _rotation = rotation;
        _position = position;
    }

    public override void Initialize()
    {
        _prevSelectedProxies = _receiver.GetSelectionListProxies();
        var voRotation = Voxel.GetVoxelRotationFromQuaternion(_rotation);

        // Rounds each rotated axis to whole numbers so float error does not reach the grid axes: a
        // result of (0.9999999, 0, 0.0000001) becomes (1, 0, 0).
        Vector3Int Rotate(Vector3Int vector)
        {
            var result = voRotation * vector;
            return new Vector3Int(Mathf.RoundToInt(result.x), Mathf.RoundToInt(result.y), Mathf.RoundToInt(result.z));
        }

        // The position is snapped to its voxel before the proxy is built.
        var pos = Voxel.GetVoxelFromPosition(_position);
        var forward = Rotate(new Vector3Int(0, 0, 1));
        var up = Rotate(Vector3Int.up);
        var right = Rotate(Vector3Int.right);

        _newProxy = new VoxelObjectProxy(_prefabName, System.Guid.NewGuid(), pos, voRotation, forward, up, right, null);

        _receiver.CreateVoxelObject(_newProxy);
        _receiver.Select(_newProxy);
        IsDone = true;
    }

    public override void Undo()
    {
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
        return $"[PlaceAtPos Command]";
    }

    private Vector3Int Rotate(Quaternion rotation, Vector3Int vector)
    {
        var result = rotation * vector;
        return new Vector3Int(Mathf.RoundToInt(result.x), Mathf.RoundToInt(result.y), Mathf.RoundToInt(result.z));
    }
}
