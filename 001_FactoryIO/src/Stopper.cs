/*
 * Abstract base for stoppers driven by one Bullet slider constraint. Operating modes set
 * TargetSpeed, and each physics tick copies it into the slider motor. Update plays the clip once
 * whenever the target changes. The target starts and resets at -stopperSpeed, and OnChangeToRun
 * snapshots the body so ResetState can restore it.
 */
using BulletSharp;
using System;
using UnityEngine;

public abstract class Stopper : ComponentIO
{
    public Transform stopper;
    public BtSliderConstraint slider;
    public BtRigidBody stopperRB;

    private RBState _stopperState;

    public float stopperSpeed = 0.12f;

    public float TargetSpeed { get; set; }

    public float StopperSpeed
    {
        get { return stopperSpeed; }
    }

    private float _previousTarget;

    private AudioSource _audioSource;
    /// <summary>
    /// The source's pitch at Start, scaled by Time.timeScale in Update.
    /// </summary>
    private float _audioPitchVal;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        // Both start at -stopperSpeed, so no clip plays until a mode changes the target.
        _previousTarget = TargetSpeed = -stopperSpeed;
        _audioPitchVal = _audioSource.pitch;

        BtDiscreteDynamicsWorld.Instance.InternalTick +=
            new Action<DynamicsWorld, float>(InternalTick);
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        _stopperState = new RBState(stopper);
    }

    protected override void ResetState()
    {
        // Restores the body from the snapshot taken in OnChangeToRun.
        _stopperState.Apply(stopperRB, stopper);

        _previousTarget = TargetSpeed = -stopperSpeed;
        // The motor is set directly here too, since InternalTick writes it only in run mode.
        slider.targetLinMotorVelocity = -stopperSpeed;

        if (_audioSource.isPlaying)
        {
            _audioSource.Pause();
            _audioSource.Stop();
        }
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run) return;

        slider.targetLinMotorVelocity = TargetSpeed;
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

        // Pitch follows simulation speed; the clip plays once per change of target.
        _audioSource.pitch = _audioPitchVal * Time.timeScale;
        if (_previousTarget != TargetSpeed)
        {
            _audioSource.PlayOneShot(_audioSource.clip);
            _previousTarget = TargetSpeed;
        }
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
}
