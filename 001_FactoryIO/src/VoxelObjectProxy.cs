/*
 * Holds a snapshot of one voxel object's placement: prefab name, key, pivot voxel, rotation, grid
 * axes, fine adjustments and component proxy. Equality and hashing use only Key, and CompareArray
 * applies that key equality pairwise across two arrays.
 */
using System;
using UnityEngine;

public class VoxelObjectProxy : IEquatable<VoxelObjectProxy>
{
    public VoxelObjectProxy(string prefabName, Guid key, Vector3Int position, Quaternion rotation, Vector3Int forward, Vector3Int up, Vector3Int right, ComponentIOProxy componentProxy)
    {
        PrefabName = prefabName;
        Key = key;
        Position = position;
        Rotation = rotation;
        Forward = forward;
        Up = up;
        Right = right;
        ComponentProxy = componentProxy;
    }

    /// <summary>
    /// Uses the same default axes that VoxelObject.Awake uses: forward (0,0,1), up and right, with
    /// identity rotation; fine values stay 0 and there is no component proxy.
    /// </summary>
    public VoxelObjectProxy(string prefabName, Guid key, Vector3Int position)
    {
        PrefabName = prefabName;
        Key = key;
        Position = position;
        Rotation = Quaternion.identity;
        Forward = new Vector3Int(0, 0, 1);
        Up = Vector3Int.up;
        Right = Vector3Int.right;
        ComponentProxy = null;
    }

    /// <summary>
    /// Position is the object's pivot voxel, and Rotation is read from the live transform.
    /// FinePosition comes out as 0 when the object has no PositionAdjuster.
    /// </summary>
    public VoxelObjectProxy(VoxelObject vo)
    {
        PrefabName = vo.PrefabName;
        Key = vo.Key;
        Position = vo.Pivot;
        Rotation = vo.gameObject.transform.rotation;
        FineRotation = vo.FineRotation;
        FinePosition = vo.FinePosition;
        Forward = vo.Forward;
        Up = vo.Up;
        Right = vo.Right;
        // Null if the object has no ComponentIO component.
        ComponentProxy = vo.ComponentIO != null ? vo.ComponentIO.GetProxy() : null;
    }

    /// <summary>
    /// Two proxies with the same Key are equal even if their position, rotation or prefab differ.
    /// </summary>
    public bool Equals(VoxelObjectProxy other) => Key.Equals(other.Key);
    public override int GetHashCode() => Key.GetHashCode();

    /// <summary>
    /// Builds one proxy per object, keeping the input order so CompareArray can match them by
    /// index.
    /// </summary>
    public static VoxelObjectProxy[] GetProxies(VoxelObject[] vo)
    {
        VoxelObjectProxy[] result = new VoxelObjectProxy[vo.Length];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = new VoxelObjectProxy(vo[i]);
        }

        return result;
    }

    /// <summary>
    /// Order matters: with keys [A,B] against [B,A], the first pair already differs and this
    /// returns false.
    /// </summary>
    public static bool CompareArray(VoxelObjectProxy[] a, VoxelObjectProxy[] b)
    {
        if (a.Length != b.Length)
        {
            return false;
        }

        for (int i = 0; i < a.Length; i++)
        {
            if (!a[i].Equals(b[i]))
            {
                return false;
            }
        }

        return true;
    }

    public string PrefabName { get; private set; }
    public Guid Key { get; private set; }
    public Vector3Int Position { get; private set; }
    public Quaternion Rotation { get; private set; }
    public float FineRotation { get; set; }
    public float FinePosition { get; set; }
    public Vector3Int Forward { get; private set; }
    public Vector3Int Up { get; private set; }
    public Vector3Int Right { get; private set; }
    /// <summary>
    /// Returns the ComponentIOProxy belonging to this VoxelObjectProxy if that exists, null otherwise.
    /// </summary>
    public ComponentIOProxy ComponentProxy { get; private set; }
}
