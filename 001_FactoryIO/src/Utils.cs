/*
 * Static helpers for Unity scene geometry: collecting mesh transforms and their combined world
 * bounds, building point arrays that trace a bounds box, building and testing view-frustum planes,
 * mapping a value to a color ramp, and drawing debug lines. GetTransformBounds and
 * GetTransformsWithMesh each seed a private recursive walk that visits the root and then every
 * child depth first, using HasMeshRendererAndMeshFilter to decide which nodes count.
 * CalculateFrustumPlanes produces the planes that PointInsidePlanes tests. The point-array
 * builders only return points; none of the methods keep state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Utils {
    //Return the total bouding bounds of the model (renderer)
    public static Bounds GetTransformBounds(Transform root) {
        Bounds totalBounds = new Bounds(Vector3.zero, Vector3.zero);
        // Min and max start at opposite float extremes rather than as a zero box at the origin, so
        // the origin is not merged into the union of renderer bounds.
        totalBounds.min = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
        totalBounds.max = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
        return CalculateTransformBoundingVolume(root, totalBounds);
    }

    /// <summary>
    /// Only components on this transform count, not on its children, which is why the recursive
    /// walks call it once per node.
    /// </summary>
    public static bool HasMeshRendererAndMeshFilter(Transform transform) {
        MeshRenderer renderer = transform.GetComponent<MeshRenderer>();
        MeshFilter filter = transform.GetComponent<MeshFilter>();
        return (renderer != null && filter != null);
    }

    //Obtain the transforms that have mesh renderers and mesh filters.
    public static List<Transform> GetTransformsWithMesh(Transform root) {
        List<Transform> transformList = new List<Transform>();
        // Filled in depth-first preorder: a qualifying root comes first, then each child's subtree
        // in sibling order.
        CalculateTransformsWithMesh(root, ref transformList);
        return transformList;
    }

    /// <summary>
    /// Re-expresses input in the given basis by summing x times right, y times up and z times
    /// forward; nothing is normalized. Example: input (1,0,2), right (0,0,1), up (0,1,0), forward
    /// (-1,0,0) gives (0,0,1) + (-2,0,0) = (-2,0,1).
    /// </summary>
    public static Vector3 RotateVector3(Vector3 input, Vector3 forward, Vector3 up, Vector3 right) {
        Vector3 result;
        Vector3 rotateForward = Vector3.zero;
        Vector3 rotateUp = Vector3.zero;
        Vector3 rotateRight = Vector3.zero;
        rotateForward.x = input.z * forward.x;
        rotateForward.y = input.z * forward.y;
        rotateForward.z = input.z * forward.z;
        rotateUp.x = input.y * up.x;
        rotateUp.y = input.y * up.y;
        rotateUp.z = input.y * up.z;
        rotateRight.x = input.x * right.x;
        rotateRight.y = input.x * right.y;
        rotateRight.z = input.x * right.z;
        result = rotateForward + rotateUp + rotateRight;
        return result;
    }

    /// <summary>
    /// Clamps val into the range, then maps it onto a blue, cyan, green, yellow, red ramp of four
    /// equal quarters. The result starts white, so each branch writes only the channels that change
    /// and the untouched one stays 1.
    /// </summary>
    public static Color GetColor(float val, float minVal, float maxVal) {
        Color result = Color.white;

        if(val < minVal) {
            val = minVal;
        }
        if(val > maxVal) {
            val = maxVal;
        }

        float range = maxVal - minVal;

        // Green rises from 0 to 1 with blue at 1; for 0..100 and val 10, g = 4 * 10 / 100 = 0.4.
        if(val < minVal + 0.25f * range) {
            result.r = 0.0f;
            result.g = 4.0f * (val - minVal) / range;
        }
        else if(val < minVal + 0.5 * range) {
            result.r = 0.0f;
            result.b = 1.0f + 4.0f * (minVal + 0.25f * range - val) / range;
        }
        else if(val < minVal + 0.75f * range) {
            // Red rises from 0 to 1 with green at 1, going from green to yellow.
            result.r = 4.0f * (val - minVal - 0.5f * range) / range;
            result.b = 0.0f;
        }
        else {
            // Red stays 1 and green falls to 0 at maxVal, ending at pure red.
            result.g = 1.0f + 4.0f * (minVal + 0.75f * range - val) / range;
            result.b = 0.0f;
        }
        return result;
    }

    /// <summary>
    /// Draws the twelve box edges and a small cross at the center. Each corner is center minus a
    /// signed extents vector, so a plus sign in that vector picks the minimum side of the axis.
    /// Debug.DrawLine without a duration lasts one frame, so call this every frame.
    /// </summary>
    public static void DrawBounds(Bounds bounds, Color color) {
        //Draw upper lines
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y, -bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y, +bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y, +bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y, +bounds.extents.z), color);

        //Draw lower lines
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, -bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, +bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, +bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, +bounds.extents.z), color);

        //Draw upper to lower lines
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, +bounds.extents.y, -bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(-bounds.extents.x, -bounds.extents.y, +bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, +bounds.extents.y, +bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, +bounds.extents.y, -bounds.extents.z), color);
        Debug.DrawLine(bounds.center - new Vector3(+bounds.extents.x, -bounds.extents.y, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, +bounds.extents.y, +bounds.extents.z), color);

        //Draw the center of the mesh
        Debug.DrawLine(bounds.center - new Vector3(0.01f, 0.0f, 0.0f), bounds.center + new Vector3(0.01f, 0.0f, 0.0f), color);
        Debug.DrawLine(bounds.center - new Vector3(0.0f, 0.01f, 0.0f), bounds.center + new Vector3(0.0f, 0.01f, 0.0f), color);
        Debug.DrawLine(bounds.center - new Vector3(0.0f, 0.0f, 0.01f), bounds.center + new Vector3(0.0f, 0.0f, 0.01f), color);
    }

    /// <summary>
    /// Three axis-aligned segments, each 2 * size long, centered on the point.
    /// </summary>
    public static void DrawVertex(Vector3 vertex, Color color, float size) {
        Debug.DrawLine(vertex - new Vector3(size, 0.0f, 0.0f), vertex + new Vector3(size, 0.0f, 0.0f), color);
        Debug.DrawLine(vertex - new Vector3(0.0f, size, 0.0f), vertex + new Vector3(0.0f, size, 0.0f), color);
        Debug.DrawLine(vertex - new Vector3(0.0f, 0.0f, size), vertex + new Vector3(0.0f, 0.0f, size), color);
    }

    /// <summary>
    /// Marks the world-space centroid of each triangle; needs a MeshFilter on this transform.
    /// </summary>
    public static void DrawMeshTrianglesCenters(Transform transform, Color color, float size) {
        MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
        for(int i = 0; i < meshFilter.mesh.triangles.Length; i++) {
            // The two i++ here plus the loop step advance i by three: one pass reads indices 0, 1,
            // 2 and the next starts at 3.
            Vector3 vertex1 = transform.TransformPoint(meshFilter.mesh.vertices[meshFilter.mesh.triangles[i++]]);
            Vector3 vertex2 = transform.TransformPoint(meshFilter.mesh.vertices[meshFilter.mesh.triangles[i++]]);
            Vector3 vertex3 = transform.TransformPoint(meshFilter.mesh.vertices[meshFilter.mesh.triangles[i]]);
            DrawVertex((vertex1 + vertex2 + vertex3) / 3.0f, color, size);
        }
    }

    /// <summary>
    /// Returns a closed five-point strip at the center's height, the fifth point repeating the
    /// first; only x and z are inflated. Example: center (0,1,0), extents (1,1,2), inflate 0.5
    /// gives a first point of (1.5,1,2.5).
    /// </summary>
    public static Vector3[] GetGroundLines(Bounds bounds, float inflate) {
        bounds.extents += new Vector3(inflate, 0.0f, inflate);
        return new Vector3[] { bounds.center - new Vector3(-bounds.extents.x, 0.0f, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, 0.0f, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, 0.0f, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, 0.0f, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, 0.0f, -bounds.extents.z)
        };
    }

    //Make an array of path points of the poits from the bounds of a model with a determinated height offset
    public static Vector3[] GetBoundsBottomLines(Bounds bounds, float inflate, float offsetY) {
        // Same strip as GetGroundLines but at y = center.y - extents.y + offsetY; center y 2,
        // extents y 1, offset 0.1 gives 1.1.
        bounds.extents += new Vector3(inflate, 0.0f, inflate);
        return new Vector3[] { bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y - offsetY, +bounds.extents.z),
            bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z),
            bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z)
        };
    }

    //Make an array of path points of the poits from the bounds of a model with a determinated height offset
    public static Vector3[] GetBoundsBottomLinesDiscrete(Bounds bounds, float inflate, float offsetY) {
        // Same rectangle as GetBoundsBottomLines, but as four separate segments 0-1, 2-3, 4-5 and
        // 6-7, so shared corners appear twice.
        bounds.extents += new Vector3(inflate, 0.0f, inflate);
        Vector3[] points = new Vector3[8];
        points[0] = bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z);
        points[1] = bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, +bounds.extents.z);
        points[2] = points[1];
        points[3] = bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y - offsetY, +bounds.extents.z);
        points[4] = points[3];
        points[5] = bounds.center - new Vector3(+bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z);
        points[6] = points[5];
        points[7] = bounds.center - new Vector3(-bounds.extents.x, bounds.extents.y - offsetY, -bounds.extents.z);
        return points;
    }
    
    //This function is made to describe a path in a scene from the corners of the bounds of a object
    //Make an array of vectors containing the points that describe the path
    public static Vector3[] GetBoundsCornerLinesPoints(Bounds bounds, float length, float inflate) {
        bounds.extents += new Vector3(inflate, inflate, inflate);

        // Eight corners, three axes, two endpoints: 48 points read as pairs, the even index being
        // the corner.
        Vector3[] points = new Vector3[48];
        for(int i = 0; i < points.Length; i++) {
            points[i] = Vector3.zero;
        }
        Vector3[] boundCorners = GetBoundsCorners(bounds);

        //Distance to draw the lines that form the corners
        Vector3 lineLengthX = Vector3.right * length;
        Vector3 lineLengthY = Vector3.up * length;
        Vector3 lineLengthZ = Vector3.forward * length;

        // Every tick points into the box: axes where the corner sits at min add length, axes at
        // max subtract it. With min (0,0,0) and length 0.2 the ticks end at (0.2,0,0), (0,0.2,0),
        // (0,0,0.2).
        points[0] = boundCorners[0];
        points[1] = boundCorners[0] + lineLengthX;
        points[2] = boundCorners[0];
        points[3] = boundCorners[0] + lineLengthY;
        points[4] = boundCorners[0];
        points[5] = boundCorners[0] + lineLengthZ;

        points[6] = boundCorners[1];
        points[7] = boundCorners[1] - lineLengthX;
        points[8] = boundCorners[1];
        points[9] = boundCorners[1] - lineLengthY;
        points[10] = boundCorners[1];
        points[11] = boundCorners[1] - lineLengthZ;

        points[12] = boundCorners[2];
        points[13] = boundCorners[2] + lineLengthX;
        points[14] = boundCorners[2];
        points[15] = boundCorners[2] + lineLengthY;
        points[16] = boundCorners[2];
        points[17] = boundCorners[2] - lineLengthZ;

        points[18] = boundCorners[3];
        points[19] = boundCorners[3] + lineLengthX;
        points[20] = boundCorners[3];
        points[21] = boundCorners[3] - lineLengthY;
        points[22] = boundCorners[3];
        points[23] = boundCorners[3] + lineLengthZ;

        points[24] = boundCorners[4];
        points[25] = boundCorners[4] - lineLengthX;
        points[26] = boundCorners[4];
        points[27] = boundCorners[4] + lineLengthY;
        points[28] = boundCorners[4];
        points[29] = boundCorners[4] + lineLengthZ;

        points[30] = boundCorners[5];
        points[31] = boundCorners[5] + lineLengthX;
        points[32] = boundCorners[5];
        points[33] = boundCorners[5] - lineLengthY;
        points[34] = boundCorners[5];
        points[35] = boundCorners[5] - lineLengthZ;

        points[36] = boundCorners[6];
        points[37] = boundCorners[6] - lineLengthX;
        points[38] = boundCorners[6];
        points[39] = boundCorners[6] + lineLengthY;
        points[40] = boundCorners[6];
        points[41] = boundCorners[6] - lineLengthZ;

        points[42] = boundCorners[7];
        points[43] = boundCorners[7] - lineLengthX;
        points[44] = boundCorners[7];
        points[45] = boundCorners[7] - lineLengthY;
        points[46] = boundCorners[7];
        points[47] = boundCorners[7] + lineLengthZ;

        return points;
    }
    //Get the corners of bounds
    public static Vector3[] GetBoundsCorners(Bounds bounds) {
        // Index 0 is min, 1 is max, 2 to 4 raise z, y, x of min to max, and 5 to 7 raise y and z,
        // x and z, x and y; GetBoundsCornerLinesPoints depends on this order.
        Vector3[] corners = new Vector3[8];

        corners[0] = bounds.min;
        corners[1] = bounds.max;
        corners[2] = new Vector3(corners[0].x, corners[0].y, corners[1].z);
        corners[3] = new Vector3(corners[0].x, corners[1].y, corners[0].z);
        corners[4] = new Vector3(corners[1].x, corners[0].y, corners[0].z);
        corners[5] = new Vector3(corners[0].x, corners[1].y, corners[1].z);
        corners[6] = new Vector3(corners[1].x, corners[0].y, corners[1].z);
        corners[7] = new Vector3(corners[1].x, corners[1].y, corners[0].z);
        return corners;
    }

    /// <summary>
    /// Builds the near, far and four side planes of a perspective view; fov is the vertical angle
    /// in degrees and the width is height times viewRatio.
    /// </summary>
    public static Plane[] CalculateFrustumPlanes(Vector3 position, Vector3 forward, Vector3 up, float fov, float viewRatio, float nearDistance, float farDistance) {
        Plane[] planes = new Plane[6];
        // pi / 180, converting degrees to radians.
        float fovRadians = 0.017453292f * fov;
        // With up (0,1,0) and forward (0,0,1) this gives (1,0,0).
        Vector3 right = Vector3.Cross(up, forward);
        Vector3 nearPlaneCenter = position + forward * nearDistance;
        Vector3 farPlaneCenter = position + forward * farDistance;
        // Example: fov 60 and nearDistance 1 give 2 * tan(30 degrees), about 1.155; viewRatio 16/9
        // gives a width of about 2.05.
        float nearHeight = 2.0f * Mathf.Tan(fovRadians / 2.0f) * nearDistance;
        float farHeight = 2.0f * Mathf.Tan(fovRadians / 2.0f) * farDistance;
        float nearWidth = nearHeight * viewRatio;
        float farWidth = farHeight * viewRatio;
        Vector3 farTopLeft = farPlaneCenter + up * (farHeight * 0.5f) - right * (farWidth * 0.5f);
        Vector3 farTopRight = farPlaneCenter + up * (farHeight * 0.5f) + right * (farWidth * 0.5f);
        Vector3 farBottomLeft = farPlaneCenter - up * (farHeight * 0.5f) - right * (farWidth * 0.5f);
        Vector3 farBottomRight = farPlaneCenter - up * (farHeight * 0.5f) + right * (farWidth * 0.5f);
        Vector3 nearTopLeft = nearPlaneCenter + up * (nearHeight * 0.5f) - right * (nearWidth * 0.5f);
        Vector3 nearTopRight = nearPlaneCenter + up * (nearHeight * 0.5f) + right * (nearWidth * 0.5f);
        Vector3 nearBottomLeft = nearPlaneCenter - up * (nearHeight * 0.5f) - right * (nearWidth * 0.5f);
        Vector3 nearBottomRight = nearPlaneCenter - up * (nearHeight * 0.5f) + right * (nearWidth * 0.5f);
        planes[0] = new Plane(forward, nearPlaneCenter);
        planes[1] = new Plane(-forward, farPlaneCenter);
        Vector3 a = farTopLeft;
        Vector3 b = farBottomLeft;
        Vector3 c = nearBottomLeft;
        // The normal follows the winding of the three points, so swapping two of them flips the
        // plane; here it points toward +right, into the frustum.
        planes[2] = new Plane(a, b, c);
        a = farBottomRight;
        b = farTopRight;
        c = nearTopRight;
        planes[3] = new Plane(a, b, c);
        a = farTopRight;
        b = farTopLeft;
        c = nearTopLeft;
        planes[4] = new Plane(a, b, c);
        a = farBottomLeft;
        b = farBottomRight;
        c = nearBottomRight;
        planes[5] = new Plane(a, b, c);
        return planes;
    }

    /// <summary>
    /// Fails at the first negative distance; a point on a plane counts as inside and an empty array
    /// returns true.
    /// </summary>
    public static bool PointInsidePlanes(Plane[] planes, Vector3 point) {
        for(int i = 0; i < planes.Length; i++) {
            var distance = planes[i].GetDistanceToPoint(point);
            if(distance < 0.0f) {
                return false;
            }
        }
        return true;
    }

    //Return the total bouding bounds of the model (renderer)
    private static Bounds CalculateTransformBoundingVolume(Transform root, Bounds bounds) {
        // Only this node's activeSelf is checked and the recursion runs anyway, so an active child
        // under an inactive parent still counts. MeshRenderer.bounds is world space.
        if(HasMeshRendererAndMeshFilter(root) && root.gameObject.activeSelf) {
            Bounds renderBounds = root.GetComponent<MeshRenderer>().bounds;
            bounds.Encapsulate(renderBounds);
        }
        // Bounds is a struct, so each call's grown copy must be reassigned.
        foreach(Transform child in root) {
            if(child.transform != null) {
                bounds = CalculateTransformBoundingVolume(child, bounds);
            }
        }
        return bounds;
    }
    //Calculate the transforms that have mesh renderers and mesh filters.
    private static void CalculateTransformsWithMesh(Transform root, ref List<Transform> transformList) {
        // Same test and traversal as CalculateTransformBoundingVolume, so both cover the same
        // transforms.
        if(HasMeshRendererAndMeshFilter(root) && root.gameObject.activeSelf) {
            transformList.Add(root);
        }
        foreach(Transform child in root) {
            if(child.transform != null) {
                CalculateTransformsWithMesh(child.transform, ref transformList);
            }
        }
    }
}
