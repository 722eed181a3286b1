/*
 * Integer voxel-grid math. It turns a grid point by a quarter turn about a pivot, and maps a local
 * point into world space through an integer basis and a translation.
 */
using UnityEngine;

public static class Vector3IntExtensions
{
    public static Vector3Int Rotate(this in Vector3Int v, Rotation rotation, in Vector3Int pivot)
    {
        switch (rotation)
        {
            // Each case turns the offset from the pivot by 90 degrees in the plane of the other
            // two axes, e.g. ClockWiseY about (0,0,0) maps (1,0,0) to (0,0,-1).
            case Rotation.ClockWiseX:
                return new Vector3Int(
                    v.x,
                    pivot.y - (v.z - pivot.z),
                    pivot.z + (v.y - pivot.y)
                );

            case Rotation.ClockWiseY:
                return new Vector3Int(
                    pivot.x + (v.z - pivot.z),
                    v.y,
                    pivot.z - (v.x - pivot.x)
                );

            case Rotation.ClockWiseZ:
                return new Vector3Int(
                    pivot.x - (v.y - pivot.y),
                    pivot.y + (v.x - pivot.x),
                    v.z
                );

            case Rotation.CounterClockWiseX:
                return new Vector3Int(
                    v.x,
                    pivot.y + (v.z - pivot.z),
                    pivot.z - (v.y - pivot.y)
                );

            case Rotation.CounterClockWiseY:
                return new Vector3Int(
                    pivot.x - (v.z - pivot.z),
                    v.y,
                    pivot.z + (v.x - pivot.x)
                );

            case Rotation.CounterClockWiseZ:
                return new Vector3Int(
                    pivot.x + (v.y - pivot.y),
                    pivot.y - (v.x - pivot.x),
                    v.z
                );

            // Any other rotation value returns the point unchanged.
            default:
                return v;
        }
    }

    public static Vector3Int SetRotation(this in Vector3Int v, Vector3Int forward, Vector3Int up, Vector3Int right)
    {
        // Each local component scales one basis vector: x scales right, y scales up and z scales
        // forward. With the identity basis the point is unchanged.
        return right * v.x + up * v.y + forward * v.z;
    }

    public static Vector3Int Transform(this in Vector3Int v, Vector3Int forward, Vector3Int up, Vector3Int right, Vector3Int translation)
    {
        // Rotates into the basis first, then adds the translation, e.g. (1,0,0) with right
        // (0,0,-1) and translation (5,0,5) gives (5,0,4).
        return v.SetRotation(forward, up, right) + translation;
    }
}
