using UnityEngine;

/// <summary>
/// Angle and vector helpers for the cameras, tools and parts.
/// </summary>
public static class MathUtils
{
    /// <summary>
    /// The same angle in degrees, within -180 (excluded) and 180.
    /// </summary>
    public static float AngleTo180(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
            angle -= 360f;
        else if (angle <= -180f)
            angle += 360f;
        return angle;
    }

    /// <summary>
    /// The angle brought within -180 and 180, then clamped to min and max.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        return Mathf.Clamp(AngleTo180(angle), min, max);
    }

    /// <summary>
    /// The angle from one vector to another in degrees, positive when it turns clockwise about the axis.
    /// </summary>
    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        return Vector3.SignedAngle(from, to, axis);
    }

    /// <summary>
    /// True when each component of the two vectors differs by at most error.
    /// </summary>
    public static bool Vector3Approximately(Vector3 a, Vector3 b, float error)
    {
        return Mathf.Abs(a.x - b.x) <= error && Mathf.Abs(a.y - b.y) <= error && Mathf.Abs(a.z - b.z) <= error;
    }
}
