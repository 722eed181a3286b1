using UnityEngine;
using BtMatrix = BulletSharp.Math.Matrix;
using BtQuaternion = BulletSharp.Math.Quaternion;
using BtVector3 = BulletSharp.Math.Vector3;

/// <summary>
/// Conversions between the engine's types and Bullet's. Vectors and quaternions are copied component by component;
/// a Bullet matrix is the transpose of the engine's (rows 1-3 are the turned X, Y, Z axes, row 4 the position).
/// Poses made from a Transform carry no scale: the shapes take their own size.
/// </summary>
public static class BulletExtensionMethods
{
    public static UnityEngine.Vector3 ToUnityVector3(this BtVector3 v) => new UnityEngine.Vector3(v.X, v.Y, v.Z);

    public static BtVector3 ToBulletVector3(this UnityEngine.Vector3 v) => new BtVector3(v.x, v.y, v.z);

    public static UnityEngine.Quaternion ToUnityQuaternion(this BtQuaternion q) => new UnityEngine.Quaternion(q.X, q.Y, q.Z, q.W);

    public static BtQuaternion ToBulletQuaternion(this UnityEngine.Quaternion q) => new BtQuaternion(q.x, q.y, q.z, q.w);

    public static Color ToColor(this BtVector3 v) => new Color(v.X, v.Y, v.Z, 1f);

    public static Matrix4x4 ToUnityMatrix(this BtMatrix m)
    {
        var r = new Matrix4x4();
        r.m00 = m.M11; r.m10 = m.M12; r.m20 = m.M13; r.m30 = m.M14;
        r.m01 = m.M21; r.m11 = m.M22; r.m21 = m.M23; r.m31 = m.M24;
        r.m02 = m.M31; r.m12 = m.M32; r.m22 = m.M33; r.m32 = m.M34;
        r.m03 = m.M41; r.m13 = m.M42; r.m23 = m.M43; r.m33 = m.M44;
        return r;
    }

    /// <summary>
    /// The transform's world position and rotation.
    /// </summary>
    public static BtMatrix ToBulletMatrixNoScale(this Transform transform) => Pose(transform.position, transform.rotation);

    /// <summary>
    /// The transform's pose relative to another's, measured in world units (so the other's scale does not shrink or
    /// stretch the offset) and without scale.
    /// </summary>
    public static BtMatrix ToBulletLocalMatrixLossyScaled(this Transform transform, Transform relativeTo)
    {
        UnityEngine.Quaternion inverse = UnityEngine.Quaternion.Inverse(relativeTo.rotation);
        return Pose(inverse * (transform.position - relativeTo.position), inverse * transform.rotation);
    }

    static BtMatrix Pose(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
    {
        BtMatrix m = BtMatrix.RotationQuaternion(rotation.normalized.ToBulletQuaternion());
        m.Origin = position.ToBulletVector3();
        return m;
    }
}
