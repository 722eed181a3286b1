/*
 * Simulates a lifting conveyor: a platform moved along a slider constraint's servo, carrying a
 * body of powered rolls that convey parts sitting on it. Start reads the roll radius and the
 * slider limits and subscribes to the physics world's InternalTick. Each physics step pins the
 * rolls body to the platform and, in Run, drives the servo toward PlatformTargetPosition, sets the
 * rolls' velocity and raycasts the two beam sensors. ElevatorBinary and ElevatorAnalogue write
 * RollTargetSpeed and PlatformTargetPosition and read the sensor and position properties. Update
 * only mirrors that state in texture scrolling, audio and emissive lights. OnChangeToRun snapshots
 * the platform so ResetState can restore it.
 */
using UnityEngine;

public class Elevator : ComponentIO
{
    protected override NumberSequence InstanceNumbers
    {
        get {return s_instanceNumbers;}
    }

    void Start()
    {
        // The rolls body's first child must carry a BtCylinderShape; its radius converts between
        // linear conveying speed and roll rotation.
        _rollRadius = rollsRB.transform.GetChild(0).
          GetComponent<BtCylinderShape>().radius;
        // Used only as the divisor that scales rolls audio volume in Update.
        _maxRollAngularVelocity = maxConveyingSpeed / _rollRadius;
        _slider = GetComponentInChildren<BtSliderConstraint>();
        _platformRB = platform.GetComponent<BtRigidBody>();
        // The platform's travel range is the slider's linear limits, and PlatformTargetPosition is
        // clamped to it.
        PlatformMaxPosition = _slider.upperLinLimit;
        PlatformMinPosition = _slider.lowerLinLimit;
        _rollsRenderer = platformMesh.GetComponent<Renderer>();
        // The rolls' offset from the platform is kept so InternalTick can move the rolls body
        // rigidly with the platform.
        _rollsOffset = rollsRB.transform.position-platform.transform.position;
        // True means the beam reaches its reflector, so a fresh elevator starts with no part
        // detected.
        EnterDetected = true;
        ExitDetected = true;
        BtDiscreteDynamicsWorld.Instance.InternalTick +=
          new System.Action<BulletSharp.DynamicsWorld,float>(InternalTick);
    }

    /// <summary>
    /// Runs once per physics step, before Update, so sensors and servo setpoints follow simulation
    /// time rather than frame rate.
    /// </summary>
    private void InternalTick(BulletSharp.DynamicsWorld world,
      float timeStep)
    {
        BulletSharp.Math.Matrix platformWorldTransform =
          _platformRB.RigidBody.WorldTransform;
        // The rolls body is teleported every step, even outside Run, so it never drifts from the
        // platform.
        platformWorldTransform.Origin+=_rollsOffset.ToBulletVector3();
        rollsRB.RigidBody.WorldTransform=platformWorldTransform;
        rollsRB.MotionState.SetWorldTransform(ref platformWorldTransform);
        if (mediator.Current != Contexts.Run)
            return;
        // Example of the clamp below: current 0.5 and requested 1.5 give a setpoint of 0.7, so the
        // servo is never asked to jump more than 0.2 in one step.
        PlatformCurrentPosition = _slider.Constraint.LinearPos;
        if (!_reseted)
            PlatformTargetPosition = Mathf.Clamp(
              PlatformTargetPosition,
              PlatformCurrentPosition-0.2f,
              PlatformCurrentPosition+0.2f);
        else
            _reseted = false;
        _slider.linServoPosSetPoint = PlatformTargetPosition;
        // Tiny residual speeds are snapped to zero so the rolls settle and their audio stays off.
        if (Mathf.Abs(_rollCurrentSpeed) < 0.001f)
            _rollCurrentSpeed = 0.0f;
        // _rollCurrentSpeed is in degrees per second; converting to radians and multiplying by the
        // radius gives surface speed, e.g. 343.8 deg/s with radius 0.05 gives about 0.3.
        float rollVelocity = _rollCurrentSpeed * Mathf.Deg2Rad * _rollRadius;
        BulletSharp.Math.Vector3 rollVelBullet = (
          rollsRB.transform.forward*rollVelocity).ToBulletVector3();
        Ray enterSensorRay = new Ray(enterSensorOrigin.position,
          enterSensorOrigin.right);
        Ray exitSensorRay = new Ray(exitSensorOrigin.position,
          exitSensorOrigin.right);
        BulletLite.BtClosestRayCallback rayResult;
        // Each ray is 1 unit long; only a hit on a mirror-material shape counts as an unbroken
        // beam, and when nothing is hit the previous value is kept.
        if (BulletLite.RayCast(enterSensorRay, out rayResult, 1.0f,
          BtCollisionFilterMasks.IgnoreCamerasAndGizmos,
          BtCollisionFilterGroups.RayCast))
            EnterDetected = rayResult.btShape.material ==
              ShapeMaterial.mirror;
        if (BulletLite.RayCast(exitSensorRay, out rayResult, 1.0f,
          BtCollisionFilterMasks.IgnoreCamerasAndGizmos,
          BtCollisionFilterGroups.RayCast))
            ExitDetected = rayResult.btShape.material ==
              ShapeMaterial.mirror;
        // Adding the platform's velocity keeps the rolls moving with the lift while they convey
        // along their forward axis.
        rollsRB.RigidBody.LinearVelocity = rollVelBullet +
          _platformRB.RigidBody.LinearVelocity;
    }

    protected override void OnChangeToRun()
    {
        SlowPlatform = false;
        // This snapshot is what ResetState restores, so a reset returns the platform to where it
        // was when Run started.
        _platformState = new RBState(platform);
        // Recomputed because the elevator may have been moved while editing.
        _rollsOffset = rollsRB.transform.position-platform.transform.position;
    }
    
    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        // Servo, roll speed and cached position are all zeroed so the next Run starts from rest.
        _slider.linServoPosSetPoint = 0.0f;
        RollTargetSpeed = 0.0f;
        _platformState.Apply(_platformRB, platform);
        if (chainAudioSource.isPlaying)
        {
            chainAudioSource.Pause();
            chainAudioSource.Stop();
        }
        if (rollsAudioSource.isPlaying)
        {
            rollsAudioSource.Pause();
            rollsAudioSource.Stop();
        }
        Common.SetEmissiveColor(emissiveRenderer, outputMaterialIndexEnterSensor,
          beamNotInterrompedColor);
        Common.SetEmissiveColor(emissiveRenderer, outputMaterialIndexExitSensor,
          beamNotInterrompedColor);
        PlatformCurrentPosition = 0.0f;
        PlatformTargetPosition = 0.0f;
        EnterDetected = true;
        ExitDetected = true;
        SlowPlatform = false;
        // Consumed by the next Run-mode InternalTick to skip the 0.2 step clamp once.
        _reseted = true;
    }

    private void Update()
    {
        // Purely presentational; physics and sensors are handled in InternalTick.
        if (mediator.Current!=Contexts.Run)
            return;
        if (scene.Paused)
        {
            if (rollsAudioSource.isPlaying)
                rollsAudioSource.Pause();
            if (chainAudioSource.isPlaying)
                chainAudioSource.Pause();
            return;
        }
        float linearVel = _platformRB.RigidBody.LinearVelocity.Y;
        //Calc the offset for moving the chain
        Common.OffsetTexture(chainRenderer, chainMaterialIndex,
          scrollDirection, ref _chainTextureOffset, -linearVel *
          chainTextureSpeedK);
        Common.OffsetTexture(_rollsRenderer, rollsMaterialIndex,
          scrollDirection, ref _rollsTextureOffset, _rollCurrentSpeed *
          rollTextureSpeedK);
        // Chain volume is the vertical speed divided by 0.3 and, in slow mode, also by
        // slowPlatformSpeedK, so slow motion is not quieter than fast.
        Common.AdjustAudio(chainAudioSource,Mathf.Abs(
          linearVel)>0.001f, minAudioVol,maxAudioVol,
          linearVel/(SlowPlatform? slowPlatformSpeedK:1)/0.3f,
          linearVel*elevatorPitchK);
        Common.AdjustAudio(rollsAudioSource,Mathf.Abs(
          _rollCurrentSpeed)>0.05f,minAudioVol,maxAudioVol,
          _rollCurrentSpeed/_maxRollAngularVelocity,
          _rollCurrentSpeed*rollsPitchK);
        Common.SetEmissiveColor(emissiveRenderer, statusMaterialIndex,
          onColor);
        Common.SetEmissiveColor(emissiveRenderer, outputMaterialIndexEnterSensor,
          EnterDetected ? beamNotInterrompedColor : beamInterrompedColor);
        Common.SetEmissiveColor(emissiveRenderer, outputMaterialIndexExitSensor,
          ExitDetected ? beamNotInterrompedColor : beamInterrompedColor);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The physics world may already be gone during teardown, so unsubscribing is guarded;
        // removing a new delegate works because delegates compare by target and method.
        if (BtDiscreteDynamicsWorld.Instance!=null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -=
              new System.Action<BulletSharp.DynamicsWorld, float>(
              InternalTick);
    }

    /// <summary>
    /// Setting takes a linear speed and stores degrees per second, value*180/(π·r); the getter
    /// returns that stored value, not the linear speed that was set.
    /// </summary>
    public float RollTargetSpeed
    {
        get {return _rollCurrentSpeed;}
        set {_rollCurrentSpeed=value*180.0f/(_rollRadius*Mathf.PI);}            
    }

    public float PlatformTargetPosition
    {
        get {return _platformTargetPosition;}
        // Every write, including the step clamp in InternalTick, is held within the slider's
        // limits.
        set {_platformTargetPosition=Mathf.Clamp(value,PlatformMinPosition,
          PlatformMaxPosition);}            
    }

    public float PlatformCurrentPosition {get; private set;}

    public float PlatformMaxPosition {get; private set;}

    public float PlatformMinPosition {get; private set;}

    public float DefaultRollsSpeed
    {
        get {return defaultConveyingSpeed;}
    }

    public bool SlowPlatform {get; set;}
    public bool EnterDetected {get; private set;}
    public bool ExitDetected {get; private set;}
    public UnityEngine.Transform platform;
    public UnityEngine.Transform platformMesh;
    public BtRigidBody rollsRB;
    /// <summary>
    /// Speed multiplier applied when SlowPlatform is set, used by ElevatorBinary and the chain
    /// audio.
    /// </summary>
    public float slowPlatformSpeedK = 0.2f;
    /// <summary>
    /// Linear lift speed that ElevatorBinary integrates into its target position.
    /// </summary>
    public float platformSpeed = 0.3f;
    public float defaultConveyingSpeed = 0.3f;
    public float maxConveyingSpeed = 3.0f;
    public float minConveyingSpeed = -3.0f;
    public float accelerationK = 0.5f;
    public float rollTextureSpeedK = 0.16f;
    private float _platformTargetPosition;
    private UnityEngine.Vector2 _rollsTextureOffset = UnityEngine.Vector2.zero;
    public float chainTextureSpeedK = 1000.0f;
    private UnityEngine.Vector2 _chainTextureOffset = UnityEngine.Vector2.zero;
    public UnityEngine.Vector2 scrollDirection = new UnityEngine.Vector2(0,-1);
    public float elevatorPitchK = 1.0f;
    public float rollsPitchK = 1.0f;
	
    public float minAudioVol = 0.01f;
	
    public float maxAudioVol = 0.2f;

    public UnityEngine.Renderer emissiveRenderer;
    public int statusMaterialIndex;
    public int outputMaterialIndexEnterSensor;
    public int outputMaterialIndexExitSensor;
    public UnityEngine.Color onColor = UnityEngine.Color.green;
    public UnityEngine.Color beamInterrompedColor = UnityEngine.Color.yellow;
    public UnityEngine.Color beamNotInterrompedColor = UnityEngine.Color.black;
    private static readonly NumberSequence s_instanceNumbers =
      new NumberSequence();
    private BtRigidBody _platformRB;
    private RBState _platformState;
    private float _maxRollAngularVelocity;
    private float _rollCurrentSpeed;
    private UnityEngine.Renderer _rollsRenderer;
    public int rollsMaterialIndex;
    public UnityEngine.Renderer chainRenderer;
    public int chainMaterialIndex;
    public AudioSource chainAudioSource;
    public AudioSource rollsAudioSource;
    public UnityEngine.Transform enterSensorOrigin;
    public UnityEngine.Transform exitSensorOrigin;
    private BtSliderConstraint _slider;
    private float _rollRadius;
    private bool _reseted;
    private UnityEngine.Vector3 _rollsOffset;
}
