/*
 * Drives a simulated pick-and-place gantry: the beam, head and picker are Bullet slider
 * constraints and the gripper is a hinge, each steered by moving its servo set point. Start caches
 * the constraints and their limits and hooks InternalTick into the physics tick. There, targets
 * written by an operating mode become set points, positions are reported on a 0 to 10 scale, a
 * downward ray flags boxes of listed materials, and suction ties the box on with a slider
 * constraint. Update draws the sensor ray and drives the sounds. OnChangeToRun snapshots the
 * bodies, and ResetState, run on return to Edit, restores them.
 */
using BulletSharp;
using System;
using UnityEngine;

public class PickNPlace : ComponentIO
{
    [SerializeField] public Transform beam;
    private BtSliderConstraint _beamSlider;
    private BtRigidBody _beamRB;
    /// <summary>
    /// Body snapshot taken in OnChangeToRun and reapplied by ResetState; the head, picker and
    /// gripper states follow the same pattern.
    /// </summary>
    private RBState _beamState;

    [SerializeField] public Transform head;
    private BtSliderConstraint _headSlider;
    private BtRigidBody _headRB;
    private RBState _headState;

    [SerializeField] public Transform picker;
    private BtSliderConstraint _pickerSlider;
    private BtRigidBody _pickerRB;
    private RBState _pickerState;

    [SerializeField] public Transform gripper;
    private BtHingeConstraint _gripperHinge;
    private BtRigidBody _gripperRB;
    private RBState _gripperState;

    [SerializeField] public Transform boxDetectorOrigin;
    [SerializeField] public AudioSource headAudio;
    [SerializeField] public AudioSource beamAudio;
    [SerializeField] public AudioSource pickerAudio;
    [SerializeField] public AudioSource gripperAudio;
    [SerializeField] public AudioSource suctionAudioSource;
    [SerializeField] public AudioClip notGrabbingAudio;
    [SerializeField] public AudioClip suckingAudio;
    [SerializeField] public AudioClip grabbingAudio;
    /// <summary>
    /// Largest change of each slider's set point per second; at 2 with a 1/60 s step the set point
    /// moves about 0.033 per tick.
    /// </summary>
    [SerializeField] public float bodiesSpeed = 2f;
    /// <summary>
    /// Largest change of the hinge servo angle per second, used the same way in TurnGripper.
    /// </summary>
    [SerializeField] public float gripperSpeed = 100f;
    /// <summary>
    /// Reach of the box detector ray and of each of the six grab rays.
    /// </summary>
    [SerializeField] public float maxDistanceToGrab = 0.1f;
    /// <summary>
    /// Only its square, kept in _sqrDetectionDistance, is compared, so no square root is taken per
    /// tick.
    /// </summary>
    [SerializeField] public float detectionDistance = 0.001f;
    /// <summary>
    /// Scales the upward force, box mass times this value, applied once per grab ray that hits the
    /// box.
    /// </summary>
    [SerializeField] public float forceK = 0.5f;
    /// <summary>
    /// Impulse threshold written onto the grab constraint every tick while grabbing; once Bullet
    /// disables the constraint, the box is released.
    /// </summary>
    [SerializeField] public float breakImpulse = 50f;
    [SerializeField] public float headPitchK = 1f;
    [SerializeField] public float pickerPitchK = 1f;
    [SerializeField] public float beamPitchK = 1f;
    [SerializeField] public float gripperPitchK = 1f;
    [SerializeField] public float suctionPitchK = 1f;
    [SerializeField] public float minAudioVol = 0.01f;
    [SerializeField] public float maxAudioVol = 0.2f;
    [SerializeField] public ShapeMaterial[] detectableMaterials;
    [SerializeField] public Color grabLineColor = Color.red;
    [SerializeField] public Material lineMaterial;
    [SerializeField] public float lineWidth = 0.2f;

    /// <summary>
    /// Body hit by the last successful grab ray; Release does not clear it.
    /// </summary>
    private BtRigidBody _boxRB;
    private BtSliderConstraint _grabConstraint;
    /// <summary>
    /// Its direction is set once in Start; only the origin changes per ray.
    /// </summary>
    private Ray _grabRay;
    private LineRenderer _grabLine;
    private Vector3[] _grabRaysOrigins = new Vector3[6];

    private bool _isGrabbing;
    private bool _isBeamMoving;
    private bool _isHeadMoving;
    /// <summary>
    /// Set by ResetState so the next physics tick skips the target clamp.
    /// </summary>
    private bool _hasReset;
    private float _sqrDetectionDistance;

    /// <summary>
    /// Every PickNPlace shares the one static sequence through this override.
    /// </summary>
    protected override NumberSequence InstanceNumbers { get { return s_instanceNumbers; } }
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    /// <summary>
    /// Must run before the first physics tick, since InternalTick relies on the cached constraints,
    /// bodies and limits; the tick hook is added last, after everything it uses is set.
    /// </summary>
    void Start()
    {
        _beamSlider = beam.GetComponent<BtSliderConstraint>();
        BeamUpperLimit = _beamSlider.upperLinLimit;
        BeamLowerLimit = _beamSlider.lowerLinLimit;
        _beamRB = beam.GetComponent<BtRigidBody>();

        _pickerSlider = picker.GetComponent<BtSliderConstraint>();
        PickerUpperLimit = _pickerSlider.upperLinLimit;
        PickerLowerLimit = _pickerSlider.lowerLinLimit;
        _pickerRB = picker.GetComponent<BtRigidBody>();

        _headSlider = head.GetComponent<BtSliderConstraint>();
        HeadUpperLimit = _headSlider.upperLinLimit;
        HeadLowerLimit = _headSlider.lowerLinLimit;
        _headRB = head.GetComponent<BtRigidBody>();

        _gripperHinge = gripper.GetComponent<BtHingeConstraint>();
        GripperUpperLimit = _gripperHinge.high;
        _gripperRB = gripper.GetComponent<BtRigidBody>();

        // Matches an unturned hinge, which TurnGripper also reports as at a limit.
        GripperLimitReached = true;

        _grabRay = new Ray();
        // Captured once, so later turns of boxDetectorOrigin don't change the grab ray direction.
        _grabRay.direction = boxDetectorOrigin.up;

        _sqrDetectionDistance = detectionDistance * detectionDistance;

        // The line is parented to this object and shown by Update only in Edit or sensor debug
        // mode.
        _grabLine = new GameObject("GrabLine").AddComponent<LineRenderer>();
        _grabLine.transform.parent = transform;
        _grabLine.material = lineMaterial;
        _grabLine.startWidth = _grabLine.endWidth = lineWidth;

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;

    }

    /// <summary>
    /// Runs each physics step but does nothing outside Run. The order matters: set points move
    /// first, then positions are read back, then detection feeds the grab logic, which attaches,
    /// keeps or drops the box constraint.
    /// </summary>
    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }
        else
        {
            if (_hasReset)
            {
                _hasReset = false;
            }
            else
            {
                // Rewrites each stored target to within 0.6 of the slider's current position, so a
                // far target is approached in steps; e.g. at 1.0 a target of 3.0 becomes 1.6.
                // Skipped once after a reset so the zeroed targets stand.
                BeamTargetPos = Mathf.Clamp(BeamTargetPos, _beamSlider.Constraint.LinearPos - 0.6f, _beamSlider.Constraint.LinearPos + 0.6f);
                HeadTargetPos = Mathf.Clamp(HeadTargetPos, _headSlider.Constraint.LinearPos - 0.6f, _headSlider.Constraint.LinearPos + 0.6f);
                PickerTargetPos = Mathf.Clamp(PickerTargetPos, _pickerSlider.Constraint.LinearPos - 0.6f, _pickerSlider.Constraint.LinearPos + 0.6f);
            }

            MoveBeam(BeamTargetPos, timeStep);
            BeamCurrentPosition = CalculateBeamPosition();

            MoveHead(HeadTargetPos, timeStep);
            HeadCurrentPosition = CalculateHeadPosition();

            // Horizontal motion means beam or head; picker motion sets MovingVertically inside
            // MovePicker.
            MovingHorizontally = _isBeamMoving || _isHeadMoving;

            MovePicker(PickerTargetPos, timeStep);
            PickerCurrentPosition = CalculatePickerPosition();

            TurnGripper(TurnTargetRot, timeStep);

            // Uses the non-interpolated physics position, unlike the Update preview, and starts
            // 0.065 below the gripper body, pointing along -gripper.up.
            Ray checker = new Ray(_gripperRB.NonInterpolatedPosition - gripper.up * 0.065f, -gripper.up);
            if (BulletLite.RayCast(checker, out BulletLite.BtClosestRayCallback checkerHit, maxDistanceToGrab, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
            {
                // A hit counts only when its shape's material is one of detectableMaterials; other
                // surfaces in range leave BoxDetected false.
                BoxDetected = Array.IndexOf(detectableMaterials, checkerHit.btShape.material) != -1 ? true : false;
            }
            else
            {
                BoxDetected = false;
            }

            // Grabbing
            if (SuctionCupsOn && BoxDetected)
            {
                if (!_isGrabbing)
                {
                    // Four corner origins at ±0.08 along gripper.right and ±0.04 along
                    // gripper.forward, plus two on the centre line at ±0.04 forward, rebuilt on
                    // each attempt from the current gripper pose.
                    _grabRaysOrigins[0] = boxDetectorOrigin.position + gripper.right * 0.08f + gripper.forward * 0.04f;
                    _grabRaysOrigins[1] = boxDetectorOrigin.position - gripper.right * 0.08f + gripper.forward * 0.04f;
                    _grabRaysOrigins[2] = boxDetectorOrigin.position - gripper.right * 0.08f - gripper.forward * 0.04f;
                    _grabRaysOrigins[3] = boxDetectorOrigin.position + gripper.right * 0.08f - gripper.forward * 0.04f;
                    _grabRaysOrigins[4] = boxDetectorOrigin.position + gripper.forward * 0.04f;
                    _grabRaysOrigins[5] = boxDetectorOrigin.position - gripper.forward * 0.04f;

                    // Squared gap from the detector ray origin to the box, compared against
                    // _sqrDetectionDistance in Grab.
                    float sqrDistance = (checker.origin - checkerHit.hitPoint).sqrMagnitude;
                    // Repeats every tick until Grab attaches the constraint, since _isGrabbing
                    // stays false until then.
                    Grab(out _boxRB, sqrDistance);
                }
                else if (_grabConstraint != null && _grabConstraint.Constraint != null)
                {
                    if (_grabConstraint.Constraint.IsEnabled)
                    {
                        _grabConstraint.Constraint.BreakingImpulseThreshold = breakImpulse;
                    }
                    else
                    {
                        // A disabled constraint means the breaking threshold was exceeded, so the
                        // grab is dropped and a new attempt can follow on the next tick.
                        Release(_boxRB);
                    }
                }
            }
            else if (_isGrabbing)
            {
                // Suction off, or no box detected while holding one, drops the constraint.
                _grabRay.origin = gripper.position;
                Release(_boxRB);
            }
        }
    }

    /// <summary>
    /// Draws the sensor ray preview, then, only in Run and not paused, sets each motor sound from
    /// its body's speed.
    /// </summary>
    void Update()
    {
        if (mediator.Current == Contexts.Edit || scene.DebugSensorRange)
        {
            Ray checker = new Ray(gripper.position - gripper.up * 0.065f, -gripper.up);
            var distance = 100.0f;
            if (BulletLite.RayCastLazy(checker, out BulletLite.BtClosestRayCallbackLazy checkerHit, 100.0f, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast) == true)
            {
                // Stops just short of the hit point; with no hit the line is 100 long.
                distance = (checker.origin - checkerHit.hitPoint).magnitude - 0.001f;
            }
            _grabLine.SetPosition(0, checker.origin);
            _grabLine.SetPosition(1, checker.origin + checker.direction * distance);
            // Tiles the line texture 25 times per unit of length, e.g. 50 times over a 2-unit
            // line.
            _grabLine.GetComponent<Renderer>().material.mainTextureScale = new Vector2(distance * 25.0f, 1.0f);
            _grabLine.enabled = true;
        }
        else
        {
            _grabLine.enabled = false;
        }

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // While paused, sounds are paused rather than stopped and no velocities are read.
        if (scene.Paused)
        {
            if (pickerAudio.isPlaying)
                pickerAudio.Pause();
            if (beamAudio.isPlaying)
                beamAudio.Pause();
            if (headAudio.isPlaying)
                headAudio.Pause();
            if (gripperAudio.isPlaying)
                gripperAudio.Pause();
            if (suctionAudioSource.isPlaying)
                suctionAudioSource.Pause();
            return;
        }

        // Picker speed is the world Y velocity; beam and head take the Z and X components after
        // TransformDirection, and the gripper uses its angular speed.
        float pickerLinearVelocity = _pickerRB.RigidBody.LinearVelocity.Y;
        float beamLinearVelocity = beam.TransformDirection(_beamRB.RigidBody.LinearVelocity.ToUnityVector3()).z;
        float headLinearVelocity = head.TransformDirection(_headRB.RigidBody.LinearVelocity.ToUnityVector3()).x;
        float gripperAngularVelocity = _gripperRB.RigidBody.AngularVelocity.Length;

        // Each motor sound is switched on only when its speed exceeds 0.001.
        Common.AdjustAudio(pickerAudio, Mathf.Abs(pickerLinearVelocity) > 0.001f, minAudioVol, maxAudioVol, pickerLinearVelocity / 0.8f, pickerLinearVelocity * pickerPitchK);
        Common.AdjustAudio(beamAudio, Mathf.Abs(beamLinearVelocity) > 0.001f, minAudioVol, maxAudioVol, beamLinearVelocity / 1.3f, beamLinearVelocity * beamPitchK);
        Common.AdjustAudio(headAudio, Mathf.Abs(headLinearVelocity) > 0.001f, minAudioVol, maxAudioVol, headLinearVelocity / 1.45f, headLinearVelocity * headPitchK);
        // The suction sound follows SuctionCupsOn, with level 1 while a box is held and 0
        // otherwise.
        Common.AdjustAudio(suctionAudioSource, SuctionCupsOn, 0.3f, 1f, _isGrabbing ? 1.0f : 0.0f, suctionPitchK);
        Common.AdjustAudio(gripperAudio, Mathf.Abs(gripperAngularVelocity) > 0.001f, minAudioVol, maxAudioVol, gripperAngularVelocity / 2.5f, gripperAngularVelocity * gripperPitchK);
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    /// <summary>
    /// Snapshots each body at the start of a run; ResetState needs these to restore the gantry.
    /// </summary>
    protected override void OnChangeToRun()
    {
        _beamState = new RBState(beam);
        _headState = new RBState(head);
        _pickerState = new RBState(picker);
        _gripperState = new RBState(gripper);
    }

    /// <summary>
    /// Returns the gantry to its state at the start of the run: targets, set points and reported
    /// positions go to zero, any grab is released, bodies are restored, and flags and sounds are
    /// cleared.
    /// </summary>
    protected override void ResetState()
    {
        // Target and set point are zeroed together so MoveTowards on the next tick starts from
        // zero rather than from the old set point.
        TurnTargetRot = _gripperHinge.servoAngleSetPoint = 0.0f;
        BeamTargetPos = _beamSlider.linServoPosSetPoint = 0.0f;
        PickerTargetPos = _pickerSlider.linServoPosSetPoint = 0.0f;
        HeadTargetPos = _headSlider.linServoPosSetPoint = 0.0f;
        BeamCurrentPosition = 0.0f;
        PickerCurrentPosition = 0.0f;
        HeadCurrentPosition = 0.0f;

        // The grab constraint is removed before the bodies are put back, so the restored gripper
        // no longer holds the box.
        if (_isGrabbing)
            Release(_boxRB);

        _beamState.Apply(_beamRB, beam);
        _headState.Apply(_headRB, head);
        _pickerState.Apply(_pickerRB, picker);
        _gripperState.Apply(_gripperRB, gripper);

        GripperLimitReached = true;
        BoxDetected = false;
        MovingHorizontally = false;
        MovingVertically = false;

        if (beamAudio.isPlaying)
        {
            beamAudio.Pause();
            beamAudio.Stop();
        }
        if (pickerAudio.isPlaying)
        {
            pickerAudio.Pause();
            pickerAudio.Stop();
        }
        if (headAudio.isPlaying)
        {
            headAudio.Pause();
            headAudio.Stop();
        }
        if (gripperAudio.isPlaying)
        {
            gripperAudio.Pause();
            gripperAudio.Stop();
        }
        if (suctionAudioSource.isPlaying)
        {
            suctionAudioSource.Pause();
            suctionAudioSource.Stop();
        }

        // Tells the next InternalTick to skip the ±0.6 clamp once.
        _hasReset = true;
    }

    /// <summary>
    /// Maps the slider position to 0 at the lower limit and 10 at the upper: 10·(lower −
    /// pos)/(lower − upper). With limits 0 and 2 and position 1 this gives 10·(−1)/(−2) = 5.
    /// Positions below 0.01 report 0. The head and picker versions work the same way.
    /// </summary>
    float CalculateBeamPosition()
    {
        if (_beamSlider.Constraint.LinearPos < 0.01f)
        {
            return 0.0f;
        }
        else
        {
            var vel = BeamLowerLimit - BeamUpperLimit;
            var returnValue = (10 * BeamLowerLimit - 10 * _beamSlider.Constraint.LinearPos) / vel;
            return returnValue;
        }
    }

    float CalculateHeadPosition()
    {
        if (_headSlider.Constraint.LinearPos < 0.01f)
        {
            return 0.0f;
        }
        else
        {
            var vel = HeadLowerLimit - HeadUpperLimit;
            var returnValue = (10 * HeadLowerLimit - 10 * _headSlider.Constraint.LinearPos) / vel;
            return returnValue;
        }
    }

    float CalculatePickerPosition()
    {
        if (_pickerSlider.Constraint.LinearPos < 0.01f)
        {
            return 0.0f;
        }
        else
        {
            var vel = PickerLowerLimit - PickerUpperLimit;
            var returnValue = (10 * PickerLowerLimit - 10 * _pickerSlider.Constraint.LinearPos) / vel;
            return returnValue;
        }
    }

    /// <summary>
    /// Measures the gap between the actual position and the target before stepping the set point,
    /// so _isBeamMoving stays true until the body itself, not just the set point, is within 0.001
    /// of the target. The head and picker versions match this.
    /// </summary>
    void MoveBeam(float target, float timeStep)
    {
        float delta = Mathf.Abs(_beamSlider.Constraint.LinearPos - target);
        var t = bodiesSpeed * timeStep;
        _beamSlider.linServoPosSetPoint = Mathf.MoveTowards(_beamSlider.linServoPosSetPoint, target, t);
        _isBeamMoving = delta > 0.001f;
    }

    void MoveHead(float target, float timeStep)
    {
        float distance = Mathf.Abs(_headSlider.Constraint.LinearPos - target);
        var t = bodiesSpeed * timeStep;
        _headSlider.linServoPosSetPoint = Mathf.MoveTowards(_headSlider.linServoPosSetPoint, target, t);
        _isHeadMoving = distance > 0.001f;
    }

    void MovePicker(float target, float timeStep)
    {
        float distance = Mathf.Abs(_pickerSlider.Constraint.LinearPos - target);
        var t = bodiesSpeed * timeStep;
        _pickerSlider.linServoPosSetPoint = Mathf.MoveTowards(_pickerSlider.linServoPosSetPoint, target, t);
        MovingVertically = distance > 0.001f;
    }

    /// <summary>
    /// Steps the hinge set point by at most gripperSpeed·timeStep; the angle is read before the
    /// step.
    /// </summary>
    void TurnGripper(float target, float timeStep)
    {
        var t = gripperSpeed * timeStep;
        float absGripperHingeAngle = Mathf.Abs(_gripperHinge.Constraint.HingeAngle);
        _gripperHinge.servoAngleSetPoint = Mathf.MoveTowards(_gripperHinge.servoAngleSetPoint, target, t);
        // True when the hinge rests within 0.001 of zero or is turned beyond 1.56, so it is false
        // only mid-turn.
        GripperLimitReached = absGripperHingeAngle > 1.56f || absGripperHingeAngle < 0.001f;
    }

    /// <summary>
    /// Casts the six grab rays, and every hit pulls the hit body up. A constraint is attached only
    /// when the box is close enough and enough rays hit. boxCaught ends as the body from the last
    /// hit, or null if none hit.
    /// </summary>
    void Grab(out BtRigidBody boxCaught, float sqrDistance)
    {
        var activated = 0;
        boxCaught = null;
        for (int i = 0; i < _grabRaysOrigins.Length; i++)
        {
            _grabRay.origin = _grabRaysOrigins[i];
            if (BulletLite.RayCastLazy(_grabRay, out BulletLite.BtClosestRayCallbackLazy grabHit, maxDistanceToGrab, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
            {
                activated += 1;
                boxCaught = grabHit.BtRigidBody;

                BulletSharp.Math.Vector3 gravityForce = new BulletSharp.Math.Vector3(0, boxCaught.Mass * forceK, 0);
                // Force of mass·forceK along world Y at the body's centre; e.g. a box of mass 2
                // with forceK 0.5 gets 1 unit per hitting ray.
                boxCaught.RigidBody.ApplyForce(gravityForce, BulletSharp.Math.Vector3.Zero);
            }
        }

        // Needs the detector gap under detectionDistance (0.001 gives a squared limit of 1e-6) and
        // at least four of the six rays hitting; activated above 3 also ensures boxCaught isn't
        // null.
        if (sqrDistance < _sqrDetectionDistance && activated > 3)
        {
            // The new slider component lives on the box and links it to the gripper body.
            _grabConstraint = boxCaught.gameObject.AddComponent<BtSliderConstraint>();
            _grabConstraint.rigidBodyB = _gripperRB;
            _isGrabbing = true;
        }
    }

    /// <summary>
    /// Destroys the Bullet constraint and its component only while the box object still exists; the
    /// reference and the grabbing flag are cleared in every case.
    /// </summary>
    void Release(BtRigidBody box)
    {
        // Unity's bool conversion is false for a destroyed object as well as for null.
        if ((bool)box)
        {
            _grabConstraint.Destroy();
            UnityEngine.Object.Destroy(_grabConstraint);
        }
        _grabConstraint = null;
        _isGrabbing = false;
    }
    
    /// <summary>
    /// Unhooks InternalTick if the physics world still exists, so the world stops calling into a
    /// destroyed component.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    /// <summary>
    /// Slider and hinge limits are read once in Start; the analogue mode maps its 0 to 10 voltages
    /// between these.
    /// </summary>
    public float BeamUpperLimit { get; private set; }
    public float BeamLowerLimit { get; private set; }
    public float HeadUpperLimit { get; private set; }
    public float HeadLowerLimit { get; private set; }
    public float PickerUpperLimit { get; private set; }
    public float PickerLowerLimit { get; private set; }
    public float GripperUpperLimit { get; private set; }

    /// <summary>
    /// Targets written by an operating mode; InternalTick may shrink the slider targets to within
    /// 0.6 of the current position.
    /// </summary>
    public float BeamTargetPos { get; set; }
    public float PickerTargetPos { get; set; }
    public float HeadTargetPos { get; set; }
    public float TurnTargetRot { get; set; }
    public bool SuctionCupsOn { get; set; }
    /// <summary>
    /// Reported on a 0 to 10 scale by the Calculate methods.
    /// </summary>
    public float BeamCurrentPosition { get; private set; }
    public float PickerCurrentPosition { get; private set; }
    public float HeadCurrentPosition { get; private set; }
    public bool BoxDetected { get; private set; }
    public bool GripperLimitReached { get; private set; }
    public bool MovingVertically { get; private set; }
    public bool MovingHorizontally { get; private set; }
}
