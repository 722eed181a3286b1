using BulletSharp;
using BulletSharp.Math;
using UnityEngine;

/// <summary>
/// Links a body to its Transform: the world reads a kinematic body's pose from the Transform and writes a moving
/// body's pose back to it after each step (position and rotation; the scale is left alone).
/// </summary>
public class BtMotionState : MotionState
{
    private readonly Transform _transform;

    public BtMotionState(Transform transform)
    {
        _transform = transform;
    }

    public override void GetWorldTransform(out Matrix worldTrans)
    {
        worldTrans = _transform.ToBulletMatrixNoScale();
    }

    public override void SetWorldTransform(ref Matrix worldTrans)
    {
        _transform.position = worldTrans.Origin.ToUnityVector3();
        _transform.rotation = BulletSharp.Math.Quaternion.RotationMatrix(worldTrans).ToUnityQuaternion();
    }
}
