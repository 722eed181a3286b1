/*
 * A belt conveyor that also weighs its load. On each physics tick in Run, it drives the roller
 * hinges from TargetSpeed and reads the weight from a slider constraint's reaction force. The belt
 * body's pose is captured on entering Run and restored on returning to Edit.
 */
using UnityEngine;

public class ConveyorScale : BeltConveyor
{
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get => s_instanceNumbers;
    }

    public BtHingeConstraint[] hinges;

    public float rollRadius = 0.055f;

    private BtSliderConstraint slider;

    private RBState conveyorState;

    private float weight;

    public float Weight
    {
        // Reported at a tenth of the value computed in the tick.
        get => weight / 10;
    }

    protected override void Start()
    {
        base.Start();

        slider = this.GetComponentInChildren<BtSliderConstraint>();
        weight = 0;

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    private void InternalTick(BulletSharp.DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            weight = 0;
            return;
        }

        for (int i = 0; i < hinges.Length; i++)
        {
            // Linear speed over roller radius gives angular speed, applied negated: 0.55 / 0.055 =
            // 10.
            hinges[i].targetVelocity = -TargetSpeed / rollRadius;
        }

        // A fixed offset is added to the slider's vertical force and the sum is negated.
        // Magnitudes under 0.01 are snapped to zero.
        weight = -(409.9998f + slider.Constraint.JointFeedback.AppliedForceBodyA.ToUnityVector3().y);
        if (Mathf.Abs(weight) < 0.01f)
        {
            weight = 0;
        }
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        base.ResetState();
        conveyorState.Apply(beltRB, beltRB.transform);
    }

    protected override void OnChangeToRun()
    {
        conveyorState = new RBState(beltRB.transform);
    }
}
