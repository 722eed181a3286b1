/*
 * Simulates a positioning bar with two Bullet slider constraints, one lifting the structure and
 * one moving the clamp. Each physics tick copies the target speeds set by an operating mode into
 * the slider motors and derives two status flags from the slider positions. Update sets the clamp
 * sound per frame from the clamp body's speed. OnChangeToRun snapshots both bodies and clears the
 * targets, and ResetState later puts the bodies back from those snapshots.
 */
using System;
using BulletSharp;
using UnityEngine;

public class PositioningBar : ComponentIO
{
    public Transform structure;
    public Transform cylinderCase;
    public Transform clamp;

    public float structureSpeed = 1;
    public float clampSpeed = 1;
    /// <summary>
    /// Offered as ClampSlowSpeed; the bistable mode uses it when the clamp bit is set.
    /// </summary>
    public float clampSlowSpeed = 0.5f;

    public float StructureTargetSpeed { private get; set; }
    public float StructureDefaultSpeed { get { return structureSpeed; } }

    public float ClampTargetSpeed { private get; set; }
    public float ClampDefaultSpeed { get { return clampSpeed; } }
    public float ClampSlowSpeed { get { return clampSlowSpeed; } }

    public float minAudioPitch = 0.35f;
    public float maxAudioPitch = 1.3333f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;

    /// <summary>
    /// True near either end of the lift travel, as computed in InternalTick.
    /// </summary>
    public bool StructureLimitReached { get; private set; }
    /// <summary>
    /// True when the clamp has nearly stopped beyond 0.05 of travel.
    /// </summary>
    public bool Clamped { get; private set; }

    private BtSliderConstraint _structureSlider;
    private BtSliderConstraint _clampSlider;

    private BtRigidBody _clampRB;
    private RBState _clampState;
    private BtRigidBody _structureRB;
    private RBState _structureState;

    /// <summary>
    /// Clamp slider position at the last tick where it changed and was beyond 0.05.
    /// </summary>
    private float _clampPreviousPosition;

    private AudioSource _audioSource;

    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _structureSlider = cylinderCase.GetComponentInChildren<BtSliderConstraint>();
        _structureRB = structure.GetComponentInChildren<BtRigidBody>();
        _clampSlider = clamp.GetComponent<BtSliderConstraint>();
        _clampRB = clamp.GetComponent<BtRigidBody>();

        BtDiscreteDynamicsWorld.Instance.InternalTick +=
            new Action<DynamicsWorld, float>(InternalTick);
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run) return;

        // The motor targets are written each tick, so changes made in Update reach the physics on
        // the next step.
        _structureSlider.targetLinMotorVelocity = StructureTargetSpeed;
        _clampSlider.targetLinMotorVelocity = ClampTargetSpeed;

        // Set when the lift slider is below 0.05 or above 0.28. For example, 0.02 and 0.30 both
        // set it, and 0.15 clears it.
        StructureLimitReached = _structureSlider.Constraint.LinearPos < 0.05f || _structureSlider.Constraint.LinearPos > 0.28f;

        // Only updated while the clamp is moving and beyond 0.05; otherwise Clamped keeps its last
        // value. Moving from 0.100 to 0.101 (0.001) sets it, and from 0.10 to 0.12 clears it.
        if (_clampPreviousPosition != _clampSlider.Constraint.LinearPos &&
            _clampSlider.Constraint.LinearPos > 0.05f)
        {
            Clamped = Mathf.Abs(_clampPreviousPosition -
                _clampSlider.Constraint.LinearPos) < 0.002f;

            _clampPreviousPosition = _clampSlider.Constraint.LinearPos;
        }
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        // Reset reports the limit as reached and the clamp as open until the next run tick
        // recomputes them.
        _audioSource.Pause(); _audioSource.Stop();
        StructureLimitReached = true;
        Clamped = false;

        _clampPreviousPosition = 0;

        _structureSlider.targetLinMotorVelocity = 0;
        StructureTargetSpeed = ClampTargetSpeed = 0;

        // Restores both bodies from the snapshots taken in OnChangeToRun.
        _structureState.Apply(_structureRB, structure);
        _clampState.Apply(_clampRB, clamp);
    }

    protected override void OnChangeToRun()
    {
        StructureTargetSpeed = ClampTargetSpeed = 0;
        // Snapshots taken at run start, which ResetState applies back.
        _structureState = new RBState(structure);
        _clampState = new RBState(clamp);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // A new delegate with the same target and method removes the subscription made in Start,
        // if the world still exists.
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -=
             new Action<DynamicsWorld, float>(InternalTick);
        }
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        if (scene.Paused)
        {
            if (_audioSource.isPlaying)
                _audioSource.Pause();
            return;
        }

        // Sound is on above 0.003 m/s. With clampSpeed 1, a clamp moving at 0.5 m/s passes 0.5 as
        // both its volume and pitch fractions.
        float currentVelocity = _clampRB.RigidBody.LinearVelocity.Length;
        Common.AdjustAudio2(_audioSource, currentVelocity > 0.003f, minAudioVol, maxAudioVol,
            currentVelocity / clampSpeed, minAudioPitch, maxAudioPitch, currentVelocity / clampSpeed);
    }

    /// <summary>
    /// Per-class sequence returned through InstanceNumbers.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
}
