using UnityEngine;

/// <summary>
/// The moving surface of a belt: while enabled, before each step it gives its kinematic body a velocity of speed (m/s)
/// along the object's forward axis, without turning, so whatever lies on the body is carried along. A body that is
/// not moved by the physics is left standing when the belt is disabled or the body is no longer kinematic.
/// </summary>
public class BtLinearConveyorBelt : MonoBehaviour
{
    public float speed;

    private BtRigidBody _rigidBody;

    private void Awake()
    {
        _rigidBody = GetComponentInParent<BtRigidBody>();
    }

    private void OnEnable()
    {
        BtDiscreteDynamicsWorld.Instance.StepStarting += Drive;
    }

    private void OnDisable()
    {
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.StepStarting -= Drive;
        }
        Stop();
    }

    private void Drive(float timeStep)
    {
        if (_rigidBody.RigidBody == null)
        {
            return;
        }
        if (_rigidBody.IsKinematic)
        {
            _rigidBody.RigidBody.LinearVelocity = (transform.forward * speed).ToBulletVector3();
            _rigidBody.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        }
        else
        {
            Stop();
        }
    }

    private void Stop()
    {
        if (_rigidBody != null && _rigidBody.RigidBody != null && _rigidBody.RigidBody.IsStaticOrKinematicObject)
        {
            _rigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
            _rigidBody.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        }
    }
}
