/*
 * Drives a chain transfer, which has a set of rolls and a platform that lifts items onto a chain.
 * Other code sets targets for roll speed, chain speed and platform height. InternalTick is hooked
 * to the physics world's tick in Start and applies those targets on each physics step. The chain
 * only speeds up once the platform sits exactly at a nonzero target height, and it stops
 * otherwise. Update uses the resulting state to scroll textures and adjust the two audio sources.
 * Entering Run records the platform's rest pose, and ResetState later moves the platform back to
 * that pose.
 */
using System;
using UnityEngine;
using BulletSharp;
using BulletSharp.Math;

public class ChainTransfer : ComponentIO
{
    public Renderer chainRenderer;
    public int chainMaterialIndex;

    public Transform rollsTransform;
    public Renderer rollsRenderer;
    public int rollsMaterialIndex;

    public AudioSource rollsAudioSource;
    public AudioSource platformAudioSource;
    public AudioClip platformAudio;
    public AudioClip chainAudio;

    public Transform platform;
    public BtRigidBody platformRB;
    /// <summary>
    /// Platform position recorded on entering Run. The height offset is added to it, and ResetState
    /// restores it.
    /// </summary>
    UnityEngine.Vector3 _platformZero;
    UnityEngine.Quaternion _platformIdleRot;

    public BtLinearConveyorBelt chain;
    public BtRigidBody rollsRB;

    public float chainSpeed = 0.3f;
    /// <summary>
    /// Each tick the chain closes timeStep * accelerationK of the gap to its target. For example,
    /// 1/60 * 10 closes about 17% of the gap.
    /// </summary>
    public float accelerationK = 10.0f;
    public float rollsTangentialSpeed = 0.3f;

    /// <summary>
    /// Upper bound for _currentHeight. risingSpeed is the change in height per second of
    /// simulation.
    /// </summary>
    public float maxPosition = 0.02f;
    public float risingSpeed = 0.05f;

    public float chainTextureSpeedK = 20.0f;
    public Vector2 textureScrollDirection = new Vector2(0, 1);
    Vector2 _chainTextureOffset = Vector2.zero;

    public float rollsTextureSpeedK = 0.025f;
    Vector2 _rollsTextureOffset = Vector2.zero;
    
    /// <summary>
    /// One counter shared by every ChainTransfer and returned through InstanceNumbers.
    /// </summary>
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    /// <summary>
    /// Held in degrees per second, converted by the RollTargetSpeed setter.
    /// </summary>
    float _rollTargetSpeed;
    float _rollRadius;
    float _maxRollAngularVelocity;
    /// <summary>
    /// Lift above _platformZero, clamped to [0, maxPosition].
    /// </summary>
    float _currentHeight;

    public float minAudioPitchRolls = 0.35f;
    public float maxAudioPitchRolls = 1.3333f;
    public float minAudioPitchChain = 0.35f;
    public float maxAudioPitchChain = 1.3333f;
    public float minAudioPitchPlatform = 0.35f;
    public float maxAudioPitchPlatform = 1.3333f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 1.3333f;

    /// <summary>
    /// InternalTick only uses the sign. Any positive value raises the platform to maxPosition, and
    /// zero or a negative value lowers it.
    /// </summary>
    public float TargetPosition { private get; set; }
    public float PlatformMaxPosition => maxPosition;

    public float ChainTargetSpeed { private get; set; }
    public float ChainDefaultSpeed => chainSpeed;

    public float RollTargetSpeed
    {
        get { return _rollTargetSpeed; }
        // Converts a tangential speed to degrees per second as v/r rad/s * 180/PI. For example,
        // 0.3 with r = 0.05 gives about 343.8. The setter needs _rollRadius from Start.
        set { _rollTargetSpeed = value * 180.0f / (_rollRadius * Mathf.PI); }
    }

    public float RollDefaultSpeed => rollsTangentialSpeed;

    void Start()
    {
        // The roll radius comes from a capsule shape on the first child of rollsTransform, or from
        // a cylinder shape if there is no capsule.
        var capsule = rollsTransform.GetChild(0).GetComponent<BtCapsuleShape>();
        if (capsule != null)
            _rollRadius = capsule.radius;
        else
        {
            var cylinder = rollsTransform.GetChild(0).GetComponent<BtCylinderShape>();
            _rollRadius = cylinder.radius;
        }

        // 180/PI/r
        _maxRollAngularVelocity = rollsTangentialSpeed * 180.0f / (_rollRadius * Mathf.PI);

        // Unsubscribed again in OnDestroy.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run)
            return;

        // While paused, the audio is paused and the textures stop scrolling.
        if (scene.Paused)
        {
            rollsAudioSource.Pause();
            platformAudioSource.Pause();
            return;
        }

        Common.OffsetTexture(rollsRenderer, rollsMaterialIndex, textureScrollDirection, ref _rollsTextureOffset, RollTargetSpeed * rollsTextureSpeedK);
        Common.OffsetTexture(chainRenderer, chainMaterialIndex, textureScrollDirection, ref _chainTextureOffset, chain.speed * chainTextureSpeedK);

        // The rolls sound is on while |speed| > 0.05. The ratio to the maximum angular velocity
        // sets both volume and pitch, so the default speed gives 1.
        Common.AdjustAudio2(rollsAudioSource, Mathf.Abs(RollTargetSpeed) > 0.05f, minAudioVol, maxAudioVol, RollTargetSpeed / _maxRollAngularVelocity, minAudioPitchRolls, maxAudioPitchRolls, RollTargetSpeed / _maxRollAngularVelocity);

        // At the top, the platform source plays the chain clip scaled by chain.speed / chainSpeed.
        // Below the top, it plays the lift clip scaled by the height fraction.
        bool up = Mathf.Approximately(_currentHeight, PlatformMaxPosition);
        platformAudioSource.clip = up ? chainAudio : platformAudio;
        float audioVol = up ? chain.speed / chainSpeed : _currentHeight / PlatformMaxPosition;
        float minAudioPitch = up ? minAudioPitchChain : minAudioPitchPlatform;
        float maxAudioPitch = up ? maxAudioPitchChain : maxAudioPitchPlatform;
        Common.AdjustAudio2(platformAudioSource, !Mathf.Approximately(_currentHeight, 0), minAudioVol, maxAudioVol, audioVol, minAudioPitch, maxAudioPitch, audioVol);
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
            return;

        // Rotation
        if (Mathf.Abs(RollTargetSpeed) < 0.001f)
        {
            // With the rolls near zero speed, the body is left dynamic. Otherwise it is made
            // kinematic and given a linear velocity.
            rollsRB.IsKinematic = false;
        }
        else
        {
            rollsRB.IsKinematic = true;
            // Converts back from degrees per second to tangential speed. For example, 343.8 *
            // PI/180 * 0.05 ≈ 0.3.
            float tangentialSpeed = RollTargetSpeed * Mathf.Deg2Rad * _rollRadius;
            Matrix rollLV = BulletSharp.Math.Matrix.Translation((rollsTransform.forward * -tangentialSpeed).ToBulletVector3());
            rollsRB.RigidBody.LinearVelocity = rollLV.Origin;
        }

        // Platform going up / down
        if (TargetPosition - _currentHeight == 0 && TargetPosition != 0)
            chain.speed += (ChainTargetSpeed - chain.speed) * timeStep * accelerationK;
        else
            chain.speed = 0;

        // The platform is dynamic only at rest height. While raised, it is kinematic and moved
        // through its transform.
        if (Mathf.Approximately(0, _currentHeight))
            platformRB.IsKinematic = false;
        else
            platformRB.IsKinematic = true;

        // Mathf.Sign(0) is 1. So T > 0 gives +1 (rise), and T ≤ 0 gives −1 (lower).
        _currentHeight += -(Mathf.Sign(-TargetPosition)) * timeStep * risingSpeed;
        // The clamp yields exactly maxPosition, which lets the chain's exact equality test pass
        // once the platform is up.
        _currentHeight = Mathf.Clamp(_currentHeight, 0, PlatformMaxPosition);
        platform.position = _platformZero + platform.up * _currentHeight;
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        // Records the rest pose before any height offset is applied.
        _platformZero = platform.position;
        _platformIdleRot = platform.rotation;

        TargetPosition = 0;
    }

    protected override void ResetState()
    {
        chain.speed = 0;

        _currentHeight = 0;
        platform.position = _platformZero;
        platform.rotation = _platformIdleRot;

        // Each source is paused and then stopped, but only if it is playing.
        if (rollsAudioSource.isPlaying)
        {
            rollsAudioSource.Pause();
            rollsAudioSource.Stop();
        }

        if (platformAudioSource.isPlaying)
        {
            platformAudioSource.Pause();
            platformAudioSource.Stop();
        }

        TargetPosition = 0;
        ChainTargetSpeed = 0;
        RollTargetSpeed = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The world instance is checked for null before unsubscribing.
        if (BtDiscreteDynamicsWorld.Instance != null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
    }
}
