using BulletSharp;
using UnityEngine;

public class BeltConveyorGate : BeltConveyor
{
    public bool IsOpen { get; private set; }

    public BtHingeConstraint hingeConstraint;

    private Vector3 conveyorIdlePos;
    private Quaternion conveyorIdleRot;
    private Transform conveyorIdleT;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override void Awake()
    {
        base.Awake();

        // The gate registers itself, so the base class can expose it.
        ConveyorGate = GetComponent<BeltConveyorGate>();
    }

    protected override void Start()
    {
        base.Start();

        // A second handler; the base InternalTick is private and stays registered.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick2;
    }

    private void InternalTick2(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // If when the gate is completely open the final part of the parts being
        // conviyed fly because of the lose of contact with it, this part of the code
        // could increased smoothly its speed to 0 value instead of binary setting that.
        if (IsOpen)
        {
            // This uses the open state from the previous tick, so the belt stops one tick after
            // opening is detected.
            TargetSpeed = 0.0f;
        }
        // Radians are converted to degrees, and anything over 0.217 degrees counts as open.
        IsOpen = hingeConstraint.Constraint.HingeAngle * 57.29578f > 0.217f;
    }

    protected override void OnChangeToRun()
    {
        conveyorIdlePos = beltRB.transform.parent.position;
        conveyorIdleRot = beltRB.transform.parent.rotation;
        // Only a reference is kept, so this reads the transform as it is at reset, not a stored
        // copy.
        conveyorIdleT = beltRB.transform;
    }

    protected override void ResetState()
    {
        base.ResetState();

        // restore initial position
        beltRB.transform.parent.position = conveyorIdlePos;
        beltRB.transform.parent.rotation = conveyorIdleRot;
        beltRB.SetTransform(conveyorIdleT);

        beltRB.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
        beltRB.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        // The angular damping is set again on every reset.
        beltRB.AngularDamping = 0.8f;

        IsOpen = false;
    }

    override protected void OnDestroy()
    {
        base.OnDestroy();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick2;
        }
    }
} 
