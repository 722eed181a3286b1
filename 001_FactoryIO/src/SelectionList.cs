using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Selected objects plus their combined bounds and a voxel center; Add, Remove and Clear hide the
/// List versions so bounds and center are recomputed, but calls made through a
/// List&lt;VoxelObject&gt; reference skip that.
/// </summary>
public class SelectionList : List<VoxelObject>
{
    public Bounds Bounds { get; set; }
    public Vector3Int Center { get; private set; }
    /// <summary>
    /// Center with its y replaced by the voxel holding the bottom of the bounds, nudged up by a
    /// sixteenth so a bottom lying exactly on a voxel boundary resolves to the voxel above it.
    /// </summary>
    public Vector3Int LoweredCenter {
        get
        {
            var result = Center;
            var bounds = Bounds.min;
            bounds.y += 0.0625f;
            result.y = Voxel.GetVoxelFromPosition(bounds).y;
            return result;
        }
    }

    Bounds ComputeSelectionBounds()
    {
        // Compute min-max corners instead of using Encapsulate to avoid forcing a zero-size bounds
        // when the selected objects have zero component(s) in their size. This can happen when the user
        // selects a single object that has zero size in at least one dimension.
        if (Count == 0) return new Bounds(Vector3.zero, Vector3.zero);

        // Seeded with extreme values so the first object's corners always replace them.
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (var i = 0; i < Count; ++i)
        {
            min = Vector3.Min(min, this[i].Bounds.min);
            max = Vector3.Max(max, this[i].Bounds.max);
        }

        return new Bounds { min = min, max = max };
    }

    void UpdateBoundsAndCenter()
    {
        Bounds = ComputeSelectionBounds();
        // A single object keeps its own pivot; several objects use the voxel at the middle of
        // their combined bounds.
        Center = Count == 1 ? this[0].Pivot : Voxel.GetVoxelFromPosition(Bounds.center);
    }

    public void UpdateBounds()
    {
        Bounds = ComputeSelectionBounds();
    }

    new public void Add(VoxelObject vo)
    {
        base.Add(vo);
        UpdateBoundsAndCenter();

    }

    new public void Remove(VoxelObject vo)
    {
        base.Remove(vo);
        UpdateBoundsAndCenter();
    }

    new public void Clear()
    {
        base.Clear();
        UpdateBoundsAndCenter();
    }

    /// <summary>
    /// Shifts the center by whole voxels, but only refreshes bounds from the objects, so they must
    /// already have been moved.
    /// </summary>
    public void Translate(Vector3Int amount)
    {
        Center += amount;
        UpdateBounds();
    }

    /// <summary>
    /// Sets the center without touching bounds.
    /// </summary>
    public void MoveTo(Vector3Int position)
    {
        Center = position;
    }
}
