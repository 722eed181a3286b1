/*
 * Simulates a pusher board on a Bullet slider constraint. Each physics tick copies TargetSpeed,
 * set by an operating mode, into the slider motor and updates the limit flags and CurrentPosition
 * from the slider position. Update sets the motion sound per frame from the board's speed.
 * OnChangeToRun snapshots the board, and ResetState restores it and clears the target and flags.
 */
using BulletSharp;
using System;
using UnityEngine;

public class Pusher : ComponentIO
{
    public Transform pushBoard;
    public float pushBoardSpeed = 1;
    /// <summary>
    /// Analogue modes scale their voltage to this speed, and the sound divides by it.
    /// </summary>
    public float pushBoardMaxSpeed = 4;

    public float minAudioPitch = 0.35f;
    public float maxAudioPitch = 1.3333f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;

    public float TargetSpeed { private get; set; }

    public float DefaultSpeed {
        get { return pushBoardSpeed; }
    }

    /// <summary>
    /// Raw slider position, set to 0 by reset.
    /// </summary>
    public float CurrentPosition { get; private set; }
    /// <summary>
    /// Fixed at 0.84 in Start; modes divide CurrentPosition by it to report a 0 to 10 value.
    /// </summary>
    public float MaxPosition { get; private set; }

    public float MaxSpeed {
        get { return pushBoardMaxSpeed; }
    }

    public bool FrontLimit { get; private set; }
    public bool BackLimit { get; private set; }

    private BtSliderConstraint _slider;
    private BtRigidBody _boardRB;
    private RBState _boardState;

    private AudioSource _audioSource;

    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _slider = GetComponentInChildren<BtSliderConstraint>();
        _boardRB = GetComponentInChildren<BtRigidBody>();

        // Until the first run tick, the board is reported at its back limit.
        BackLimit = true;
        MaxPosition = 0.84f;

        BtDiscreteDynamicsWorld.Instance.InternalTick +=
            new Action<DynamicsWorld, float>(InternalTick);
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run) return;

        _slider.targetLinMotorVelocity = TargetSpeed;
        // Back limit is within 0.05 of the lower slider limit and front limit within 0.02 of the
        // upper. For example, with limits 0 and 0.84, positions below 0.05 set BackLimit and above
        // 0.82 set FrontLimit.
        BackLimit = _slider.Constraint.LinearPos < _slider.lowerLinLimit + 0.05f;
        FrontLimit = _slider.Constraint.LinearPos > _slider.upperLinLimit - 0.02f;

        CurrentPosition = _slider.Constraint.LinearPos;
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        _audioSource.Pause(); _audioSource.Stop();

        BackLimit = true;
        FrontLimit = false;

        _slider.targetLinMotorVelocity = 0;
        TargetSpeed = 0;
        CurrentPosition = 0;

        // Restores the board from the snapshot taken in OnChangeToRun.
        _boardState.Apply(_boardRB, pushBoard);
    }

    protected override void OnChangeToRun()
    {
        TargetSpeed = 0;
        // Snapshot of the board at run start, used by ResetState.
        _boardState = new RBState(pushBoard);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            // Removes the subscription made in Start, if the physics world still exists.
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

        // Sound is on above 0.003 m/s. A board at 2 m/s with max speed 4 passes 0.5 as both its
        // volume and pitch fractions.
        float currentVelocity = _boardRB.RigidBody.LinearVelocity.Length;
        Common.AdjustAudio2(_audioSource, currentVelocity > 0.003f, minAudioVol, maxAudioVol,
            currentVelocity / pushBoardMaxSpeed, minAudioPitch, maxAudioPitch, currentVelocity / pushBoardMaxSpeed);
    }

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
}
