/*
 * Drives a pop-up wheel sorter inside the Bullet physics tick. Each tick it moves the roller frame
 * toward a target height, turns every roller toward a target heading, eases the wheel spin toward
 * a target speed, and switches the wheel bodies between kinematic and dynamic. Operating modes
 * write AxisTargetPosition, RollerTargetDirection and WheelsTargetSpeed, choosing from the limits
 * and headings that ResetState builds from the rest height captured in Start and the heading
 * captured in OnChangeToRun. Update runs per frame and handles only sound, playing a one-shot clip
 * whenever a lift or turn target changes.
 */
using BulletSharp;
using System;
using UnityEngine;

public class PopUpWheelSorter : ComponentIO
{
    /// <summary>
    /// Start expects its first numberOfWheels children to be the rollers, with each roller's first
    /// child being its wheel.
    /// </summary>
    public Transform rollersTransform; // up and down
    public AudioSource wheelsAudio;
    public AudioSource rollersLiftAudio;
    public AudioSource rollersRotateAudio;

    public float liftSpeed = 0.3f;
    /// <summary>
    /// Added to the captured rest height to give AxisMaxPosition.
    /// </summary>
    public float liftRange = 0.01f; // 1cm
    /// <summary>
    /// Offered to modes through WheelsSpeed, and divided by the wheel radius in Start.
    /// </summary>
    public float wheelSpeed = 1.5f; // in m/s
    public float rollerSpeed = 5f;

    public float wheelsPitchK = 1f;
    public float rollersLiftPitchK = 1f;
    public float rollersRotatePitchK = 1f;

    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;

    /// <summary>
    /// Sizes the roller, wheel and body arrays, so the axis transform needs at least this many
    /// children.
    /// </summary>
    public int numberOfWheels = 8;

    /// <summary>
    /// Height in the frame's local space that InternalTick moves toward; modes set it to
    /// AxisMinPosition or AxisMaxPosition.
    /// </summary>
    public float AxisTargetPosition { get; set; }
    public float AxisMaxPosition { get; private set; }
    public float AxisMinPosition { get; private set; }

    /// <summary>
    /// Heading the rollers turn toward; modes pick one of the three directions built in ResetState.
    /// </summary>
    public Vector3 RollerTargetDirection { get; set; }
    public Vector3 RollerLeftDirection { get; private set; }
    public Vector3 RollerMiddleDirection { get; private set; }
    public Vector3 RollerRightDirection { get; private set; }

    public float WheelsTargetSpeed
    {
        get { return wheelsTargetSpeed; }
        set { wheelsTargetSpeed = value; }
    }

    public float WheelsSpeed { get { return wheelSpeed; } }

    private Transform axis;
    private Transform[] rollers;
    private Transform[] wheels;
    private float wheelRadius;
    private float wheelsTargetSpeed;
    /// <summary>
    /// Wheel surface speed in m/s, eased toward wheelsTargetSpeed each tick and read by Update for
    /// the wheel sound.
    /// </summary>
    private float wheelCurrentSpeed;
    /// <summary>
    /// Wheel speed divided by radius; Update divides by it to get the wheel volume fraction.
    /// </summary>
    private float maxRollAngularVelocity;
    private BtRigidBody[] wheelsRB;
    private Vector3 resetAxisPosition = new Vector3();
    /// <summary>
    /// Forward of the first roller when run mode starts; the left, middle and right headings are
    /// built from it.
    /// </summary>
    private Vector3 resetRollersForward = new Vector3();

    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }

    void Start()
    {
        axis = rollersTransform;
        rollers = new Transform[numberOfWheels];
        wheels = new Transform[numberOfWheels];
        wheelsRB = new BtRigidBody[numberOfWheels];
        // Walks the hierarchy: child i of the axis is roller i, and that roller's first child is
        // its wheel, which carries a BtRigidBody.
        for (int i = 0; i < numberOfWheels; i++)
        {
            rollers[i] = axis.GetChild(i);
            wheels[i] = rollers[i].GetChild(0);
            wheelsRB[i] = wheels[i].GetComponent<BtRigidBody>();
        }

        // The radius is read from the first wheel's capsule, so every wheel is treated as the same
        // size.
        wheelRadius = wheels[0].GetComponent<BtCapsuleShape>().radius;
        maxRollAngularVelocity = wheelSpeed / wheelRadius;
        resetAxisPosition = axis.localPosition;

        // Hooks the per-step physics callback, which OnDestroy removes.
        BtDiscreteDynamicsWorld.Instance.InternalTick +=
            new Action<DynamicsWorld, float>(InternalTick);
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        // Outside run mode nothing moves.
        if (mediator.Current != Contexts.Run) return;

        // translate
        axis.localPosition = Vector3.MoveTowards(axis.localPosition,
            new Vector3(axis.localPosition.x, AxisTargetPosition, axis.localPosition.z),
            liftSpeed * timeStep);

        // rotate
        Quaternion rollersTargetRot = Quaternion.LookRotation(
            Vector3.RotateTowards(rollers[0].forward,
            rollers[0].forward + RollerTargetDirection,
            rollerSpeed * timeStep, 0));

        // Before this, the frame height moves at most liftSpeed*timeStep (0.3 m/s over a 1/60 s
        // step is 5 mm, so the 1 cm lift takes two steps). The rollers then turn from the first
        // roller's forward toward the sum of that forward and the target, by at most
        // rollerSpeed*timeStep radians. The yaw change since the last tick stands in for the
        // turning speed and is 0 once the heading stops changing.
        float rollerAngularVelocity = prevRollerOrientation - rollersTargetRot.eulerAngles.y;
        prevRollerOrientation = rollersTargetRot.eulerAngles.y;

        // Eases the wheel speed toward the target with a 0.048 s smoothing time; the damping
        // velocity is a fresh local on each tick.
        float currentVelocity = 0;
        wheelCurrentSpeed = Mathf.SmoothDamp(wheelCurrentSpeed, WheelsTargetSpeed,
            ref currentVelocity, 0.048f);

        // Spin per step is speed/radius*timeStep; e.g. 1.5 m/s on a 0.05 m wheel at 1/60 s gives
        // 0.5 rad, about 28.6 degrees about the wheel's up axis.
        Quaternion wheelRot = Quaternion.AngleAxis(wheelCurrentSpeed / wheelRadius * timeStep * Mathf.Rad2Deg,
            Vector3.up);

        // Finished only when the frame is lowered, the heading is no longer changing and the
        // wheels have stopped.
        bool finished = Mathf.Approximately(axis.localPosition.y, AxisMinPosition) &&
            Mathf.Approximately(rollerAngularVelocity, 0) &&
            Mathf.Approximately(wheelCurrentSpeed, 0);

        for (int i = 0; i < numberOfWheels; i++)
        {
            // Every roller copies the same rotation, taken from the first roller.
            rollers[i].rotation = rollersTargetRot;
            wheels[i].rotation = wheels[i].rotation * wheelRot;
            // Wheels stay kinematic while anything moves, and become dynamic bodies only once the
            // sorter is finished.
            wheelsRB[i].IsKinematic = !finished;
        }
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        // Captures the heading before ResetState derives the three directions from it.
        resetRollersForward = rollers[0].forward;
        ResetState();
    }

    protected override void ResetState()
    {
        // The lift range spans from the rest height up to the rest height plus liftRange.
        AxisMaxPosition = resetAxisPosition.y + liftRange;
        AxisMinPosition = resetAxisPosition.y;
        AxisTargetPosition = AxisMinPosition;

        // Left and right are the rest heading turned 45 degrees either way about the world up
        // axis.
        RollerLeftDirection = Quaternion.AngleAxis(-45, Vector3.up) * resetRollersForward;
        RollerMiddleDirection = resetRollersForward;
        RollerRightDirection = Quaternion.AngleAxis(45, Vector3.up) * resetRollersForward;
        RollerTargetDirection = RollerMiddleDirection;

        WheelsTargetSpeed = 0;

        // Seeding the previous targets with the reset values keeps Update from playing the lift
        // and turn clips until a mode changes a target.
        wheelPreviousTargetPos = AxisMinPosition;
        wheelPreviousTargetRot = RollerMiddleDirection;

        // Snaps the frame back to its rest height, keeping x and z.
        axis.localPosition = new Vector3(axis.localPosition.x, resetAxisPosition.y,
            axis.localPosition.z);

        for (int i = 0; i < numberOfWheels; i++)
            rollers[i].rotation = Quaternion.LookRotation(resetRollersForward);

        // Each source is paused and then stopped.
        if (wheelsAudio.isPlaying)
        {
            wheelsAudio.Pause(); wheelsAudio.Stop();
        }
        if (rollersLiftAudio.isPlaying)
        {
            rollersLiftAudio.Pause(); rollersLiftAudio.Stop();
        }
        if (rollersRotateAudio.isPlaying)
        {
            rollersRotateAudio.Pause(); rollersRotateAudio.Stop();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The physics world may already be gone at teardown. A new delegate with the same target
        // and method removes the subscription made in Start.
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -=
             new Action<DynamicsWorld, float>(InternalTick);
        }
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        // While paused, every source is paused and no sound is adjusted.
        if (scene.Paused)
        {
            if (wheelsAudio.isPlaying)
                wheelsAudio.Pause();
            if (rollersLiftAudio.isPlaying)
                rollersLiftAudio.Pause();
            if (rollersRotateAudio.isPlaying)
                rollersRotateAudio.Pause();
            return;
        }

        // The wheel sound is on while the wheel speed is not about zero. It gets the speed over
        // maxRollAngularVelocity as its volume fraction and the speed times wheelsPitchK as its
        // pitch value.
        Common.AdjustAudio(wheelsAudio, !Mathf.Approximately(wheelCurrentSpeed, 0), minAudioVol, maxAudioVol,
            wheelCurrentSpeed / maxRollAngularVelocity, wheelCurrentSpeed * wheelsPitchK);

        // Pitch follows Time.timeScale, so the clip speeds up with the simulation.
        rollersLiftAudio.pitch = rollersLiftPitchK * Time.timeScale;
        // The clip plays once for each change of target, not for the movement itself.
        if (wheelPreviousTargetPos != AxisTargetPosition)
        {
            rollersLiftAudio.PlayOneShot(rollersLiftAudio.clip);
            wheelPreviousTargetPos = AxisTargetPosition;
        }

        rollersRotateAudio.pitch = rollersRotatePitchK * Time.timeScale;
        if (wheelPreviousTargetRot != RollerTargetDirection)
        {
            rollersRotateAudio.PlayOneShot(rollersRotateAudio.clip);
            wheelPreviousTargetRot = RollerTargetDirection;
        }
    }

    /// <summary>
    /// Yaw in degrees of the rollers' rotation on the previous tick.
    /// </summary>
    private float prevRollerOrientation;
    /// <summary>
    /// Last targets for which a clip was played, compared in Update.
    /// </summary>
    private Vector3 wheelPreviousTargetRot;
    private float wheelPreviousTargetPos;

    /// <summary>
    /// Each component class keeps its own static sequence, returned through InstanceNumbers.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
}
