using UnityEngine;

/// <summary>
/// The world pose of a moving body of a part, taken when the scene starts running; Apply puts the body back there,
/// at rest and awake.
/// </summary>
public class RBState
{
    private readonly Vector3 _position;
    private readonly Quaternion _rotation;

    public RBState(Transform transform)
    {
        _position = transform.position;
        _rotation = transform.rotation;
    }

    /// <summary>
    /// Restores the pose of the given transform, which is the body's own or one of its parents, then moves the body
    /// to where its transform now is.
    /// </summary>
    public void Apply(BtRigidBody rigidBody, Transform transform)
    {
        transform.position = _position;
        transform.rotation = _rotation;

        rigidBody.SetTransform(rigidBody.transform);
        rigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
        rigidBody.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        rigidBody.RigidBody.Activate();
    }
}
