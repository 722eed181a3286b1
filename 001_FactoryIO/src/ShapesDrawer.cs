using System;
using UnityEngine;

/// <summary>
/// Draws the physics debug shapes as wire lines through a line-drawing function (DrawDebugLine draws with the
/// engine's debug lines). Angles are in radians, steps in degrees; a matrix places a shape given about its origin,
/// with its axis along X, Y or Z (upAxis 0, 1, 2).
/// </summary>
public static class ShapesDrawer
{
    private const float CircleStepDegrees = 10f;

    public static void DrawDebugLine(Vector3 from, Vector3 to, Color color)
    {
        Debug.DrawLine(from, to, color);
    }

    /// <summary>
    /// An elliptic arc in the plane of axis and normal × axis; with drawSect, its ends are joined to the centre.
    /// </summary>
    public static void DrawArc(Vector3 center, Vector3 normal, Vector3 axis, float radiusA, float radiusB, float minAngle, float maxAngle,
        Color color, bool drawSect, float stepDegrees, Action<Vector3, Vector3, Color> drawLine)
    {
        Vector3 side = Vector3.Cross(normal, axis);
        Func<float, Vector3> at = angle => center + axis * (radiusA * Mathf.Cos(angle)) + side * (radiusB * Mathf.Sin(angle));
        int steps = Mathf.Max(1, Mathf.CeilToInt((maxAngle - minAngle) * Mathf.Rad2Deg / Mathf.Max(stepDegrees, 0.1f)));
        Vector3 previous = at(minAngle);
        if (drawSect)
        {
            drawLine(center, previous, color);
        }
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = at(Mathf.Lerp(minAngle, maxAngle, (float)i / steps));
            drawLine(previous, next, color);
            previous = next;
        }
        if (drawSect)
        {
            drawLine(center, previous, color);
        }
    }

    /// <summary>
    /// The frame's axes from its origin, orthoLen long: X red, Y green, Z blue.
    /// </summary>
    public static void DrawTransform(Matrix4x4 transform, float orthoLen, Action<Vector3, Vector3, Color> drawLine)
    {
        Vector3 origin = transform.MultiplyPoint(Vector3.zero);
        drawLine(origin, origin + transform.MultiplyVector(Vector3.right).normalized * orthoLen, Color.red);
        drawLine(origin, origin + transform.MultiplyVector(Vector3.up).normalized * orthoLen, Color.green);
        drawLine(origin, origin + transform.MultiplyVector(Vector3.forward).normalized * orthoLen, Color.blue);
    }

    public static void DrawBox(Vector3 min, Vector3 max, Matrix4x4 transform, Color color, Action<Vector3, Vector3, Color> drawLine)
    {
        var corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = transform.MultiplyPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
        }
        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    drawLine(corners[i], corners[i | bit], color);
                }
            }
        }
    }

    /// <summary>
    /// Its two end circles and four lines along its side.
    /// </summary>
    public static void DrawCylinder(float radius, float halfHeight, int upAxis, Matrix4x4 transform, Color color, Action<Vector3, Vector3, Color> drawLine)
    {
        Axes(upAxis, transform, out Vector3 center, out Vector3 up, out Vector3 a, out Vector3 b);
        DrawArc(center + up * halfHeight, Vector3.Cross(a, b), a, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
        DrawArc(center - up * halfHeight, Vector3.Cross(a, b), a, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
        foreach (Vector3 offset in new[] { a, -a, b, -b })
        {
            drawLine(center + up * halfHeight + offset * radius, center - up * halfHeight + offset * radius, color);
        }
    }

    /// <summary>
    /// Its base circle, height/2 below the origin, and four lines up to its tip, height/2 above.
    /// </summary>
    public static void DrawCone(float radius, float height, int upAxis, Matrix4x4 transform, Color color, Action<Vector3, Vector3, Color> drawLine)
    {
        Axes(upAxis, transform, out Vector3 center, out Vector3 up, out Vector3 a, out Vector3 b);
        Vector3 tip = center + up * (height * 0.5f);
        Vector3 baseCenter = center - up * (height * 0.5f);
        DrawArc(baseCenter, Vector3.Cross(a, b), a, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
        foreach (Vector3 offset in new[] { a, -a, b, -b })
        {
            drawLine(tip, baseCenter + offset * radius, color);
        }
    }

    /// <summary>
    /// The part of a sphere between the latitudes minTh..maxTh (from the equator towards up) and the longitudes
    /// minPs..maxPs (from axis round up), as a grid of lines stepDegrees apart.
    /// </summary>
    public static void DrawSpherePatch(Vector3 center, Vector3 up, Vector3 axis, float radius, float minTh, float maxTh, float minPs, float maxPs,
        Color color, float stepDegrees, Action<Vector3, Vector3, Color> drawLine)
    {
        Vector3 side = Vector3.Cross(up, axis);
        float step = Mathf.Max(stepDegrees, 0.1f) * Mathf.Deg2Rad;
        int thSteps = Mathf.Max(1, Mathf.CeilToInt((maxTh - minTh) / step));
        int psSteps = Mathf.Max(1, Mathf.CeilToInt((maxPs - minPs) / step));
        Func<int, int, Vector3> at = (i, j) =>
        {
            float th = Mathf.Lerp(minTh, maxTh, (float)i / thSteps);
            float ps = Mathf.Lerp(minPs, maxPs, (float)j / psSteps);
            return center + radius * (Mathf.Cos(th) * (Mathf.Cos(ps) * axis + Mathf.Sin(ps) * side) + Mathf.Sin(th) * up);
        };
        for (int i = 0; i <= thSteps; i++)
        {
            for (int j = 0; j <= psSteps; j++)
            {
                if (i < thSteps)
                {
                    drawLine(at(i, j), at(i + 1, j), color);
                }
                if (j < psSteps)
                {
                    drawLine(at(i, j), at(i, j + 1), color);
                }
            }
        }
    }

    /// <summary>
    /// Three great circles about the frame's axes.
    /// </summary>
    public static void DrawSphere(float radius, Matrix4x4 transform, Color color, Action<Vector3, Vector3, Color> drawLine)
    {
        Vector3 center = transform.MultiplyPoint(Vector3.zero);
        Vector3 x = transform.MultiplyVector(Vector3.right).normalized;
        Vector3 y = transform.MultiplyVector(Vector3.up).normalized;
        Vector3 z = transform.MultiplyVector(Vector3.forward).normalized;
        DrawArc(center, z, x, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
        DrawArc(center, x, y, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
        DrawArc(center, y, z, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
    }

    /// <summary>
    /// The circles where its straight part meets its rounded ends, the half circles over each end, and four lines
    /// along its side.
    /// </summary>
    public static void DrawCapsule(float radius, float halfHeight, int upAxis, Matrix4x4 transform, Color color, Action<Vector3, Vector3, Color> drawLine)
    {
        Axes(upAxis, transform, out Vector3 center, out Vector3 up, out Vector3 a, out Vector3 b);
        foreach (float sign in new[] { 1f, -1f })
        {
            Vector3 end = center + up * (halfHeight * sign);
            DrawArc(end, Vector3.Cross(a, b), a, radius, radius, 0f, 2f * Mathf.PI, color, false, CircleStepDegrees, drawLine);
            DrawArc(end, Vector3.Cross(a, up * sign), a, radius, radius, 0f, Mathf.PI, color, false, CircleStepDegrees, drawLine);
            DrawArc(end, Vector3.Cross(b, up * sign), b, radius, radius, 0f, Mathf.PI, color, false, CircleStepDegrees, drawLine);
        }
        foreach (Vector3 offset in new[] { a, -a, b, -b })
        {
            drawLine(center + up * halfHeight + offset * radius, center - up * halfHeight + offset * radius, color);
        }
    }

    // The placed origin, the shape's axis and two directions across it.
    private static void Axes(int upAxis, Matrix4x4 transform, out Vector3 center, out Vector3 up, out Vector3 a, out Vector3 b)
    {
        Vector3[] local = { Vector3.right, Vector3.up, Vector3.forward };
        center = transform.MultiplyPoint(Vector3.zero);
        up = transform.MultiplyVector(local[upAxis]).normalized;
        a = transform.MultiplyVector(local[(upAxis + 1) % 3]).normalized;
        b = transform.MultiplyVector(local[(upAxis + 2) % 3]).normalized;
    }
}
