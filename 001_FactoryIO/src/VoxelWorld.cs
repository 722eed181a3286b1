using System.Collections;
using UnityEngine;

/// <summary>
/// The VoxelWorld holds information about the volume of occupation going on.
///
/// A VoxelObject can only be placed when its voxels are free.
/// </summary>
public class VoxelWorld : MonoBehaviour
{
    [SerializeField]
    private Vector3Int _dimensions = new Vector3Int(477, 72, 285);
    private BitArray _world = null;
    private bool _voxelsChanged = true;

    public bool debug = false;

    public Vector3Int Dimensions { get { return _dimensions; } }

    private void Awake()
    {
        _world = new BitArray(_dimensions.x * _dimensions.y * _dimensions.z);
    }

    /// <summary>
    /// Converts a 3D position from the world into a 1D index.
    /// </summary>
    private int IndexFor(in Vector3Int v)
    {
        // Row-major index with x varying fastest; for example (1,1,0) maps to 1 + 477 with the
        // default size.
        return v.x + v.y * _dimensions.x + v.z * _dimensions.x * _dimensions.y;
    }

    /// <summary>
    /// Gets whether a voxel is occupied by another voxel object.
    /// </summary>
    /// <param name="position">The voxel position</param>
    /// <returns>whether position is occupied by another voxel</returns>
    public bool IsOccupied(in Vector3Int position)
    {
        return _world[IndexFor(position)];
    }

    /// <summary>
    /// Checks if at least one of the positions is not free.
    /// </summary>
    /// <param name="positions">The array of voxels to check</param>
    public bool IsAnyOccupied(Vector3Int[] positions)
    {
        for (var i = 0; i < positions.Length; i++)
        {
            if (_world[IndexFor(positions[i])])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Occupies the voxels.
    /// </summary>
    public void Occupy(Vector3Int[] voxels)
    {
        foreach (var voxel in voxels)
        {
            // Cells are booleans with no owner count, so freeing one object's voxels also clears
            // any other claim on them.
            _world[IndexFor(voxel)] = true;
        }
        _voxelsChanged = true;
    }

    /// <summary>
    /// Frees the voxels.
    /// </summary>
    public void Free(Vector3Int[] voxels)
    {
        foreach (var voxel in voxels)
        {
            _world[IndexFor(voxel)] = false;
        }
        _voxelsChanged = true;
    }

    public bool Encompasses(in Vector3Int point)
    {
        return point.x >= 0 && point.x < _dimensions.x &&
               point.y >= 0 && point.y < _dimensions.y &&
               point.z >= 0 && point.z < _dimensions.z;
    }

    /// <summary>
    /// How far these positions go out of the world bounds (inclusive)?
    /// </summary>
    /// <param name="pos">the position to test</param>
    /// <returns>how many voxels it is outside of the world in each direction</returns>
    public Vector3Int DistanceTo(in Vector3Int pos)
    {
        return DistanceTo(pos, pos);
    }

    /// <summary>
    /// How far these positions go out of the world bounds (inclusive)?
    /// </summary>
    /// <param name="min">the min position to test</param>
    /// <param name="max">the max position to test</param>
    /// <returns>how many voxels it is outside of the world in each direction</returns>
    public Vector3Int DistanceTo(in Vector3Int min, in Vector3Int max)
    {
        var result = Vector3Int.zero;

        // The upper excess is counted from the last valid index; for example x = 478 with a width
        // of 477 gives 2.
        if (max.x >= _dimensions.x)
        {
            result.x = max.x - (_dimensions.x - 1);
        }

        if (max.y >= _dimensions.y)
        {
            result.y = max.y - (_dimensions.y - 1);
        }

        if (max.z >= _dimensions.z)
        {
            result.z = max.z - (_dimensions.z - 1);
        }

        // A negative min replaces any upper excess on the same axis, so an object spanning both
        // sides reports the negative amount.
        if (min.x < 0)
        {
            result.x = min.x;
        }

        if (min.y < 0)
        {
            result.y = min.y;
        }

        if (min.z < 0)
        {
            result.z = min.z;
        }

        return result;
    }

}
