/*
 * Draws selection feedback with Vectrosity lines: a box per selected object, one outer box around
 * the whole selection, boxes for unregistered objects, and a height arrow from the selection's
 * bottom down to the first surface below. The line points are rebuilt on the edit context's
 * SelectionChanged event. LateUpdate redraws the unregistered meshes every frame and refreshes the
 * height line and grid height. The inner and outer lines store points relative to the selection's
 * voxel center and are drawn through the transform tool's transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class SelectionBoundsDrawer : MonoBehaviour
{
    public Material boundsLinesMaterial;
    public Material heightLinesMaterial;
    public Mesh unregisteredMesh;
    public Material unregisteredMaterial;
    public Texture2D heightLinesTexture;
    public Texture2D heightLineStartCap;
    public Texture2D heightLineEndCap;
    public float boundsLineInThickness = 5;
    public float boundsLineOutThickness = 10;
    public float boundsLineOutInflate = 0.01f;
    public Color boundsInLineColor;
    public Color boundsOutLineColor;
    public Color heightLineColor;
    public Color unregisteredLineColor;
    public float heightLineThickness = 10;
    public float unregisteredLineThickness = 10;

    public float boundsLineInInflate;
    VectorLine _boundsInLine;
    VectorLine _boundsOutLine;
    VectorLine _heightLine;
    VectorLine _unregisteredLine;
    EditContext _context;

    /// <summary>
    /// Equals a length of 1/16 unit, below which the height arrow is hidden.
    /// </summary>
    const float HeightLineMinSqDist = 1f / 256f;
    /// <summary>
    /// Each line starts with two points, which lets the height line write to indices 0 and 1. The
    /// list constructor copies the array for each line.
    /// </summary>
    static readonly Vector3[] EmptyLinePoints = { Vector3.zero, Vector3.zero };

    void OnSelectionChanged(EditContext sender)
    {
        var voxelCenter = Voxel.GetVoxelCenter(_context.SelectionList.Center);

        // With an empty selection the old points are kept and the lines are only deactivated
        // below.
        if (_context.SelectionList.Count > 0)
        {
            _boundsInLine.points3.Clear();
            for (var i = 0; i < _context.SelectionList.Count; ++i)
            {
                var center = _context.SelectionList[i].Bounds.center - voxelCenter;
                var bounds = new Bounds(center, _context.SelectionList[i].Bounds.size);
                AddBoundsPoints(_boundsInLine.points3, bounds, boundsLineInInflate);
            }

            _boundsOutLine.points3.Clear();
            var outCenter = _context.SelectionList.Bounds.center - voxelCenter;
            var outBounds = new Bounds(outCenter, _context.SelectionList.Bounds.size);
            AddBoundsPoints(_boundsOutLine.points3, outBounds, boundsLineOutInflate);
        }

        if (_context.UnregisteredList.Count > 0)
        {
            _unregisteredLine.points3.Clear();
            for (var i = 0; i < _context.UnregisteredList.Count; ++i)
            {
                // Objects that are also selected are skipped here. This line has no drawTransform,
                // so its points stay in world space.
                if (!_context.SelectionList.Contains(_context.UnregisteredList[i]))
                {
                    AddBoundsPoints(_unregisteredLine.points3, _context.UnregisteredList[i].Bounds, boundsLineInInflate);
                }
            }
        }

        _boundsInLine.active = _boundsOutLine.active = _heightLine.active = _context.SelectionList.Count > 0;
        _unregisteredLine.active = _context.UnregisteredList.Count > 0;
    }

    void LateUpdate()
    {
        // Draw unregistered meshes:
        var voxelCenter = Voxel.GetVoxelCenter(_context.SelectionList.Center) - _context.TransformTool.position;
        for (var i = 0; i < _context.SelectionList.Count; ++i)
        {
            if (!_context.SelectionList[i].RegistrationAllowed)
            {
                var bounds = _context.SelectionList[i].Bounds;
                // The mesh is scaled up by the outer inflate fraction, so a size of 2 with 0.01
                // becomes 2.02. Unregistered-list meshes below use plain world bounds.
                var matrix = Matrix4x4.TRS((bounds.center - voxelCenter), Quaternion.identity, bounds.size * (1 + boundsLineOutInflate));
                Graphics.DrawMesh(unregisteredMesh, matrix, unregisteredMaterial, 0);
            }
        }

        for (var i = 0; i < _context.UnregisteredList.Count; ++i)
        {
            var bounds = _context.UnregisteredList[i].Bounds;
            var matrix = Matrix4x4.TRS(bounds.center, Quaternion.identity, bounds.size);
            Graphics.DrawMesh(unregisteredMesh, matrix, unregisteredMaterial, 0);
        }

        if (_context.SelectionList.Count > 0)
        {
            //draw height line at bottom of selection bounds
            var bounds = _context.SelectionList.Bounds;
            // Bottom center of the selection, shifted with the tool. The ray goes straight down up
            // to 100 units against all filters.
            var startPos = bounds.center - Vector3.up * (bounds.size.y * 0.5f) - voxelCenter;
            var ray = new Ray(startPos, -Vector3.up);

            BulletLite.BtClosestRayCallbackLazy rayCallback;
            if (BulletLite.RayCastLazy(ray, out rayCallback, 100f, BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups.RayCast))
            {
                // The arrow starts 0.01 below the bounds. On a miss the previous endpoints are
                // kept and only the length test runs.
                _heightLine.points3[0] = startPos - new Vector3(0, 0.01f, 0);
                _heightLine.points3[1] = rayCallback.hitPoint;
            }
            _heightLine.active = Vector3.SqrMagnitude(_heightLine.points3[0] - _heightLine.points3[1]) > HeightLineMinSqDist;
            // The grid follows the selection's bottom every frame, and this overrides the
            // activation set in OnSelectionChanged.
            _context.GridTool.SetHeight(startPos.y);
        }
    }

    void OnEnable()
    {
        _context = GameObject.FindWithTag("Scripting").GetComponent<EditContext>();
        _context.SelectionChanged += OnSelectionChanged;

        VectorLine.SetCamera3D(GameObject.Find("Main Camera").GetComponent<Camera>());
        // Registers the "Arrow" end cap that the height line uses.
        VectorLine.SetEndCap("Arrow", EndCap.Both, -1, heightLinesTexture, heightLineStartCap, heightLineEndCap);

        _boundsInLine = new VectorLine("Lines/Bounds In", new List<Vector3>(EmptyLinePoints), heightLinesTexture, boundsLineInThickness, LineType.Discrete, Joins.None)
        {
            material = boundsLinesMaterial,
            color = boundsInLineColor,
            textureScale = 1,
            drawTransform = _context.TransformTool.transform
        };
        _boundsOutLine = new VectorLine("Lines/Bounds Out", new List<Vector3>(EmptyLinePoints), heightLinesTexture, boundsLineOutThickness, LineType.Discrete, Joins.None)
        {
            material = boundsLinesMaterial,
            textureScale = 1,
            color = boundsOutLineColor,
            drawTransform = _context.TransformTool.transform
        };
        _unregisteredLine = new VectorLine("Lines/Unregistered", new List<Vector3>(EmptyLinePoints), heightLinesTexture, unregisteredLineThickness, LineType.Discrete, Joins.None)
        {
            material = boundsLinesMaterial,
            color = unregisteredLineColor,
            textureScale = 1,
        };

        // This line gets its own copy of heightLinesMaterial, while the other three share
        // boundsLinesMaterial.
        _heightLine = new VectorLine("Lines/Height", new List<Vector3>(EmptyLinePoints), heightLinesTexture, heightLineThickness, LineType.Discrete, Joins.None)
        {
            endCap = "Arrow",
            material = new Material(heightLinesMaterial),
            textureScale = 1,
            color = heightLineColor
        };

        // Vectrosity redraws these lines on its own each frame, so later code only edits points
        // and active flags.
        _boundsInLine.Draw3DAuto();
        _boundsOutLine.Draw3DAuto();
        _unregisteredLine.Draw3DAuto();
        _heightLine.Draw3DAuto();
    }

    void OnDisable()
    {
        if (_context != null)
        {
            // The null check covers a disable that comes before OnEnable has found the context.
            _context.SelectionChanged -= OnSelectionChanged;
        }
        VectorLine.Destroy(ref _boundsInLine);
        VectorLine.Destroy(ref _boundsOutLine);
        VectorLine.Destroy(ref _unregisteredLine);
        VectorLine.Destroy(ref _heightLine);
    }

    /// <summary>
    /// Adds one box as 24 points, which the Discrete line type draws as 12 segments: the top
    /// square, the bottom square and four vertical edges. Each half-extent grows by inflate. A list
    /// holding more than 32000 points takes no more boxes, which caps a list at 1334 boxes (32016
    /// points).
    /// </summary>
    void AddBoundsPoints(List<Vector3> list, Bounds bounds, float inflate)
    {
        if (list.Count > 32000)
            return;

        var c = bounds.center;
        var ext = bounds.extents + Vector3.one * inflate;
        var v1 = c - new Vector3(ext.x, -ext.y, ext.z);
        var v2 = c - new Vector3(-ext.x, -ext.y, ext.z);
        var v3 = c - new Vector3(-ext.x, -ext.y, -ext.z);
        var v4 = c - new Vector3(ext.x, -ext.y, -ext.z);
        var v5 = c - new Vector3(ext.x, ext.y, ext.z);
        var v6 = c - new Vector3(-ext.x, ext.y, ext.z);
        var v7 = c - new Vector3(-ext.x, ext.y, -ext.z);
        var v8 = c - new Vector3(ext.x, ext.y, -ext.z);

        list.Add(v1);
        list.Add(v2);
        list.Add(v2);
        list.Add(v3);
        list.Add(v3);
        list.Add(v4);
        list.Add(v4);
        list.Add(v1);

        list.Add(v5);
        list.Add(v6);
        list.Add(v6);
        list.Add(v7);
        list.Add(v7);
        list.Add(v8);
        list.Add(v8);
        list.Add(v5);

        list.Add(v1);
        list.Add(v5);

        list.Add(v2);
        list.Add(v6);

        list.Add(v3);
        list.Add(v7);

        list.Add(v4);
        list.Add(v8);
    }
}
