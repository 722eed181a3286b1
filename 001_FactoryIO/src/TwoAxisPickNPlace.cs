/*
 * Simulates a two-axis pick-and-place unit on Bullet physics: an arm slider, a picker slider, a
 * rotor hinge and a gripper hinge, plus a downward ray sensor and suction that attaches items to
 * the gripper. Operating-mode components write the public targets (ArmTargetPos, PickerTargetPos,
 * SuctionOn) and call the Rotate methods, then read back positions and moving flags. InternalTick
 * is subscribed to the physics world's tick in Start. It clamps targets, steps the servo set
 * points, detects and grabs items and updates status, while Update only draws the sensor line and
 * drives audio. OnChangeToRun must capture the body states before ResetState can restore them.
 */
using System;
using BulletSharp;
using BulletSharp.Math;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Matrix3x3 = BulletSharp.Math.Matrix3x3;
using Matrix3x4 = BulletSharp.Math.Matrix3x4;
using Quaternion = BulletSharp.Math.Quaternion;
using Vector3 = BulletSharp.Math.Vector3;

public class TwoAxisPickNPlace : ComponentIO
{

    /// <summary>
    /// Slider limits are copied from the constraints in Start. The operating modes use them as the
    /// ends of the command range, and the position calculations use them for the 0 to 10 scale.
    /// </summary>
    public float ArmUpperLimit { get; private set; }
    public float ArmLowerLimit { get; private set; }
    public float PickerUpperLimit { get; private set; }
    public float PickerLowerLimit { get; private set; }

    /// <summary>
    /// An absolute servo error above these values counts as still moving. The angular one is also
    /// reused as the near-zero cutoff in CalculateArmPosition and CalculatePickerPosition.
    /// </summary>
    public const float ServoAngularMovementThreshold = 0.01f;
    public const float ServoLinearMovementThreshold = 0.001f;

    /// <summary>
    /// Static, so InstanceNumbers hands every instance of this class the same sequence.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    /// <summary>
    /// Maximum set-point travel per second. Each tick moves a slider set point by at most
    /// bodiesSpeed times the step, e.g. 2 * 0.02 s = 0.04.
    /// </summary>
    public float bodiesSpeed = 2f;
    /// <summary>
    /// Reach of the detection and grab rays; it is squared in Start for the distance checks.
    /// </summary>
    public float applySuctionForceDistance = 0.06f;
    /// <summary>
    /// The grab constraint is only added once the detected item is closer than this; it is squared
    /// in Start.
    /// </summary>
    public float enableConstraintDistance = 0.0005f;
    /// <summary>
    /// Per-ray lift factor: each grab ray that hits pushes the item up with a force of its mass
    /// times this value.
    /// </summary>
    public float forceK = 0.5f;
    /// <summary>
    /// Reapplied to the grab constraint each tick while holding; once the constraint breaks, the
    /// item is released.
    /// </summary>
    public float breakImpulse = 50f;
    public float notHoldingVolume = 1f;
    public float suckingVolume = 1f;
    public float holdingVolume = 0.3f;
    public float minAudioPitch = .35f;
    public float maxAudioPitch = 1.3333f;
    public float minAudioVol = .01f;
    public float maxAudioVol = .2f;
    public UnityEngine.Transform arm;
    private BtSliderConstraint _armSlider;
    private BtRigidBody _armRB;
    private RBState _armState;
    public UnityEngine.Transform picker;
    private BtSliderConstraint _pickerSlider;
    private BtRigidBody _pickerRB;
    private RBState _pickerState;
    public UnityEngine.Transform rotor;
    private BtHingeConstraint _rotorHinge;
    private BtRigidBody _rotorRB;
    private RBState _rotorState;
    public UnityEngine.Transform gripper;
    private BtHingeConstraint _gripperHinge;
    private BtRigidBody _gripperRB;
    private RBState _gripperState;
    public UnityEngine.Transform detectorOrigin;
    public UnityEngine.AudioSource pickerAudio;
    public UnityEngine.AudioSource armAudio;
    public UnityEngine.AudioSource rotorAudio;
    public UnityEngine.AudioSource suctionAudioSource;
    public UnityEngine.AudioClip holdingAudio;
    public UnityEngine.AudioSource gripperAudio;
    public ShapeMaterial[] detectableMaterials;
    private float _suctionPitchVal;
    public UnityEngine.Color grabLineColor = UnityEngine.Color.red;
    public UnityEngine.Material lineMaterial;
    public float lineWidth = .02f;
    public float PickerTargetPos { get; set; }

    public float ArmTargetPos { get; set; }

    public bool SuctionOn { get; set; }

    public float PickerCurrentPosition { get; private set; }
    public float ArmCurrentPosition { get; private set; }
    public bool ItemDetected { get; private set; }
    public bool PickerMoving { get; private set; }
    public bool ArmMoving { get; private set; }
    public bool RotorRotating { get; private set; }
    public bool GripperRotating { get; private set; }

    private BtRigidBody _itemRB;
    private BtSliderConstraint _grabConstraint;
    /// <summary>
    /// Four ray origins at the corners of a 0.06-wide square around detectorOrigin, refreshed
    /// before each grab attempt.
    /// </summary>
    private UnityEngine.Vector3[] _grabRaysOrigins = new UnityEngine.Vector3[4];
    /// <summary>
    /// Hinge servo set points in degrees. The index fields select the current entry and wrap around
    /// at both ends.
    /// </summary>
    private float[] _armTargetAngles = { 0, 90, 180, 270 };
    private float[] _gripperTargetAngles = { 0, 90, 180, 270 };
    /// <summary>
    /// True from the tick a grab constraint is added until Release. While true, it keeps
    /// ItemDetected true and changes how MovePicker treats the target.
    /// </summary>
    private bool _isGrabbing;
    /// <summary>
    /// Set by ResetState so that the next tick skips the target clamp once.
    /// </summary>
    private bool _hasReset;
    /// <summary>
    /// Set when the picker target drops below the current position while holding; until then the
    /// held picker stays still.
    /// </summary>
    private bool _recoiledWhenHolding;
    private float _sqrEnableConstraintDistance;
    private float _sqrApplySuctionForceDistance;
    private UnityEngine.LineRenderer _grabLine;
    private int _armTargetAngleIndex;
    private int _gripperTargetAngleIndex;
    /// <summary>
    /// Length of the ring buffer that averages picker velocity. Grab also uses it for its ray-count
    /// threshold.
    /// </summary>
    private const int FilterSize = 6;
    private float[] _moveZFilter = new float[FilterSize];
    private int _zFilterIndex;
    /// <summary>
    /// Mean picker speed above which PickerMoving is reported.
    /// </summary>
    public float vertVelThreshold = .1f;

	#region UnityMessages
	/// <summary>
	/// Caches the constraints and bodies, reads the slider limits, creates the grab line as a child
	/// of this object and sets the suction source to loop the holding clip. OnDestroy undoes the
	/// InternalTick subscription.
	/// </summary>
	private void Start()
    {
        _pickerSlider = picker.GetComponent<BtSliderConstraint>();
        PickerUpperLimit = _pickerSlider.upperLinLimit;
        PickerLowerLimit = _pickerSlider.lowerLinLimit;
        _pickerRB = picker.GetComponent<BtRigidBody>();

        _gripperHinge = gripper.GetComponent<BtHingeConstraint>();
        _gripperRB = gripper.GetComponent<BtRigidBody>();

        _armSlider = arm.GetComponent<BtSliderConstraint>();
        ArmUpperLimit = _armSlider.upperLinLimit;
        ArmLowerLimit = _armSlider.lowerLinLimit;
        _armRB = arm.GetComponent<BtRigidBody>();

        _rotorHinge = rotor.GetComponent<BtHingeConstraint>();
        _rotorRB = rotor.GetComponent<BtRigidBody>();

        // Squared so they can be compared with sqrMagnitude without a square root.
        _sqrEnableConstraintDistance = enableConstraintDistance * enableConstraintDistance;
        _sqrApplySuctionForceDistance = applySuctionForceDistance * applySuctionForceDistance;

        var line = new UnityEngine.GameObject("GrabLine");
        _grabLine = line.AddComponent<UnityEngine.LineRenderer>();
        _grabLine.transform.parent = transform;
        _grabLine.material = lineMaterial;
        _grabLine.startWidth = _grabLine.endWidth = lineWidth;
        _recoiledWhenHolding = false;

        // The pitch already set on the source is kept and passed to the suction audio update every
        // frame.
        _suctionPitchVal = suctionAudioSource.pitch;
        suctionAudioSource.clip = holdingAudio;
        suctionAudioSource.loop = true;

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;

    }
    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }

    /// <summary>
    /// Runs on each physics tick, but only in the Run context. The order matters: the sensor ray is
    /// cast first because its distance feeds both MovePicker and Grab. The set points are stepped
    /// next, then suction is handled, and finally the rotation flags are read from the hinge servo
    /// errors.
    /// </summary>
    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run) return;

        
        // Keeps each target within 0.6 of the slider's current linear position, e.g. position 0.2
        // and target 1.5 gives 0.8. Right after ResetState the clamp is skipped once, so the zero
        // targets set there stand.
        if (!_hasReset)
        {
            ArmTargetPos = UnityEngine.Mathf.Clamp(ArmTargetPos, _armSlider.Constraint.LinearPos - 0.6f,
                _armSlider.Constraint.LinearPos + 0.6f);
            PickerTargetPos = UnityEngine.Mathf.Clamp(PickerTargetPos, _pickerSlider.Constraint.LinearPos - .6f,
                _pickerSlider.Constraint.LinearPos + .6f);
        }
        else
        {
            _hasReset = false;
        }

        var ray = new UnityEngine.Ray(detectorOrigin.position, -picker.up);
        // An item counts only if the ray hits a shape whose material is listed in
        // detectableMaterials.
        var itemDetected = BulletLite.RayCast(ray, out var rayCallback, applySuctionForceDistance, BtCollisionFilterMasks.IgnoreCamerasAndGizmos,  BtCollisionFilterGroups.RayCast) 
                           && Array.IndexOf(detectableMaterials, rayCallback.btShape.material) != -1;
        var sqrDistance = (ray.origin - rayCallback.hitPoint).sqrMagnitude;
        // Reported as detected while holding, even if the ray no longer reaches a detectable
        // surface.
        ItemDetected = (itemDetected && _sqrApplySuctionForceDistance > sqrDistance) || _isGrabbing;
        MovePicker(PickerTargetPos, sqrDistance, timeStep);
        PickerCurrentPosition = CalculatePickerPosition();

        MoveArm(ArmTargetPos, timeStep);
        ArmCurrentPosition = CalculateArmPosition();

        _rotorHinge.servoAngleSetPoint = _armTargetAngles[_armTargetAngleIndex];

        _gripperHinge.servoAngleSetPoint = _gripperTargetAngles[_gripperTargetAngleIndex];

        // With suction on and an item detected, Grab pulls the item up and may attach it if
        // nothing is held yet. If an item is already held and its constraint is no longer enabled
        // (it broke), the item is released.
        if (SuctionOn && itemDetected)
        {
            if (!_isGrabbing)
            {
                // Corners of a square offset by 0.03 along the picker's right and forward axes.
                _grabRaysOrigins[0] = detectorOrigin.position + picker.right *.03f + picker.forward*.03f;
                _grabRaysOrigins[1] = detectorOrigin.position - picker.right*.03f + picker.forward*.03f;
                _grabRaysOrigins[2] = detectorOrigin.position - picker.right*.03f - picker.forward*.03f;
                _grabRaysOrigins[3] = detectorOrigin.position + picker.right*.03f - picker.forward*.03f;
                Grab(out _itemRB, sqrDistance);
            }
            else
            {
                if (_grabConstraint != null && _grabConstraint.Constraint is null == false)
                {
                    if (_grabConstraint.Constraint.IsEnabled)
                    {
                        _grabConstraint.Constraint.BreakingImpulseThreshold = breakImpulse;
                    }
                    else
                    {
                        Release(_itemRB);
                    }
                }
            }

        }
        else if (!SuctionOn && _isGrabbing)
        {
            // Turning suction off drops the held item.
            Release(_itemRB);
        }

        // A rotation counts as running until the hinge servo error falls to 0.01 or below.
        RotorRotating = UnityEngine.Mathf.Abs(_rotorHinge.ServoAngleError) > ServoAngularMovementThreshold;
        GripperRotating = UnityEngine.Mathf.Abs(_gripperHinge.ServoAngleError) > ServoAngularMovementThreshold;
    }

    /// <summary>
    /// Leaving Run for Edit restores the state captured when Run started.
    /// </summary>
    protected override void OnChangeToEdit()
    {
        ResetState();
    }
    /// <summary>
    /// Snapshots the four moving bodies when Run starts. ResetState restores these snapshots, so it
    /// relies on this having run first.
    /// </summary>
    protected override void OnChangeToRun()
    {
        _armState = new RBState(arm);
        _pickerState = new RBState(picker);
        _rotorState = new RBState(rotor);
        _gripperState = new RBState(gripper);
    }
    /// <summary>
    /// Zeroes targets, set points and reported positions, drops any held item, and restores the
    /// body snapshots. It also stops every playing audio source and resets the rotation indexes and
    /// the velocity filter.
    /// </summary>
    protected override void ResetState()
    {
        PickerTargetPos = _pickerSlider.linServoPosSetPoint = 0;
        ArmTargetPos = _armSlider.linServoPosSetPoint = 0;
        PickerCurrentPosition = 0;
        ArmCurrentPosition = 0;
        // Released before the bodies are restored, so no grab constraint remains after the reset.
        if (_isGrabbing) Release(_itemRB);
        _armState.Apply(_armRB, arm);
        _pickerState.Apply(_pickerRB, picker);
        _rotorState.Apply(_rotorRB, rotor);
        _gripperState.Apply(_gripperRB, gripper);
        ItemDetected = false;
        ArmMoving = false;
        PickerMoving = false;
        if (pickerAudio.isPlaying)
        {
            pickerAudio.Pause();
            pickerAudio.Stop();
        }

        if (armAudio.isPlaying)
        {
            armAudio.Pause();
            armAudio.Stop();
        }

        if (rotorAudio.isPlaying)
        {
            rotorAudio.Pause();
            rotorAudio.Stop();
        }

        if (suctionAudioSource.isPlaying)
        {
            suctionAudioSource.Pause();
            suctionAudioSource.Stop();
        }

        if (gripperAudio.isPlaying)
        {
            gripperAudio.Pause();
            gripperAudio.Stop();
        }

        // Makes the next InternalTick skip its clamp once.
        _hasReset = true;
        _armTargetAngleIndex = 0;
        _gripperTargetAngleIndex = 0;

        for (var i = 0; i < FilterSize; i++)
        {
            _moveZFilter[i] = 0;
        }

    }

    /// <summary>
    /// Runs each frame for display and sound only; motion and grabbing happen in InternalTick.
    /// </summary>
    private void Update()
    {
		// In Edit, or when sensor-range debugging is on, draws the sensor ray from detectorOrigin
		// to the first hit, or 100 units long when nothing is hit. The line is hidden while an
		// item is held.
		if (mediator.Current == Contexts.Edit || scene.DebugSensorRange)
		{
            var ray = new UnityEngine.Ray(detectorOrigin.position, -picker.up);
            var distance = BulletLite.RayCastLazy(ray, out var rayCallback, 100, BtCollisionFilterMasks.IgnoreCamerasAndGizmos,
                BtCollisionFilterGroups.RayCast) ? (ray.origin - rayCallback.hitPoint).magnitude - ServoLinearMovementThreshold : 100;
            _grabLine.SetPosition(0, ray.origin);
            _grabLine.SetPosition(1, ray.origin + ray.direction * distance);
            _grabLine.enabled = !_isGrabbing;
		}
		else
		{
            _grabLine.enabled = false;
		}

		if (mediator.Current != Contexts.Run)
			return;

		// While paused, pauses every playing source and skips the audio update.
		if (scene.Paused) 
		{
            if (pickerAudio.isPlaying) pickerAudio.Pause();
            if (armAudio.isPlaying) armAudio.Pause();
            if (rotorAudio.isPlaying) rotorAudio.Pause();
            if (suctionAudioSource.isPlaying) suctionAudioSource.Pause();
            if (gripperAudio.isPlaying) gripperAudio.Pause();
            return;
        }

        // Each part's velocity goes to the audio update together with its moving flag. The picker
        // and arm values are divided by 0.8 and 1.45, and the rotor and gripper volume inputs are
        // scaled by 6 and 3.
        var pickerVel = _pickerRB.RigidBody.LinearVelocity.Y;
        var armVel = arm.TransformDirection(_armRB.RigidBody.LinearVelocity.ToUnityVector3()).x;
        var rotorAngVel = _rotorRB.RigidBody.AngularVelocity.Y;
        var gripperAngVel = _gripperRB.RigidBody.AngularVelocity.Y;

        Common.AdjustAudio2(pickerAudio, PickerMoving, minAudioVol, maxAudioVol, pickerVel / 0.8f, minAudioPitch,
            maxAudioPitch, pickerVel / 0.8f);
        Common.AdjustAudio2(armAudio, ArmMoving, minAudioVol, maxAudioVol, armVel / 1.45f, minAudioPitch, maxAudioPitch,
            armVel / 1.45f);
        Common.AdjustAudio2(rotorAudio, RotorRotating, minAudioVol, maxAudioVol*8f, rotorAngVel * 6f, minAudioPitch, maxAudioPitch/2f, rotorAngVel);
        Common.AdjustAudio2(gripperAudio, GripperRotating, minAudioVol, maxAudioVol*4f, gripperAngVel * 3f, minAudioPitch,
            maxAudioPitch, gripperAngVel);
        // Passes 1 while grabbing and 0 otherwise, with the pitch saved in Start.
        Common.AdjustAudio(suctionAudioSource, SuctionOn, notHoldingVolume, holdingVolume, _isGrabbing? 1:0, _suctionPitchVal);
    }

    /// <summary>
    /// Moves the arm servo set point toward the target by at most bodiesSpeed * timeStep per tick,
    /// so a jump in the target becomes a ramp. ArmMoving follows the servo's remaining error, with
    /// 0.001 as the threshold.
    /// </summary>
    private void MoveArm(float target, float timeStep)
    {
        var speed = bodiesSpeed*timeStep;
        _armSlider.linServoPosSetPoint = UnityEngine.Mathf.MoveTowards(_armSlider.linServoPosSetPoint, target, speed);
        ArmMoving = UnityEngine.Mathf.Abs(_armSlider.ServoLinearError) > ServoLinearMovementThreshold;
    }

    /// <summary>
    /// Steps the picker set point like MoveArm, but may first replace the target with the current
    /// position. PickerMoving comes from averaged velocity rather than from servo error.
    /// </summary>
    private void MovePicker(float target, float minSqrDistance, float timeStep)
    {
        if (_isGrabbing && PickerTargetPos < _pickerSlider.Constraint.LinearPos)
        {
            _recoiledWhenHolding = true;
        }
        else if (!_isGrabbing)
        {
            _recoiledWhenHolding = false;
        }

        // The picker is held where it is in two cases. The first is when it is not grabbing, is
        // within enableConstraintDistance of the item and is commanded toward larger positions.
        // The second is when it is grabbing and has not yet been commanded below its current
        // position.
        if (_sqrEnableConstraintDistance > minSqrDistance &&
            PickerTargetPos > _pickerSlider.Constraint.LinearPos && !_isGrabbing ||
            _isGrabbing && !_recoiledWhenHolding)
        {
            target = _pickerSlider.Constraint.LinearPos;
        }

        var speed = bodiesSpeed*timeStep;
        _pickerSlider.linServoPosSetPoint = UnityEngine.Mathf.MoveTowards(_pickerSlider.linServoPosSetPoint,
            target, speed );
        // Ring buffer of the last six absolute velocities along the picker's up axis. For example,
        // one sample of 0.6 and five of 0 average 0.1, which is not above the 0.1 threshold, so
        // short spikes do not count as moving.
        float zVel = UnityEngine.Mathf.Abs(picker.TransformDirection(_pickerRB.RigidBody.LinearVelocity.ToUnityVector3()).y);
        float average = 0;
        _moveZFilter[_zFilterIndex] = zVel;
        _zFilterIndex = (_zFilterIndex + 1) % FilterSize;
        for (var i = 0; i < FilterSize; i++)
        {
            average += _moveZFilter[i];
        }
        PickerMoving = average / FilterSize > vertVelThreshold;
    }

    /// <summary>
    /// Decrements the rotor index, wrapping from 0 to 3 (270 degrees); InternalTick applies the
    /// result as the servo set point.
    /// </summary>
    public void RotateRight()
    {
        _armTargetAngleIndex--;
        if (_armTargetAngleIndex < 0)
        {
            _armTargetAngleIndex = _armTargetAngles.Length - 1;
        }
    }

    /// <summary>
    /// Increments the rotor index, wrapping from 3 back to 0.
    /// </summary>
    public void RotateLeft()
    {
        _armTargetAngleIndex++;
        if (_armTargetAngleIndex > _armTargetAngles.Length - 1)
        {
            _armTargetAngleIndex = 0;
        }
    }

    /// <summary>
    /// Same wrap-around stepping as RotateRight, applied to the gripper hinge.
    /// </summary>
    public void RotateGripperRight()
    {
        _gripperTargetAngleIndex--;
        if (_gripperTargetAngleIndex < 0)
        {
            _gripperTargetAngleIndex = _gripperTargetAngles.Length - 1;
        }
    }

    /// <summary>
    /// Same wrap-around stepping as RotateLeft, applied to the gripper hinge.
    /// </summary>
    public void RotateGripperLeft()
    {
        _gripperTargetAngleIndex++;
        if (_gripperTargetAngleIndex > _gripperTargetAngles.Length - 1)
        {
            _gripperTargetAngleIndex = 0;
        }
    }

    /// <summary>
    /// Maps the slider position onto 0 to 10, with the lower limit at 0 and the upper limit at 10.
    /// For example, limits 0 and 1 with position 0.5 give (0 - 5) / (0 - 1) = 5. Positions below
    /// 0.01 report 0.
    /// </summary>
    private float CalculateArmPosition()
    {
        if (_armSlider.Constraint.LinearPos < ServoAngularMovementThreshold)
        {
            return 0;
        }

        var total = (ArmLowerLimit - ArmUpperLimit);
        return (10 * ArmLowerLimit - 10 * _armSlider.Constraint.LinearPos) / total;
    }

    /// <summary>
    /// Same 0 to 10 mapping as CalculateArmPosition, applied to the picker slider and its limits.
    /// </summary>
    private float CalculatePickerPosition()
    {
        if (_pickerSlider.Constraint.LinearPos < ServoAngularMovementThreshold)
        {
            return 0;
        }

        var total = (PickerLowerLimit - PickerUpperLimit);
        return (10 * PickerLowerLimit - 10 * _pickerSlider.Constraint.LinearPos) / total;
    }

    /// <summary>
    /// Casts the four corner rays, and each ray that hits pushes upward on the first body hit with
    /// mass times forceK, so fewer hits mean less lift. The constraint to the gripper body is added
    /// only when the centre distance is under enableConstraintDistance and hitCount exceeds
    /// FilterSize / 2 = 3, i.e. all four rays hit.
    /// </summary>
    private void Grab(out BtRigidBody itemCaught, float sqrDistance)
    {
        var ray = new UnityEngine.Ray(UnityEngine.Vector3.zero, -picker.up);
        int hitCount = 0;
        itemCaught = null;
        for (int i = 0; i < _grabRaysOrigins.Length; i++)
        {
            ray.origin = _grabRaysOrigins[i];
            var hit = BulletLite.RayCastLazy(ray, out var rayCallback, applySuctionForceDistance,
                BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
            if (hit)
            {
                hitCount++;
                if (itemCaught is null)
                {
                    itemCaught = rayCallback.BtRigidBody;
                }
                var grabForce = new Vector3(0, itemCaught.Mass * forceK, 0);
                itemCaught.RigidBody.ApplyForce(grabForce, Vector3.Zero);
            }
        }
        if (sqrDistance < _sqrEnableConstraintDistance && hitCount > FilterSize/2)
        {
            _grabConstraint = itemCaught.gameObject.AddComponent<BtSliderConstraint>();
            _grabConstraint.rigidBodyB = _gripperRB;
            _isGrabbing = true;
        }
    }

    /// <summary>
    /// Destroys the grab constraint when the held body is still present. In every case it then
    /// clears the constraint reference and the grabbing flag.
    /// </summary>
    private void Release(BtRigidBody item)
    {
        if (item)
        {
            _grabConstraint.Destroy();
            Destroy(_grabConstraint);
        }
        _grabConstraint = null;
        _isGrabbing = false;
    }

    /// <summary>
    /// Unsubscribes from the physics tick; the null check covers a world that no longer exists.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    #endregion
}
