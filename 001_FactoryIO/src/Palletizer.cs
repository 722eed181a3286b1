/*
 * Drives a palletizer in a Bullet physics scene from target values that other code sets. Once per
 * physics step, InternalTick moves the chain body with the elevator, turns target speeds and
 * positions into motor and servo settings, updates the limit and sensor flags, and eases the belt
 * and chain speeds toward their targets. Once per frame, Update scrolls the belt and chain
 * textures and sets each sound from how fast its part moves. OnChangeToRun snapshots the moving
 * parts. ResetState, run on the switch back to edit, applies those snapshots, zeroes every target
 * and stops all audio.
 */
using System;
using UnityEngine;

public class Palletizer : ComponentIO
{
    /// <summary>
    /// Static, so every Palletizer instance draws from the same sequence returned by
    /// InstanceNumbers.
    /// </summary>
    [SerializeField] private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    public Transform turner;
    public AudioSource turnerAudio;

    /// <summary>
    /// Fields marked NonSerialized are looked up in Start or built in OnChangeToRun rather than
    /// stored with the scene.
    /// </summary>
    [NonSerialized] private BtHingeConstraint _turnerHinge;
    [NonSerialized] private BtRigidBody _turnerRB;
    [NonSerialized] private RBState _turnerState;

    public Transform pusher;
    public AudioSource pusherAudio;

    [NonSerialized] private BtSliderConstraint _pusherSlider;
    [NonSerialized] private BtRigidBody _pusherRB;
    [NonSerialized] private RBState _pusherState;

    public Transform clamper1;
    public AudioSource clampersAudio;

    [NonSerialized] private BtSliderConstraint _clamper1Slider;
    [NonSerialized] private BtRigidBody _clamper1RB;
    [NonSerialized] private RBState _clamper1State;

    public Transform clamper2;

    [NonSerialized] private BtSliderConstraint _clamper2Slider;
    [NonSerialized] private BtRigidBody _clamper2RB;
    [NonSerialized] private RBState _clamper2State;

    public Transform stripperPlate1;
    public AudioSource stripperPlateAudio;

    [NonSerialized] private BtSliderConstraint _stripperPlate1Slider;
    [NonSerialized] private BtRigidBody _stripperPlate1RB;
    [NonSerialized] private RBState _stripperPlate1State;

    public Transform stripperPlate2;

    [NonSerialized] private BtSliderConstraint _stripperPlate2Slider;
    [NonSerialized] private BtRigidBody _stripperPlate2RB;
    [NonSerialized] private RBState _stripperPlate2State;

    public Transform elevator;
    public AudioSource elevatorAudio;

    public Transform elavatorFrontSensor;
    public Transform elevatorBackSensor;

    [NonSerialized] private BtSliderConstraint _elevatorSlider;
    [NonSerialized] private BtRigidBody _elevatorRB;
    [NonSerialized] private RBState _elevatorState;

    public Transform beltRB;
    public AudioSource beltAudio;
    public Renderer beltRenderer;
    public int beltMaterialIndex;

    public AudioSource chainAudio;
    public Renderer chainRenderer;
    public int chainMaterialIndex;

    public BtRigidBody beltRBK;
    public BtRigidBody chainsRBK;

    public float bodiesSpeed = 2f;
    public float turnerSpeed = 50f;
    public float pusherSpeed = 0.4f;
    public float clampersSpeed = 0.1f;
    public float beltSpeed = 2f;
    public float beltAcceleration = 10f;
    public float beltTextureSpeedK = 1f;

    public Vector2 textureScrollDirection = new Vector2(0f, 1f);

    /// <summary>
    /// Running offset that Common.OffsetTexture advances by ref each frame; _chainTextureOffset
    /// works the same way.
    /// </summary>
    private Vector2 _beltTextureOffset = Vector2.zero;

    public float chainSpeed = 0.3f;
    public float accelerationK = 10f;
    public float chainTextureSpeedK = 20f;

    private Vector2 _chainTextureOffset = Vector2.zero;

    public float beltPitchK = 1f;
    public float elevatorPitchK = 1f;
    public float stripperPitchK = 2f;
    public float clamperPitchK = 10f;
    public float chainPitchK = 1f;
    public float turnerPitchK = 0.5f;
    public float pusherPitchK = 1f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;

    /// <summary>
    /// Set by ResetState so the first run tick afterwards skips the target clamping in
    /// InternalTick, then cleared there.
    /// </summary>
    private bool _reseted;

    public float TurnerTargetSpeed { get; set; }
    public float PusherTargetSpeed { get; set; }

    public float PusherBarDefaultSpeed { get; private set; }
    public bool PusherLimit { get; private set; }

    public float ClampersTargetSpeed { get; set; }

    public float ClampBarsDefaultSpeed { get; private set; }
    public bool Clamped { get; private set; }

    public float StripperPlateUpperLimit => _stripperPlate1Slider.upperLinLimit;
    public float StripperPlateLowerLimit => _stripperPlate1Slider.lowerLinLimit;
    public float StripperPlateTargetPos { get; set; }
    public bool StripperPlateLimit { get; private set; }

    public float ChainTargetSpeed { get; set; }

    public float ChainDefaultSpeed { get; private set; }
    public float BeltTargetSpeed { get; set; }

    public float BeltDefaultSpeed { get; private set; }
    public float ElevatorTargetPos { get; set; }
    public bool ElevatorMoving { get; private set; }

    public float ElevatorUpperLimit => _elevatorSlider.upperLinLimit;
    public float ElevatorLowerLimit => _elevatorSlider.lowerLinLimit;
    public bool ElevatorFrontSensor { get; private set; }
    public bool ElevatorBackSensor { get; private set; }

    /// <summary>
    /// Fixed distance from the elevator to the chain body, taken once in Start and added to the
    /// elevator's transform every physics tick.
    /// </summary>
    private Vector3 _elevatorOffset;

    private void Start()
    {
        // Pusher, elevator, clampers and stripper plates get their constraint and rigid body from
        // their own transforms, but the turner hinge is the first BtHingeConstraint found under
        // this object.
        _pusherSlider = pusher.GetComponent<BtSliderConstraint>();
        _pusherRB = pusher.GetComponent<BtRigidBody>();

        _elevatorSlider = elevator.GetComponent<BtSliderConstraint>();
        _elevatorRB = elevator.GetComponent<BtRigidBody>();

        _clamper1Slider = clamper1.GetComponent<BtSliderConstraint>();
        _clamper1RB = clamper1.GetComponent<BtRigidBody>();

        _clamper2Slider = clamper2.GetComponent<BtSliderConstraint>();
        _clamper2RB = clamper2.GetComponent<BtRigidBody>();

        _stripperPlate1Slider = stripperPlate1.GetComponent<BtSliderConstraint>();
        _stripperPlate1RB = stripperPlate1.GetComponent<BtRigidBody>();

        _stripperPlate2Slider = stripperPlate2.GetComponent<BtSliderConstraint>();
        _stripperPlate2RB = stripperPlate2.GetComponent<BtRigidBody>();

        _turnerHinge = GetComponentInChildren<BtHingeConstraint>();
        _turnerRB = turner.GetComponent<BtRigidBody>();

        // The inspector speeds become the defaults the operating mode scales by ±1; chainSpeed and
        // beltSpeed are later reused as the current eased speeds.
        ChainDefaultSpeed = chainSpeed;
        BeltDefaultSpeed = beltSpeed;
        ClampBarsDefaultSpeed = clampersSpeed;
        PusherBarDefaultSpeed = pusherSpeed;

        PusherLimit = true;
        StripperPlateLimit = true;

        _elevatorOffset = chainsRBK.transform.position - elevator.transform.position;

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    /// <summary>
    /// Runs on every physics step of the dynamics world, subscribed in Start and removed in
    /// OnDestroy.
    /// </summary>
    private void InternalTick(BulletSharp.DynamicsWorld world, float timeStep)
    {
        // Done before the Run check, so the chain body follows the elevator in every context; the
        // motion state is set too so both hold the same transform.
        var chainWT = _elevatorRB.RigidBody.WorldTransform;
        chainWT.Origin += _elevatorOffset.ToBulletVector3();
        chainsRBK.RigidBody.WorldTransform = chainWT;
        chainsRBK.MotionState.SetWorldTransform(ref chainWT);

        if (mediator.Current != Contexts.Run)
            return;

        // called first time after edit context to run context changing
        if (!_reseted)
        {
            // On every run tick except the first one after a reset, a target is held within 0.6 of
            // where the slider actually is. For example, with the elevator at 1.0 and a target of
            // 3.0, the target becomes 1.6.
            StripperPlateTargetPos = Mathf.Clamp(StripperPlateTargetPos, _stripperPlate1Slider.Constraint.LinearPos - 0.6f, _stripperPlate1Slider.Constraint.LinearPos + 0.6f);
            ElevatorTargetPos = Mathf.Clamp(ElevatorTargetPos, _elevatorSlider.Constraint.LinearPos - 0.6f, _elevatorSlider.Constraint.LinearPos + 0.6f);
        }
        else
            _reseted = false;

        // TurnerTargetSpeed is ±1 from the operating mode, so the hinge runs at ±turnerSpeed, ±50
        // with the defaults.
        _turnerHinge.targetVelocity = TurnerTargetSpeed * turnerSpeed;

        _pusherSlider.targetLinMotorVelocity = PusherTargetSpeed;
        // True when the pusher is within 0.002 of either end of its slider range; Start and
        // ResetState also set it true.
        PusherLimit = Mathf.Abs(_pusherSlider.Constraint.LinearPos - _pusherSlider.upperLinLimit) < 0.002f
            || Mathf.Abs(_pusherSlider.Constraint.LinearPos - _pusherSlider.lowerLinLimit) < 0.002f;

        ClampItems(ClampersTargetSpeed, timeStep);

        MoveStripperPlate(StripperPlateTargetPos, timeStep);
        MoveElevator(ElevatorTargetPos, timeStep);

        Ray elevatorFrontRay = new Ray(elavatorFrontSensor.position, elavatorFrontSensor.right);
        Ray elevatorBackRay = new Ray(elevatorBackSensor.position, elevatorBackSensor.right);

        // Each sensor is a 0.4-long ray cast along its transform's right axis.
        ElevatorBackSensor = BulletLite.RayCast(elevatorBackRay, 0.4f, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
        ElevatorFrontSensor = BulletLite.RayCast(elevatorFrontRay, 0.4f, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);

        // A speed below 0.001 is snapped to zero, then the speed closes timeStep*beltAcceleration
        // of the gap to its target. With a target of 2, a timeStep of 0.01 and an acceleration of
        // 10, the speed goes 0 → 0.2 → 0.38.
        if (Mathf.Abs(beltSpeed) < 0.001f)
            beltSpeed = 0f;
        beltSpeed += (BeltTargetSpeed - beltSpeed) * timeStep * beltAcceleration;

        if (Mathf.Abs(chainSpeed) < 0.001f)
            chainSpeed = 0f;
        chainSpeed += (ChainTargetSpeed - chainSpeed) * timeStep * accelerationK;

        beltRBK.RigidBody.LinearVelocity = (beltRB.transform.forward * beltSpeed).ToBulletVector3();
        // The chain velocity is the elevator's velocity plus the chain's own speed along its
        // forward axis, so the chain carries the elevator's motion as well.
        chainsRBK.RigidBody.LinearVelocity = _elevatorRB.RigidBody.LinearVelocity + (chainsRBK.transform.forward * chainSpeed).ToBulletVector3();
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        // Poses are captured when entering Run, so ResetState can apply them again when returning
        // to edit.
        _turnerState = new RBState(turner);
        _pusherState = new RBState(pusher);
        _elevatorState = new RBState(elevator);
        _clamper1State = new RBState(clamper1);
        _clamper2State = new RBState(clamper2);
        _stripperPlate1State = new RBState(stripperPlate1);
        _stripperPlate2State = new RBState(stripperPlate2);

        PusherTargetSpeed = 0f;
    }

    protected override void ResetState()
    {
        _turnerHinge.servoAngleSetPoint = 0f;
        _clamper2Slider.linServoPosSetPoint = 0f;
        _stripperPlate2Slider.linServoPosSetPoint = 0f;
        // Chained assignments zero both the servo set point and the matching public target, so the
        // next run does not move toward an old target.
        ElevatorTargetPos = _elevatorSlider.linServoPosSetPoint = 0f;
        PusherTargetSpeed = _pusherSlider.linServoPosSetPoint = 0f;
        ClampersTargetSpeed = _clamper1Slider.linServoPosSetPoint = 0f;
        StripperPlateTargetPos = _stripperPlate1Slider.linServoPosSetPoint = 0f;

        // These snapshots exist only after OnChangeToRun, so ResetState needs a run to have
        // started first.
        _turnerState.Apply(_turnerRB, turner);
        _pusherState.Apply(_pusherRB, pusher);
        _elevatorState.Apply(_elevatorRB, elevator);
        _clamper1State.Apply(_clamper1RB, clamper1);
        _clamper2State.Apply(_clamper2RB, clamper2);
        _stripperPlate1State.Apply(_stripperPlate1RB, stripperPlate1);
        _stripperPlate2State.Apply(_stripperPlate2RB, stripperPlate2);

        ElevatorMoving = false;
        PusherLimit = true;
        Clamped = false;
        StripperPlateLimit = true;

        // Each source is paused and then stopped; only sources that are playing are touched.
        if (pusherAudio.isPlaying)
        {
            pusherAudio.Pause();
            pusherAudio.Stop();
        }

        if (clampersAudio.isPlaying)
        {
            clampersAudio.Pause();
            clampersAudio.Stop();
        }

        if (turnerAudio.isPlaying)
        {
            turnerAudio.Pause();
            turnerAudio.Stop();
        }

        if (stripperPlateAudio.isPlaying)
        {
            stripperPlateAudio.Pause();
            stripperPlateAudio.Stop();
        }

        if (elevatorAudio.isPlaying)
        {
            elevatorAudio.Pause();
            elevatorAudio.Stop();
        }

        if (beltAudio.isPlaying)
        {
            beltAudio.Pause();
            beltAudio.Stop();
        }

        if (chainAudio.isPlaying)
        {
            chainAudio.Pause();
            chainAudio.Stop();
        }

        _reseted = true;
    }

    private void Update()
    {
        if (mediator.Current != Contexts.Run)
            return;

        // While the scene is paused, sounds are paused and textures are not scrolled. Pause leaves
        // each source able to carry on from the same point.
        if (scene.Paused)
        {
            if (clampersAudio.isPlaying)
                clampersAudio.Pause();
            if (pusherAudio.isPlaying)
                pusherAudio.Pause();
            if (turnerAudio.isPlaying)
                turnerAudio.Pause();
            if (stripperPlateAudio.isPlaying)
                stripperPlateAudio.Pause();
            if (elevatorAudio.isPlaying)
                elevatorAudio.Pause();
            if (chainAudio.isPlaying)
                chainAudio.Pause();
            if (beltAudio.isPlaying)
                beltAudio.Pause();

            return;
        }

        // The belt offset uses the negated speed, so for the same sign of speed the belt and chain
        // textures scroll in opposite directions.
        Common.OffsetTexture(beltRenderer, beltMaterialIndex, textureScrollDirection, ref _beltTextureOffset, -beltSpeed * beltTextureSpeedK);
        Common.OffsetTexture(chainRenderer, chainMaterialIndex, textureScrollDirection, ref _chainTextureOffset, chainSpeed * chainTextureSpeedK);

        float elValH = _elevatorRB.RigidBody.LinearVelocity.Y;
        // Clamper, pusher and stripper velocities are converted to Unity vectors and passed
        // through each part's TransformDirection before one component is read; the elevator uses
        // the world Y velocity and the turner the length of its angular velocity.
        float clVal = clamper1.TransformDirection(_clamper1RB.RigidBody.LinearVelocity.ToUnityVector3()).x;
        float pVal = pusher.TransformDirection(_pusherRB.RigidBody.LinearVelocity.ToUnityVector3()).z;
        float spVal = stripperPlate1.TransformDirection(_stripperPlate1RB.RigidBody.LinearVelocity.ToUnityVector3()).x;
        float tVal = _turnerRB.RigidBody.AngularVelocity.Length;

        // Each call gets an on/off test from a small speed threshold, the volume range, the speed
        // divided by a per-part constant, and the speed times that part's pitch factor. The
        // stripper plate uses a larger threshold and four times the maximum volume.
        Common.AdjustAudio(elevatorAudio, Mathf.Abs(elValH) > 0.001f, minAudioVol, maxAudioVol, elValH / 0.8f, elValH * elevatorPitchK);
        Common.AdjustAudio(clampersAudio, Mathf.Abs(clVal) > 0.001f, minAudioVol, maxAudioVol, clVal / 2f, clVal * clamperPitchK);
        Common.AdjustAudio(pusherAudio, Mathf.Abs(pVal) > 0.001f, minAudioVol, maxAudioVol, pVal / 2f, pVal * pusherPitchK);
        Common.AdjustAudio(stripperPlateAudio, Mathf.Abs(spVal) > 0.01f, minAudioVol, maxAudioVol * 4f, spVal / 0.4f, spVal * stripperPitchK);
        Common.AdjustAudio(turnerAudio, Mathf.Abs(tVal) > 0.001f, minAudioVol, maxAudioVol, tVal / 2f, tVal * turnerPitchK);
        // Belt and chain pass fixed values of 1 and their pitch factor, so only the 0.05 speed
        // threshold depends on their motion.
        Common.AdjustAudio(beltAudio, Mathf.Abs(beltSpeed) > 0.05f, minAudioVol, maxAudioVol, 1f, beltPitchK);
        Common.AdjustAudio(chainAudio, Mathf.Abs(chainSpeed) > 0.05f, minAudioVol, maxAudioVol, 1f, chainPitchK);
    }

    /// <summary>
    /// Both clampers get the same motor velocity. Clamped is true when either clamper is within
    /// 0.002 of its upper limit.
    /// </summary>
    private void ClampItems(float target, float timeStep)
    {
        _clamper1Slider.targetLinMotorVelocity = target;
        _clamper2Slider.targetLinMotorVelocity = target;

        Clamped = _clamper2Slider.Constraint.LinearPos > _clamper2Slider.upperLinLimit - 0.002f
            || _clamper1Slider.Constraint.LinearPos > _clamper1Slider.upperLinLimit - 0.002f;
    }

    /// <summary>
    /// The servo set point moves toward the target by at most bodiesSpeed*timeStep per tick, for
    /// example 2*0.02 = 0.04. Both plates share that step, but StripperPlateLimit is read from
    /// plate 1 only.
    /// </summary>
    private void MoveStripperPlate(float target, float timeStep)
    {
        float val = bodiesSpeed * timeStep;
        _stripperPlate1Slider.linServoPosSetPoint = Mathf.MoveTowards(_stripperPlate1Slider.linServoPosSetPoint, target, val);
        _stripperPlate2Slider.linServoPosSetPoint = Mathf.MoveTowards(_stripperPlate2Slider.linServoPosSetPoint, target, val);

        StripperPlateLimit = Mathf.Abs(_stripperPlate1Slider.Constraint.LinearPos - _stripperPlate1Slider.upperLinLimit) < 0.002f
            || Mathf.Abs(_stripperPlate1Slider.Constraint.LinearPos - _stripperPlate1Slider.lowerLinLimit) < 0.002f;
    }

    private void MoveElevator(float target, float timeStep)
    {
        // Measured from the elevator's actual position rather than the set point, so
        // ElevatorMoving stays true until the body itself is within 0.001 of the target.
        float offset = Mathf.Abs(_elevatorSlider.Constraint.LinearPos - target);
        float val = bodiesSpeed * timeStep;

        _elevatorSlider.linServoPosSetPoint = Mathf.MoveTowards(_elevatorSlider.linServoPosSetPoint, target, val);
        ElevatorMoving = offset > 0.001f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Checked for null so teardown does not fail if the dynamics world instance is already
        // gone.
        if (BtDiscreteDynamicsWorld.Instance != null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
    }
}
