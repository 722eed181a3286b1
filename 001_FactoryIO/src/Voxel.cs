using UnityEngine;

/// <summary>
/// Represents the voxel world.
///
/// From the voxel grid point of view, point (0, 0, 0) represents the center of the voxel.
/// </summary>
public static class Voxel
{
    /// <summary>
    /// Side of a voxel.
    /// </summary>
    public const float Size = 0.125f;
    /// <summary>
    /// Half of Size, used to widen voxel centres out to voxel faces.
    /// </summary>
    public const float HalfSize = 0.0625f;

    /// <summary>
    /// The 24 axis-aligned orientations of a cube; rotations get snapped to the closest of them.
    /// </summary>
    private static Quaternion[] AllValidRotations =
    {
        Quaternion.Euler(0, 0, 0),
        Quaternion.Euler(0, 0, 90),
        Quaternion.Euler(0, 0, 180),
        Quaternion.Euler(0, 0, 270),
        Quaternion.Euler(90, 0, 0),
        Quaternion.Euler(90, 0, 90),
        Quaternion.Euler(90, 0, 180),
        Quaternion.Euler(90, 0, 270),
        Quaternion.Euler(270, 0, 0),
        Quaternion.Euler(270, 0, 90),
        Quaternion.Euler(270, 0, 180),
        Quaternion.Euler(270, 0, 270),
        Quaternion.Euler(0, 90, 0),
        Quaternion.Euler(0, 90, 90),
        Quaternion.Euler(0, 90, 180),
        Quaternion.Euler(0, 90, 270),
        Quaternion.Euler(0, 180, 0),
        Quaternion.Euler(0, 180, 90),
        Quaternion.Euler(0, 180, 180),
        Quaternion.Euler(0, 180, 270),
        Quaternion.Euler(0, 270, 0),
        Quaternion.Euler(0, 270, 90),
        Quaternion.Euler(0, 270, 180),
        Quaternion.Euler(0, 270, 270)
    };

    /// <summary>
    /// Calculate the voxel vertex on the voxel grid.
    /// </summary>
    /// <param name="v">voxel position</param>
    /// <returns>center of voxel vertices</returns>
    public static Vector3 GetVoxelCenter(Vector3Int v)
    {
        // Voxel (0,0,0) has its centre at (0.0625, 0.0625, 0.0625) in world units.
        return (v + 0.5f * Vector3.one) * Size;
    }

    /// <summary>
    /// Calculate the bounds for the voxel.
    /// </summary>
    /// <param name="position">voxel position</param>
    /// <returns>bounds for the voxel</returns>
    public static Bounds GetVoxelBounds(Vector3Int position)
    {
        return new Bounds(GetVoxelCenter(position), Vector3.one * Size);
    }

    /// <summary>
    /// Calculate the voxel position on the grid for a grid vertex point.
    /// </summary>
    /// <param name="position">The point from where voxel position is calculated.</param>
    /// <returns>the respective voxel position</returns>
    public static Vector3Int GetVoxelFromPosition(Vector3 position)
    {
        // Flooring means negative positions fall into negative voxels, so -0.01 gives -1 and not
        // 0.
        return Vector3Int.FloorToInt(position / Size);
    }

    public static Vector3 SnapToVoxel(Vector3 position)
    {
        return GetVoxelCenter(GetVoxelFromPosition(position));
    }

    public static Quaternion GetVoxelRotationFromQuaternion(Quaternion rotation)
    {
        var minDistance = float.MaxValue;
        var closestRotation = rotation;
        foreach (var validRotation in AllValidRotations)
        {
            // q and -q are the same rotation; squaring the dot product makes the measure treat
            // them alike.
            var distance = FastQuaternionDistance(rotation, validRotation);
            if (distance < minDistance)
            {
                closestRotation = validRotation;
                minDistance = distance;
            }
        }
        return closestRotation;
    }

    // Must return [0, 1]
    private static float FastQuaternionDistance(Quaternion q1, Quaternion q2)
    {
        var dot = Quaternion.Dot(q1, q2);
        // For unit quaternions dot*dot lies in [0,1], so the result is 0 for the same rotation and
        // 1 for opposite ones.
        return 1f - dot * dot;
    }
}
