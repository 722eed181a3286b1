/*
 * Builds the column layout for LiquidHeightField from a mesh. It lays a square grid over the mesh
 * bounds, links every vertex lying within distanceThreshold of a column centre to that column, and
 * returns one LiquidColumnData per cell. The grid size and the number of columns with linked
 * vertices come back through the ref parameters.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiquidMeshBuilder
{
    public static LiquidColumnData[] Create(Mesh mesh, float gridSize, float height, float distanceThreshold,
        ref int countX, ref int countZ, ref int liquidColumnsCount)
    {
        var extents = mesh.bounds.extents;

        // The full width in cells plus three, e.g. extents.x = 1 with gridSize 0.125 gives 2 /
        // 0.125 + 3 = 19 columns.
        countX = Mathf.RoundToInt(extents.x * 2 / gridSize + 1 + 2);
        countZ = Mathf.RoundToInt(extents.z * 2 / gridSize + 1 + 2);

        liquidColumnsCount = 0;

        var columnsData = new LiquidColumnData[countX * countZ];

        var vertices = mesh.vertices;

        var total = 0;
        var localVertices = new List<int>();
        for (var countXIndex = 0; countXIndex < countX; countXIndex++)
        {
            for (var countZIndex = 0; countZIndex < countZ; countZIndex++)
            {
                // Column centres are measured from the mesh's local origin at (index + 0.5) *
                // gridSize and compared with mesh-local vertex positions.
                var columnPosition = new Vector3((countXIndex + 0.5f) * gridSize, height, (countZIndex + 0.5f) * gridSize);

                localVertices.Clear();

                for (var v = 0; v < vertices.Length; v++)
                {
                    var difference = columnPosition - vertices[v];
                    // The comparison is strict and uses squared lengths; a vertex close to several
                    // centres is linked to each of them.
                    if (difference.sqrMagnitude < (distanceThreshold * distanceThreshold))
                    {
                        localVertices.Add(v);
                    }
                }

                total += localVertices.Count;

                if (localVertices.Count > 0)
                {
                    liquidColumnsCount++;
                }

                // Stored row-major, though CreateColumns places entries by their X and Z fields
                // rather than by array order.
                columnsData[countXIndex * countZ + countZIndex] = new LiquidColumnData
                {
                    X = countXIndex,
                    Z = countZIndex,
                    Liquid = localVertices.Count > 0,
                    Vertices = localVertices.ToArray(),
                };
            }
        }

        Debug.Log($"LiquidMeshBuilder > Linked Vertices:{total}");
        return columnsData;
    }
}
