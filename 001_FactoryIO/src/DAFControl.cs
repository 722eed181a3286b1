using BulletSharp;
using UnityEngine;

/// <summary>
/// Makes the bodies of the machining center's arm (links) follow its animated skeleton (references, one per link).
/// Kinematic, the links are put on the skeleton's pose every physics step; dynamic, they are given the velocities
/// that bring them onto it within the step, so that they push what they meet on the way.
/// </summary>
public class DAFControl : MonoBehaviour
{
    public BtRigidBody[] links;
    public Transform[] references;

    private bool _isKinematic = true;

    private void Start()
    {
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    private void OnDestroy()
    {
        if (BtDiscreteDynamicsWorld.Instance != null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
    }

    public void SetIsKinematic(bool isKinematic)
    {
        _isKinematic = isKinematic;
        foreach (BtRigidBody link in links)
            link.IsKinematic = isKinematic;
    }

    /// <summary>
    /// Puts every link on its reference's pose, at rest.
    /// </summary>
    public void SetLinksToReference()
    {
        for (int i = 0; i < links.Length; i++)
        {
            MoveToReference(i);
            links[i].RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
            links[i].RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        }
    }

    private void MoveToReference(int i)
    {
        links[i].transform.SetPositionAndRotation(references[i].position, references[i].rotation);
        links[i].SetTransform(links[i].transform);
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        for (int i = 0; i < links.Length; i++)
        {
            if (_isKinematic)
            {
                MoveToReference(i);
                continue;
            }

            Transform link = links[i].transform;
            Vector3 velocity = (references[i].position - link.position) / timeStep;

            (references[i].rotation * Quaternion.Inverse(link.rotation)).ToAngleAxis(out float angle, out Vector3 axis);
            if (angle > 180f)
                angle -= 360f;
            Vector3 angularVelocity = axis * (angle * Mathf.Deg2Rad / timeStep);

            links[i].RigidBody.LinearVelocity = velocity.ToBulletVector3();
            links[i].RigidBody.AngularVelocity = angularVelocity.ToBulletVector3();
            links[i].RigidBody.Activate();
        }
    }
}
