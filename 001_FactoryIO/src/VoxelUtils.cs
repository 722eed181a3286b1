/*
 * Voxel-grid helpers: growing bounds to whole voxels, applying a quarter-turn about a world axis,
 * and pairing each quarter-turn with its opposite. Applying ComputeRotation with a rotation and
 * then with its InverseRotation returns the starting orientation.
 */
using UnityEngine;

public static class VoxelUtils {
    /// <summary>
    /// Snaps min and max with Voxel.SnapToVoxel, then pushes each outward by half a voxel on every
    /// axis; voxelSize 0.5 gives 0.25.
    /// </summary>
    public static Bounds AdjustBoundsToVoxelSize(Bounds bounds, float voxelSize) {
        Vector3 offset = Vector3.one * voxelSize * 0.5f;
        Vector3 min = Voxel.SnapToVoxel(bounds.min) - offset;
        Vector3 max = Voxel.SnapToVoxel(bounds.max) + offset;
        return new Bounds() { min = min, max = max };
    }

    public static Quaternion ComputeRotation(Rotation rotation, Quaternion orientation) {
        switch(rotation) {
            case Rotation.ClockWiseX:
                // Multiplying on the left applies the step after orientation, about the world axis
                // rather than the object's own.
                return Quaternion.Euler(90, 0, 0) * orientation;
            case Rotation.ClockWiseY:
                return Quaternion.Euler(0, 90, 0) * orientation;
            case Rotation.ClockWiseZ:
                return Quaternion.Euler(0, 0, 90) * orientation;
            case Rotation.CounterClockWiseX:
                return Quaternion.Euler(-90, 0, 0) * orientation;
            case Rotation.CounterClockWiseY:
                return Quaternion.Euler(0, -90, 0) * orientation;
            case Rotation.CounterClockWiseZ:
                return Quaternion.Euler(0, 0, -90) * orientation;
        }
        // None and any unlisted value leave orientation unchanged.
        return orientation;
    }

    public static Rotation InverseRotation(Rotation rotation) {
        switch(rotation) {
            case Rotation.ClockWiseX:
                return Rotation.CounterClockWiseX;
            case Rotation.ClockWiseY:
                return Rotation.CounterClockWiseY;
            case Rotation.ClockWiseZ:
                return Rotation.CounterClockWiseZ;
            case Rotation.CounterClockWiseX:
                return Rotation.ClockWiseX;
            case Rotation.CounterClockWiseY:
                return Rotation.ClockWiseY;
            case Rotation.CounterClockWiseZ:
                return Rotation.ClockWiseZ;
            default:
                return Rotation.None;
        }
    }
}
