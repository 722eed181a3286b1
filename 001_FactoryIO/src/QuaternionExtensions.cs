using UnityEngine;

/// <summary>
/// Quaternion helpers for the cameras.
/// </summary>
public static class QuaternionExtensions
{
    /// <summary>
    /// True when both stand for the same rotation (q and -q included), within float precision.
    /// </summary>
    public static bool Approximately(this Quaternion a, Quaternion b)
    {
        return Mathf.Approximately(Mathf.Abs(Quaternion.Dot(a, b)), 1f);
    }
}
