using BulletSharp;
using UnityEngine;

/// <summary>
/// Turntable machine: a rotor that turns between two end angles 90 degrees apart, carrying driven
/// rollers, with four limit-switch feedback signals.
/// </summary>
public class Turntable : ComponentIO
{
    #region Feedback signals

    public bool LimitSwitch0 { get; private set; }

    public bool LimitSwitch90 { get; private set; }

    public bool FrontLimitSwitch { get; private set; }

    public bool BackLimitSwitch { get; private set; }

    #endregion Feedback signals

    public Transform middleRolls;
    public BtRigidBody rollsRB;
    public int materialIndex;

    public AudioSource rotorAudio;
    public AudioSource rollsAudio;

    public float defaultConveyingSpeed = .3f;
    public float minConveyingSpeed = -.8f;
    public float maxConveyingSpeed = .8f;

    public float textureSpeedK = .00275f;
    public Vector2 textureScrollDirection = new Vector2(0, -1);
    private Vector2 _rollsTexOffset = Vector2.zero;

    public float rollsPitchK = 500f;
    public float rotorPitchK = 20f;

    public float sensorsRange = .02f;

    public Transform rotor;
    public Transform frontSensorOrigin;
    public Transform backSensorOrigin;

    #region My fields

    private BtRigidBody _rotorRB;
    private RBState _rotorState;

    private Renderer _rollsRenderer;
    private float _rollRadius;

    private float _rollsTargetSpeed;
    private float _rollsCurrentSpeed;
    private BulletSharp.Math.Vector3 _rollsTangentialVelocity;

    private float _minRotorRotation;
    private float _maxRotorRotation;

    private float _rotorCurrentSpeed;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    public float TargetRotorRotation { get; set; }
    public float CurrentRotorRotation { get; private set; }

    public float MinRotorRotation => _minRotorRotation;
    public float MaxRotorRotation => _maxRotorRotation;

    public float turnSpeed = 20f;

    public float RollTargetSpeed
    {
        get => _rollsTargetSpeed;
        // Converts a linear conveying speed into degrees per second for a roll of this radius.
        // Example: 0.3 m/s with radius 0.02 gives 0.3 * 180 / (0.02 * PI), about 859 deg/s. A zero
        // radius (before Start runs) would give infinity.
        set => _rollsTargetSpeed = value * 180f / (_rollRadius * Mathf.PI);
    }
    public float RollDefaultSpeed => defaultConveyingSpeed;

    #endregion My fields

    #region MonoBehaviour LifeCycle

    // Use this for initialization
    private void Start()
    {
        // The third child of middleRolls must carry the cylinder shape; its radius sets the speed
        // conversions.
        BtCylinderShape roll = middleRolls.GetChild(2).GetComponent<BtCylinderShape>();
        _rollRadius = roll.radius;

        // Turn ON limit switch reflective sensor on default rotor's rotation.
        LimitSwitch0 = true;

        _rotorRB = rotor.GetComponent<BtRigidBody>();
        _rollsRenderer = rotor.GetComponent<Renderer>();
        _minRotorRotation = rotor.transform.localRotation.eulerAngles.y;
        // The 90 end lies 90 degrees below the start angle, in [0, 360) as eulerAngles.y reports
        // it, so a start of 0 gives 270.
        _maxRotorRotation = Mathf.Repeat(_minRotorRotation - 90f, 360f);

        // Sensors and motion are stepped with Bullet's internal tick, not with Unity frames, so
        // they follow the physics timestep.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    // Bullet InternalTick event.
    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        // Updated even outside Run so that the operating modes read a current angle.
        CurrentRotorRotation = rotor.transform.localRotation.eulerAngles.y;

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Using Bullet integereted ray cast for the limit switch sensors.
        Ray frontSensorRay = new Ray(frontSensorOrigin.position, frontSensorOrigin.up);
        Ray backSensorRay = new Ray(backSensorOrigin.position, backSensorOrigin.up);

        FrontLimitSwitch = BulletLite.RayCast(frontSensorRay, sensorsRange, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
        BackLimitSwitch = BulletLite.RayCast(backSensorRay, sensorsRange, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);

        // Approximately in between [0, 90] to avoid recieved garbage and triggering incorrect limit switch sensor values. It's better to use areas instead of '==' between floating points.
        LimitSwitch90 = Mathf.Approximately(rotor.transform.localRotation.eulerAngles.y, _maxRotorRotation);
        LimitSwitch0 = Mathf.Approximately(rotor.transform.localRotation.eulerAngles.y, _minRotorRotation);

        // Sensors are read before the move, so they reflect the pose from the previous tick.
        ApplyMovement(timeStep);
    }

    private void ApplyMovement(float timeStep)
    {
        Quaternion initialRotation = rotor.transform.localRotation;
        // The step is capped at turnSpeed * timeStep degrees. Example: 20 deg/s over a 1/60 s step
        // is about 0.33 degrees.
        Quaternion targetRotation = Quaternion.RotateTowards(initialRotation, Quaternion.Euler(0.0f, TargetRotorRotation, 0.0f), turnSpeed * timeStep);

        // Finding the rotation that transform initial to target. In other words, ignoring addtitional rotations.
        Quaternion relativeRotation = targetRotation * Quaternion.Inverse(initialRotation);

        // Bullet API fix
        if (Quaternion.Dot(relativeRotation, new Quaternion(0, 0, 0, -1)) > 0.999999f)
        {
            relativeRotation = Quaternion.identity;
        }

        //Convert the quaternion into x,y,z representation
        relativeRotation.ToAngleAxis(out float angleInDegrees, out Vector3 rotationAxis);

        // If we are going to complete rotation on whole timeStep - we don't need extra velocity.
        _rotorCurrentSpeed = angleInDegrees / timeStep;

        // Transform velocity to angular velocity representation.
        Vector3 rotorAngularVeclocity = rotationAxis * (Mathf.Deg2Rad * _rotorCurrentSpeed);

        bool nonZero = !Mathf.Approximately(_rotorCurrentSpeed, 0);

        if (!nonZero)
        {
            rotorAngularVeclocity = Vector3.zero;
        }

        // The rotor is kinematic only while it turns. When idle it goes back to being dynamic.
        _rotorRB.IsKinematic = nonZero;

        rotor.transform.localRotation = targetRotation;

        _rotorRB.RigidBody.AngularVelocity = rotorAngularVeclocity.ToBulletVector3();

        // The rolls take the target speed at once, with no ramp.
        _rollsCurrentSpeed = _rollsTargetSpeed;

        // Release the rollers only if they are idle and the rotor is not kinematic.
        if (Mathf.Abs(_rollsCurrentSpeed) < 0.001f && !_rotorRB.IsKinematic)
        {
            // Rolls become dynamic only when both the rolls and the rotor are idle.
            rollsRB.IsKinematic = false;
            _rollsCurrentSpeed = 0;

            return;
        }

        rollsRB.IsKinematic = true;

        // degrees = _rollsCurrentSpeed * Mathf.Deg2Rad (angular velocity)
        // RollTangentialVelocity = angular speed * radius
        // this is it, but bullets wants m/s = rad/s * m
        float rollSpeed = _rollsCurrentSpeed * Mathf.Deg2Rad * _rollRadius;

        _rollsTangentialVelocity = (middleRolls.forward * rollSpeed).ToBulletVector3();

        rollsRB.RigidBody.LinearVelocity = _rollsTangentialVelocity;
        // The rolls copy the rotor's spin so that a turning rotor carries them along.
        rollsRB.RigidBody.AngularVelocity = _rotorRB.RigidBody.AngularVelocity;
    } 

    // Update is called once per frame
    void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        if (scene.Paused)
        {
            // Pause audio.
            if (rollsAudio.isPlaying)
            {
                rollsAudio.Pause();
            }
            if (rotorAudio.isPlaying)
            {
                rotorAudio.Pause();
            }

            return;
        }

        #region conveyor belt texture and audio update
        Common.OffsetTexture(_rollsRenderer, materialIndex, textureScrollDirection, ref _rollsTexOffset, _rollsCurrentSpeed * textureSpeedK);

        Common.AdjustAudio(rotorAudio, !Mathf.Approximately(_rotorCurrentSpeed, 0), 0, rotorAudio.volume, 1, _rotorCurrentSpeed / rotorPitchK);
        // The sign of the speed goes into pitch, so reversing the rolls gives a negative value.
        Common.AdjustAudio(rollsAudio, Mathf.Abs(_rollsCurrentSpeed) > 0.05f, 0, rollsAudio.volume, 1, _rollsCurrentSpeed / rollsPitchK);
        #endregion conveyor belt texture and audio update
    }

    #endregion MonoBehaviour LifeCycle

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            // The world can already be destroyed at teardown, hence the null check.
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    protected override void OnChangeToRun()
    {
        // Each run starts with the rotor commanded to the 0 end.
        TargetRotorRotation = MinRotorRotation;

        // Store transform of the holder at current time.
        _rotorState = new RBState(rotor);
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        // These match the idle rotor at its start angle.
        LimitSwitch0 = true;
        LimitSwitch90 = false;
        FrontLimitSwitch = false;
        BackLimitSwitch = false;

        // Rollers.
        if (rollsAudio.isPlaying)
        {
            rollsAudio.Pause();
            rollsAudio.Stop();
        }

        // Rotor.
        if (rotorAudio.isPlaying)
        {
            rotorAudio.Pause();
            rotorAudio.Stop();
        }

        // Reestore previous position and rotation of the holder. This is important to avoid random turned holder.
        _rotorState.Apply(_rotorRB, rotor);
    }
} 
