using BulletSharp;
using BulletSharp.Math;
using UnityEngine;

/// <summary>
/// Base of the joint components: from Start on, joins the body on this object to rigidBodyB, or to the world when
/// rigidBodyB is null. The pose the bodies have when the joint is made is its zero; while this body is not moved by the
/// physics (kinematic or static, as in edit mode) the joint is made again wherever the bodies have been put.
/// Before each step, after the parts' InternalTick, the subclass hands its settings to the joint.
/// </summary>
public abstract class BtConstraint : MonoBehaviour
{
    public BtRigidBody rigidBodyB;

    protected BtRigidBody rigidBodyA;
    protected TypedConstraint typedConstraint;

    private BulletSharp.Math.Matrix _poseA;
    private BulletSharp.Math.Matrix _poseB;

    protected abstract TypedConstraint CreateConstraint();

    protected abstract void ApplySettings(float timeStep);

    private void Start()
    {
        rigidBodyA = GetComponent<BtRigidBody>();
        Build();
    }

    private void OnEnable()
    {
        BtDiscreteDynamicsWorld.Instance.StepStarting += BeforeStep;
        if (typedConstraint != null)
        {
            BtDiscreteDynamicsWorld.Instance.World.AddConstraint(typedConstraint);
        }
    }

    private void OnDisable()
    {
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.StepStarting -= BeforeStep;
            if (typedConstraint != null)
            {
                BtDiscreteDynamicsWorld.Instance.World.RemoveConstraint(typedConstraint);
            }
        }
    }

    private void OnDestroy()
    {
        Destroy();
    }

    /// <summary>
    /// Takes the joint out of the world for good; the bodies stay.
    /// </summary>
    public void Destroy()
    {
        if (typedConstraint == null)
        {
            return;
        }
        typedConstraint.Dispose();
        typedConstraint = null;
    }

    private void Build()
    {
        typedConstraint = CreateConstraint();
        _poseA = rigidBodyA.RigidBody.WorldTransform;
        _poseB = rigidBodyB != null ? rigidBodyB.RigidBody.WorldTransform : BulletSharp.Math.Matrix.Identity;
        if (isActiveAndEnabled)
        {
            BtDiscreteDynamicsWorld.Instance.World.AddConstraint(typedConstraint);
        }
    }

    private void BeforeStep(float timeStep)
    {
        if (typedConstraint == null || rigidBodyA.RigidBody == null || (rigidBodyB != null && rigidBodyB.RigidBody == null))
        {
            return;
        }

        if (rigidBodyA.RigidBody.IsStaticOrKinematicObject && BodiesMoved())
        {
            float breakingImpulseThreshold = typedConstraint.BreakingImpulseThreshold;
            typedConstraint.Dispose();
            Build();
            typedConstraint.BreakingImpulseThreshold = breakingImpulseThreshold;
        }

        ApplySettings(timeStep);
    }

    private bool BodiesMoved()
    {
        return rigidBodyA.RigidBody.WorldTransform != _poseA
            || (rigidBodyB != null && rigidBodyB.RigidBody.WorldTransform != _poseB);
    }

    /// <summary>
    /// A joint frame at this body's origin, turned by the given local rotation.
    /// </summary>
    protected static BulletSharp.Math.Matrix LocalFrame(UnityEngine.Quaternion rotation)
    {
        return BulletSharp.Math.Matrix.RotationQuaternion(rotation.normalized.ToBulletQuaternion());
    }

    /// <summary>
    /// The same frame seen from rigidBodyB, where the bodies are now.
    /// </summary>
    protected BulletSharp.Math.Matrix FrameInB(BulletSharp.Math.Matrix frameInA)
    {
        return frameInA * rigidBodyA.RigidBody.WorldTransform * BulletSharp.Math.Matrix.Invert(rigidBodyB.RigidBody.WorldTransform);
    }

    /// <summary>
    /// The mass the joint's motor has to move: this body's, or rigidBodyB's when this one has none.
    /// </summary>
    protected float MovedMass()
    {
        if (rigidBodyA.Mass > 0.0f || rigidBodyB == null)
        {
            return rigidBodyA.Mass;
        }
        return rigidBodyB.Mass;
    }
}
