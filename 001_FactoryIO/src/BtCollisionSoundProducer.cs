using BulletSharp;
using UnityEngine;

/// <summary>
/// Makes the body on this object sound when it comes to touch another sounding body: in the step the contact begins,
/// if the bodies meet fast enough, the scene's CollisionAudioPlayer is asked for the sound of the two materials.
/// </summary>
public class BtCollisionSoundProducer : MonoBehaviour, BtRigidBody.ICollisionCallbackEventHandler
{
    public SoundMaterial collisionMaterial;

    public struct ContactData
    {
        public BtCollisionSoundProducer Obj0;
        public BtCollisionSoundProducer Obj1;
        public UnityEngine.Vector3 Point;
        public UnityEngine.Vector3 Normal;
        public UnityEngine.Vector3 Velocity;
    }

    private BtRigidBody _rigidBody;
    private CollisionAudioPlayer _audioPlayer;

    private void Start()
    {
        _rigidBody = GetComponent<BtRigidBody>();
        _audioPlayer = FindObjectOfType<CollisionAudioPlayer>();
        _rigidBody.AddCollisionCallbackEventHandler(this);
    }

    private void OnDestroy()
    {
        if (_rigidBody != null)
        {
            _rigidBody.RemoveOnCollisionCallbackEventHandler();
        }
    }

    public void OnVisitPersistentManifold(ref PersistentManifold pm, BtRigidBody thisRb, BtRigidBody otherRb)
    {
        // A pair sounds once, through the producer of its first body.
        var other = otherRb.GetComponent<BtCollisionSoundProducer>();
        if (_audioPlayer == null || other == null || pm.Body0 != thisRb.RigidBody)
        {
            return;
        }

        ManifoldPoint point = pm.GetContactPoint(0);
        if (point.LifeTime > 0)
        {
            return;
        }

        UnityEngine.Vector3 velocity = (thisRb.RigidBody.LinearVelocity - otherRb.RigidBody.LinearVelocity).ToUnityVector3();
        if (velocity.sqrMagnitude < _audioPlayer.minSqrRelVelocity)
        {
            return;
        }

        _audioPlayer.QueueCollisionSound(new ContactData
        {
            Obj0 = this,
            Obj1 = other,
            Point = point.PositionWorldOnB.ToUnityVector3(),
            Normal = point.NormalWorldOnB.ToUnityVector3(),
            Velocity = velocity
        });
    }

    public void OnFinishedVisitingManifolds()
    {
    }
}
