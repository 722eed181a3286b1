/*
 * Drives a first-person camera that walks on a Bullet rigid body. Each frame, UpdateMovement reads
 * mouse and key input, builds an impulse from move and jump input, and applies it to the body. The
 * separate camera transform is smoothly damped toward the body position plus height, and toward
 * target yaw and pitch. The override methods such as MoveUp, RotateLeft and WheelUp only add to
 * that impulse, those target angles and the jump flag, which the next unpaused update consumes. A
 * downward raycast after the impulse decides grounding for the following frame, and the body only
 * simulates between SetCameraTransform and ClearCameraTransform.
 */
using UnityEngine;
using BulletSharp.Math;
using BulletSharp;
using static BulletLite;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

public class FPSCamera : CameraModel
{
	public float moveSensitivity = 1f;
	public float strafeSensitivity = 1f;
	public float jumpSensitivity = 5f;
	public float minimumPitch = -90f;
	public float maximumPitch = 90f;
	public float lookSmooth = 0.3f;
	public float forceFactor = 125;
	public float dumpingFactor = 0.5f;
	public float positionDampTime = 0.05f;
	public float dampingTimeRotation = 0.05f;
	public float height = 0.5f;
	/// <summary>
	/// Upward force per second applied while grounded on a shape whose material is slope, scaled by
	/// forceFactor like walking.
	/// </summary>
	public float slopeImpulse;

	public float defaultFriction = 0.5f;
	public float defaultLinearDamping = 0.99f;
	public float raycastSize = 1f;
	
	/// <summary>
	/// Multiplier on both smoothing times. Any input sets it to 1, while Reset and LoadPosition set
	/// it to 5 so the camera glides more slowly to the new pose until the next input.
	/// </summary>
	private float dampingTimeFactor = 1f;
	/// <summary>
	/// X is yaw in degrees and Y is pitch, negated relative to eulerAngles.x. The rotation fields
	/// chase these targets through SmoothDampAngle.
	/// </summary>
	private float targetRotationX;
	private float targetRotationY;
	private float rotationX;
	private float rotationY;
	private float dampingVelRotationX;
	private float dampingVelRotationY;
	private BtRigidBody btRigidBody;
	private Vector3 positionDampVel = Vector3.zero;
	/// <summary>
	/// Accumulates across frames and override calls until UpdateMovement applies it, or drops it
	/// while the scene is paused.
	/// </summary>
	private Vector3 impulse = Vector3.zero;
	/// <summary>
	/// Set by WheelUp and cleared on every update, so a jump requested while airborne is dropped.
	/// </summary>
	private bool toJump = false;

    //initial camera transform
    private Vector3 initialPosition;
	private float initialRotationX;
	private float initialRotationY;
	/// <summary>
	/// Zero while moving so the body slides freely. It is written to the body and then restored to
	/// defaultFriction at the end of each update.
	/// </summary>
	private float newFriction;
	
	private bool isGrounded;
	private Ray ray;
	private BtClosestRayCallback groundHit;

    /// <summary>
    /// Set once the right button has been held longer than mouseLockedOnRotationTime, and cleared
    /// on release.
    /// </summary>
    private bool isMouseLockedOnRotation;
    private float mouseLockedOnRotationET;
    // Time in seconds to keep mouse locked on rotation
    private const float mouseLockedOnRotationTime = 0.5f;
	
	protected override void Awake()
	{
		base.Awake ();
        btRigidBody = GetComponent<BtRigidBody>();
        // A zero angular factor keeps impulses from tipping or spinning the body.
        btRigidBody.RigidBody.AngularFactor = new BulletSharp.Math.Vector3(0f, 0f, 0f);
        // The body stays disabled until SetCameraTransform supplies a camera to follow it.
        btRigidBody.enabled = false;
        initialPosition = new Vector3(41.91f, height * 2f, 10.41f);
		initialRotationX = -55f;
		initialRotationY = -10f;
		newFriction = defaultFriction;
	}
	
	private void Start ()
	{
		// Seeds current and target angles alike, so the first frame does not swing the view.
		targetRotationY = rotationY = -transform.eulerAngles.x;
		targetRotationX = rotationX = transform.eulerAngles.y;
	}
	
	private void Update ()
	{
        UpdateMovement(Time.deltaTime);
	}

    private void UpdateMovement(float deltaTime)
    {

		// Without a camera, or while locked, nothing runs, so impulse and toJump carry over to a
		// later frame.
		if (!this._cameraTransform || _cameraManager.LockCamera) 
        {           
            return;
		}

		float impulseFactor = 1;
		float dumping = defaultLinearDamping;

        float mouseX, mouseY;
        if (_input.UseAlternativeMouseData)
        {
            mouseX = FactoryIO.Scripting.Input.Mouse.Delta.x;
            mouseY = FactoryIO.Scripting.Input.Mouse.Delta.y;
        }
        else
        {
            mouseX = cInput.GetAxis("mouse_x");
            mouseY = cInput.GetAxis("mouse_y");
        }
		
		if (cInput.GetMouseButton(1))
        {
            if (_cameraManager.LockMouseOnRotation && !isMouseLockedOnRotation)
            {
                // Counts only while the button is held, so at 60 fps the lock engages on the 31st
                // frame (31 × 1/60 ≈ 0.517 > 0.5).
                mouseLockedOnRotationET += deltaTime;

                if (mouseLockedOnRotationET > mouseLockedOnRotationTime)
                {
                    mouseLockedOnRotationET = 0;
                    isMouseLockedOnRotation = true;
                }
            }
                        
            // The cursor lock is requested only for the standard mouse source.
            if (isMouseLockedOnRotation && !_input.UseAlternativeMouseData)
            {
                _cameraManager.MouseLocked = true;
            }

            float mouseXFinal = _cameraManager.InvertedX ? -mouseX : mouseX;
            float mouseYFinal = _cameraManager.InvertedY ? -mouseY : mouseY;

            targetRotationX += mouseXFinal * _cameraManager.CamerasLookSensitivity;

			targetRotationY += mouseYFinal * _cameraManager.CamerasLookSensitivity;
			targetRotationY = MathUtils.ClampAngle(targetRotationY, minimumPitch, maximumPitch);

			dampingTimeFactor = 1;
		}
        else
        {
            // Releasing the button unlocks the cursor and restarts the timer, so every new press
            // waits the full delay.
            if (_cameraManager.MouseLocked)
            {
                _cameraManager.MouseLocked = false;
            }

            isMouseLockedOnRotation = false;
            mouseLockedOnRotationET = 0;
        }
		
		// isGrounded comes from the previous frame's raycast.
		if (isGrounded) 
		{
			if (cInput.GetKeyDown ("jump") || toJump) 
			{
				impulse += Vector3.up * jumpSensitivity * forceFactor;
				newFriction = 0;
				dampingTimeFactor = 1;
			} else 
			{
				if (groundHit.btShape && groundHit.btShape.material == ShapeMaterial.slope) 
				{
					// Dividing scaled deltaTime by Time.timeScale gives real elapsed time, so the
					// force per real second does not change with simulation speed.
					impulse += Vector3.up * slopeImpulse * forceFactor * deltaTime / Time.timeScale;
				}
			}
		}
		else 
		{
			// Airborne, linear damping is off and all impulse is cut to 10%, which leaves only
			// weak air control.
			dumping = 0;
			impulseFactor = 0.1f;
		}
		
		toJump = false;
		bool up = cInput.GetKey ("move_forward");
		bool down = cInput.GetKey ("move_backward");
		bool right = cInput.GetKey ("move_right");
		bool left = cInput.GetKey ("move_left");
		
		// Forward and right are flattened onto the ground plane, so looking up or down does not
		// lift or sink the walker.
		Vector3 forward = _cameraTransform.forward;
		forward.y = 0;
		forward.Normalize ();
		Vector3 strafing = _cameraTransform.right;
		strafing.y = 0;
		strafing.Normalize ();
		
		if (up) 
		{
			impulse += forward * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * deltaTime / Time.timeScale;
			newFriction = 0;
			dampingTimeFactor = 1;
		}
		
		if (down) 
		{
			impulse -= forward * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * deltaTime / Time.timeScale;
			newFriction = 0;
			dampingTimeFactor = 1;
		}
		
		if (right) 
		{
			impulse += strafing * strafeSensitivity * _cameraManager.MoveSensitivity * forceFactor * deltaTime / Time.timeScale;
			newFriction = 0;
			dampingTimeFactor = 1;
		}
		
		if (left) 
		{
			impulse -= strafing * strafeSensitivity * _cameraManager.MoveSensitivity * forceFactor * deltaTime / Time.timeScale;
			newFriction = 0;
			dampingTimeFactor = 1;
		}
		
		// This uses the full unflattened camera forward, so the push can have an upward or
		// downward part.
		if (cInput.GetMouseButton(0) && cInput.GetMouseButton(1))
        {
            // hotkey (lmb + rmb) -> moves the camera forward
            impulse += _cameraTransform.forward * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * deltaTime / Time.timeScale;
			newFriction = 0;
			dampingTimeFactor = 1;
		}
		
		// Middle-button drag pans opposite to the mouse motion, using the raw mouse delta with no
		// time scaling. For example, mouseX 2 with unit sensitivities gives 2 × 125 × 0.05 = 12.5
		// units against the right vector.
		if (cInput.GetMouseButton(2))
		{
			strafing = new Vector3 (_cameraTransform.right.x, 0, _cameraTransform.right.z).normalized;
			forward = new Vector3 (_cameraTransform.forward.x, 0, _cameraTransform.forward.z).normalized;
			
			impulse -= strafing * mouseX * strafeSensitivity * _cameraManager.MoveSensitivity * forceFactor * 0.05f;
			impulse -= forward * mouseY * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * 0.05f;
			
			dampingTimeFactor = 1;
		}
		
		// Scales everything gathered above, and a jump is added only when grounded, where the
		// factor is 1.
		impulse *= impulseFactor;
		btRigidBody.Friction = newFriction;
		btRigidBody.LinearDamping = dumping;

        // The camera target sits height above the body transform, the inverse of the offset that
        // SavePosition and LoadPosition use.
        Vector3 cameraFinalPosition = transform.position;
		cameraFinalPosition.y += height;
		
		_cameraTransform.position = Vector3.SmoothDamp (_cameraTransform.position, 
			cameraFinalPosition, ref positionDampVel, positionDampTime * dampingTimeFactor);
		
		// Rotation smoothing is stretched by Time.timeScale, while position smoothing is not.
		rotationX = Mathf.SmoothDampAngle (rotationX, targetRotationX, ref dampingVelRotationX, dampingTimeRotation*Time.timeScale*dampingTimeFactor);
		rotationY = Mathf.SmoothDampAngle (rotationY, targetRotationY, ref dampingVelRotationY, dampingTimeRotation*Time.timeScale*dampingTimeFactor);
		
		Vector3 eulerQ = new Vector3 (rotationY, 
										rotationX, 
										0f);
		
		// Pitch is negated back to Unity's convention, where a positive x rotation looks down.
		_cameraTransform.rotation = Quaternion.Euler (-eulerQ.x, eulerQ.y, eulerQ.z);
		newFriction = defaultFriction;

        // While paused, the impulse is discarded and both the apply step and the raycast are
        // skipped, so isGrounded keeps its last value.
        if (_scene.Paused)
        {
            impulse = Vector3.zero;
        }

        if (_scene.Paused)
        {
            return;
        }

        btRigidBody.RigidBody.ApplyCentralImpulse (impulse.ToBulletVector3 ());
		impulse = Vector3.zero;
		ray = new Ray(btRigidBody.RigidBody.CenterOfMassPosition.ToUnityVector3 (), Vector3.down);
		
		// Grounded needs a hit within raycastSize and a vertical speed under 1, so rising after a
		// jump or falling counts as airborne.
		isGrounded = BulletLite.RayCast (ray, out groundHit, raycastSize) && Mathf.Abs (btRigidBody.RigidBody.LinearVelocity.Y) < 1f;
    }
	
	/// <summary>
	/// Moves the body home, zeroes its velocity and targets the initial angles. Only an
	/// instantaneous reset snaps the camera and current angles; otherwise they glide there with the
	/// slower factor.
	/// </summary>
	public override void Reset (bool instantaneous)
	{
		transform.position = initialPosition;
		positionDampVel = Vector3.zero;
		
		Matrix centerOfMass = btRigidBody.RigidBody.CenterOfMassTransform;
		// The body centre is placed height below the transform position.
		centerOfMass.Origin = (transform.position - Vector3.up * height).ToBulletVector3 ();
		btRigidBody.RigidBody.CenterOfMassTransform = centerOfMass;
		impulse = Vector3.zero;
		btRigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
		
		targetRotationX = initialRotationX;
		targetRotationY = initialRotationY;
		
		if (instantaneous) 
		{
			_cameraTransform.position = initialPosition;
			rotationX = initialRotationX;
			rotationY = initialRotationY;
		}

		dampingTimeFactor = 5;
	}
	
	public override void RotateUp ()
	{
		// Sensitivity times 15 degrees per real second, clamped to the pitch limits like mouse
		// look.
		targetRotationY += 15f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		targetRotationY = MathUtils.ClampAngle (targetRotationY, minimumPitch, maximumPitch);
	}
	
	public override void RotateDown ()
	{
		targetRotationY -= 15f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		targetRotationY = MathUtils.ClampAngle (targetRotationY, minimumPitch, maximumPitch);
	}
	
	public override void RotateRight ()
	{
		// Yaw turns at 20 degrees per real second and is passed through AngleTo180 instead of
		// being clamped.
		targetRotationX += 20f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		targetRotationX = MathUtils.AngleTo180 (targetRotationX);
	}
	
	public override void RotateLeft ()
	{
		targetRotationX -= 20f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		targetRotationX = MathUtils.AngleTo180 (targetRotationX);
	}
	
	public override void MoveUp ()
	{
		Vector3 direction = _cameraTransform.forward;
		direction.y = 0;
		direction.Normalize ();
		// Unlike the key path, this is not divided by Time.timeScale, so the push follows scaled
		// time.
		impulse += direction * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * Time.deltaTime;
		newFriction = 0;
		dampingTimeFactor = 1;
	}
	
	public override void MoveDown ()
	{
		Vector3 direction = _cameraTransform.forward;
		direction.y = 0;
		direction.Normalize ();
		impulse -= direction * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * Time.deltaTime;
		newFriction = 0;
		dampingTimeFactor = 1;
	}
	
	public override void MoveLeft ()
	{
		Vector3 direction = _cameraTransform.right;
		direction.y = 0;
		direction.Normalize ();
		impulse -= direction * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * Time.deltaTime;
		newFriction = 0;
		dampingTimeFactor = 1;
	}
	
	public override void MoveRight ()
	{
		Vector3 direction = _cameraTransform.right;
		direction.y = 0;
		direction.Normalize ();
		impulse += direction * moveSensitivity * _cameraManager.MoveSensitivity * forceFactor * Time.deltaTime;
		newFriction = 0;
		dampingTimeFactor = 1;
	}

	public override void WheelUp ()
	{
		// Queues a jump that UpdateMovement performs only if the body is grounded.
		toJump = true;
		newFriction = 0;
		dampingTimeFactor = 1;
	}

    public override void WheelDown()
    {

    }

    public override void FocusTarget()
	{
		// LookAt is used only to derive target angles, and the original rotation is restored so
		// the turn happens through smoothing.
		Quaternion camRotation = _cameraTransform.rotation;
		_cameraTransform.LookAt (Target);
		targetRotationY = -MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.x);
		targetRotationX = MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.y);
		_cameraTransform.rotation = camRotation;
	}

	public override void Follow ()
	{
		
	}

	public override void CancelFollow ()
	{

	}

    public override FactoryIO.Scripting.CameraPosition SavePosition(string name) 
    { 
        // Stores the eye position, which is the body plus height, together with the camera
        // rotation.
        return new FactoryIO.Scripting.FPSCameraPosition(name, 
            transform.position + Vector3.up * height,
            _cameraTransform.rotation);
    }

    public override void LoadPosition(FactoryIO.Scripting.CameraPosition cameraPosition) 
    {
        FactoryIO.Scripting.FPSCameraPosition position = cameraPosition as FactoryIO.Scripting.FPSCameraPosition;

        // Height is subtracted to turn the saved eye position back into a body position.
        transform.position = position.CameraPosition - Vector3.up * height;
        positionDampVel = Vector3.zero;

        Matrix centerOfMass = btRigidBody.RigidBody.CenterOfMassTransform;
        centerOfMass.Origin = (transform.position).ToBulletVector3();
        btRigidBody.RigidBody.CenterOfMassTransform = centerOfMass;
        impulse = Vector3.zero;
        
        targetRotationY = -MathUtils.AngleTo180(position.CameraRotation.eulerAngles.x);
        targetRotationX = MathUtils.AngleTo180(position.CameraRotation.eulerAngles.y);

        dampingTimeFactor = 5;
    }
    
    public override void SetCameraTransform(Transform t)
    {
        _cameraTransform = t;
        // Places the body height below the given camera and zeroes the pending impulse and
        // position smoothing.
        transform.position = _cameraTransform.position - Vector3.up * height;
        positionDampVel = Vector3.zero;

        Matrix centerOfMass = btRigidBody.RigidBody.CenterOfMassTransform;
        centerOfMass.Origin = (transform.position).ToBulletVector3();
        btRigidBody.RigidBody.CenterOfMassTransform = centerOfMass;
        impulse = Vector3.zero;

        // Current and target angles are both set, so the view does not swing.
        this.targetRotationY = this.rotationY = -MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.x);
        this.targetRotationX = this.rotationX = MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.y);

        this.btRigidBody.enabled = true;
    }	
    
    public override void ClearCameraTransform()
    {
        // The null camera makes UpdateMovement return at once, and the body stops simulating.
        this._cameraTransform = null;
        this.btRigidBody.enabled = false;
    }
}
