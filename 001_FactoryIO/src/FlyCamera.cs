/*
 * Flies the manager's camera by driving an invisible physics body. Each Update sums keyboard,
 * mouse and button-call input into an impulse, writes it to the body as linear velocity, and then
 * eases the camera transform toward the body's position and toward target yaw and pitch angles.
 * The public Rotate, Move and Wheel methods only add to the same targets and impulse, so their
 * effect appears on the next Update. SetCameraTransform must run before anything moves, since it
 * supplies the camera transform and enables the body. Reset, LoadPosition and SetCameraTransform
 * teleport the body and clear its motion.
 */
using UnityEngine;
using FactoryIO.Scripting;
using BulletSharp.Math;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

public class FlyCamera : CameraModel
{
    public float moveSensitivity = 1f;
    public float strafeSensitivity = 1f;
    public float ascendSensitivity = 5f;
    public float minimumPitch = -90f;
    public float maximumPitch = 90f;

    public float forceFactor = 125f;
    public float dumpingFactor = 0.5f;
    public float dampTimePosition = 0.125f;
    public float dampingTimeRotation = 0.05f;
    public float dampingTimeForceFactor = 3f;
    /// <summary>
    /// Multiplies the rotation smoothing time. Reset and LoadPosition set it to 5 for a slow swing
    /// (0.05 s becomes 0.25 s), and any user rotation, pan or scroll puts it back to 1.
    /// </summary>
    private float dampingTimeFactor = 1f;

    /// <summary>
    /// Target angles in degrees: X is yaw and Y is pitch with its sign flipped, so the camera is
    /// set to Euler(-Y, X, 0).
    /// </summary>
    private float targetRotationX;
    private float targetRotationY;

    /// <summary>
    /// Current smoothed angles, which chase the targets in Update.
    /// </summary>
    private float rotationX;
    private float rotationY;

    private float dampingVelRotationX;
    private float dampingVelRotationY;


    BtRigidBody btRigidBody;

    Vector3 positionDampVel;
    /// <summary>
    /// Movement summed during one frame; the end of each unpaused Update turns it into velocity and
    /// clears it.
    /// </summary>
    Vector3 impulse;

    float currentForceFactor;
    float dampingForceFactor;

    Vector3 initialPosition;
	float initialRotationX;
	float initialRotationY;

    /// <summary>
    /// Becomes true once the right button has been held longer than mouseLockedOnRotationTime while
    /// the manager asks for a locked mouse.
    /// </summary>
    private bool isMouseLockedOnRotation = false;
	private float mouseLockedOnRotationET = 0.0f;
	private const float mouseLockedOnRotationTime = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        // Pose that Reset returns to.
        initialPosition = new Vector3(42.6f, 5.74f, 11.76f);
		initialRotationX = -55f;
		initialRotationY = -30f;

        // Seeds both current and target angles from this object's rotation so the first Update
        // does not swing.
        targetRotationY = rotationY = -transform.eulerAngles.x;
        targetRotationX = rotationX = transform.eulerAngles.y;

        btRigidBody = GetComponent<BtRigidBody>();
        // The body stays disabled until SetCameraTransform gives it a camera.
        btRigidBody.enabled = false;

        btRigidBody.IsKinematic = false;
        // The body is non-kinematic with zero gravity, so it moves only by the velocity that
        // Update writes.
        btRigidBody.SetGravity(BulletSharp.Math.Vector3.Zero);
    }

    void Update()
    {
        // DO NOT execute if there's no camera.
        if (!_cameraTransform || _cameraManager.LockCamera)
            return;

        // Alternative mouse data takes the scripting Input deltas instead of the cInput axes.
        bool useAlternativeData = _input.UseAlternativeMouseData;
        float mouseDeltaX = (useAlternativeData) ? FactoryIO.Scripting.Input.Mouse.Delta.x : cInput.GetAxis("mouse_x");
        float mouseDeltaY = (useAlternativeData) ? FactoryIO.Scripting.Input.Mouse.Delta.y : cInput.GetAxis("mouse_y");

        // Only when the right button is pressed
        if (cInput.GetMouseButton(1))
        {
            // Lock mouse rotation
            if (_cameraManager.LockMouseOnRotation && !isMouseLockedOnRotation)
			{
				// Dividing by Time.timeScale undoes the scaling in deltaTime, so the 0.5 s hold is
				// counted in real time at any simulation speed.
				mouseLockedOnRotationET += Time.deltaTime / Time.timeScale;
				if (mouseLockedOnRotationET > mouseLockedOnRotationTime)
				{
					mouseLockedOnRotationET = 0.0f;
					isMouseLockedOnRotation = true;
				}
			}

            if (isMouseLockedOnRotation && !useAlternativeData)
            {
                _cameraManager.MouseLocked = true;
            }

            float mouseDeltaXAdjusted = (_cameraManager.InvertedX) ? -mouseDeltaX : mouseDeltaX;
            float mouseDeltaYAdjusted = (_cameraManager.InvertedY) ? -mouseDeltaY : mouseDeltaY;

            targetRotationX += mouseDeltaXAdjusted * _cameraManager.CamerasLookSensitivity;
            targetRotationY += mouseDeltaYAdjusted * _cameraManager.CamerasLookSensitivity;
            // Only pitch is clamped, to the minimumPitch..maximumPitch range; mouse yaw
            // accumulates without wrapping.
            targetRotationY = MathUtils.ClampAngle(targetRotationY, minimumPitch, maximumPitch);
            

            dampingTimeFactor = 1f;
        }
        else
        {
            // Releasing the right button drops the lock and restarts the hold timer.
            if (_cameraManager.MouseLocked)
                _cameraManager.MouseLocked = false;

            isMouseLockedOnRotation = false;
            mouseLockedOnRotationET = 0f;
        }

        if (cInput.GetAxis("vertical") != 0)
        {
            // Each keyboard term is scaled by deltaTime / timeScale; together with
            // timeScaleModifier below, this makes the resulting velocity independent of frame
            // rate.
            impulse += _cameraTransform.forward * cInput.GetAxis("vertical") * moveSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
        }
        // Left + Right move forward
        if (cInput.GetMouseButton(0) && cInput.GetMouseButton(1))
        {
            // Holding both left and right buttons moves forward at the full rate, in addition to
            // any vertical key input.
            impulse += _cameraTransform.forward * moveSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
        }

        if (cInput.GetAxis("horizontal") != 0)
        {
            impulse += _cameraTransform.right * cInput.GetAxis("horizontal") * strafeSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
        }

        // Only when the middle button is pressed
        if (cInput.GetMouseButton(2))
        {
            // Panning uses the right vector flattened onto the ground plane, so a horizontal drag
            // never changes height. The drag terms are per-frame mouse deltas and are not scaled
            // by deltaTime.
            var horizontalDirection = new Vector3(_cameraTransform.right.x, 0, _cameraTransform.right.z).normalized;
            impulse -= horizontalDirection * mouseDeltaX * strafeSensitivity * 0.05f;
            impulse -= _cameraTransform.forward * mouseDeltaY * moveSensitivity * 0.05f;
            dampingTimeFactor = 1f;
        }

        Vector3 mousePosition = UnityEngine.Input.mousePosition;
        // The wheel is ignored while the cursor is outside the window.
        bool isMouseOutsideScreen = (mousePosition.x < 0f || mousePosition.x > Screen.width || mousePosition.y < 0.0 || mousePosition.y > Screen.height);
        // Move camera along the world Y axis.
        if (cInput.GetAxis("mouse_wheel") != 0 && !_cameraManager.LockScroll && !isMouseOutsideScreen)
        {
            // The wheel raises or lowers the camera along world up, not along the view direction.
            impulse += (Vector3.up * cInput.GetAxis("mouse_wheel") * ascendSensitivity * _cameraManager.MoveSensitivity * 0.02f);
            dampingTimeFactor = 1f;
        }



        // The camera trails the body's position with a fixed smoothing time, and this runs even
        // while paused.
        _cameraTransform.position = Vector3.SmoothDamp(_cameraTransform.position, transform.position, ref positionDampVel, dampTimePosition);

        // Multiplying the smoothing time by timeScale offsets the scaled deltaTime that
        // SmoothDampAngle uses by default, so turns take the same real time at any simulation
        // speed.
        rotationX = Mathf.SmoothDampAngle(rotationX, targetRotationX, ref dampingVelRotationX, dampingTimeRotation * dampingTimeFactor * Time.timeScale);
        rotationY = Mathf.SmoothDampAngle(rotationY, targetRotationY, ref dampingVelRotationY, dampingTimeRotation * dampingTimeFactor * Time.timeScale);

        _cameraTransform.rotation = Quaternion.Euler(-rotationY, rotationX, 0f);

        // While paused the impulse is dropped and the body's velocity is left unchanged.
        if (_scene.Paused)
            impulse = Vector3.zero;		// clears impulse.

        if (_scene.Paused)
            return;

        // Example: at timeScale 1 and 60 fps (deltaTime 1/60) the modifier is 1; at 30 fps it is
        // 0.5, which cancels the doubled deltaTime in each keyboard term, so a held key gives the
        // same velocity.
        float timeScaleModifier = Time.timeScale / (60 * Time.deltaTime);
        btRigidBody.RigidBody.LinearVelocity = impulse.ToBulletVector3() * timeScaleModifier;
        impulse = Vector3.zero;		// clears impulse.

    }

    public override void Reset(bool instantaneous)
    {
        // Reset Position
        transform.position = initialPosition;
        // The new position is written to both this GameObject and the physics body's center of
        // mass, and the velocity is zeroed, so the body starts from the new spot at rest.
        positionDampVel = Vector3.zero;

        Matrix m = btRigidBody.RigidBody.CenterOfMassTransform;
        m.Origin = transform.position.ToBulletVector3();
        btRigidBody.RigidBody.CenterOfMassTransform = m;

        impulse = Vector3.zero;
        btRigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;

        // Reset Rotation
        targetRotationX = initialRotationX;
		targetRotationY = initialRotationY;
        
		// Without instantaneous only the body jumps; the camera position and the current angles
		// ease toward it.
		if (instantaneous)
		{
			_cameraTransform.position = initialPosition;
			rotationX = initialRotationX;
			rotationY = initialRotationY;
		}

        dampingTimeFactor = 5f;
    }

    #region ICameraMovement Implementation

    public override void RotateUp()
    {
        // Turns at 15 degrees per real second times the look sensitivity; RotateRight and
        // RotateLeft use 20.
        targetRotationY += 15f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
        targetRotationY = MathUtils.ClampAngle(targetRotationY, minimumPitch, maximumPitch);
    }

    public override void RotateDown()
    {
        targetRotationY -= 15f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
        targetRotationY = MathUtils.ClampAngle(targetRotationY, minimumPitch, maximumPitch);
    }

    public override void RotateRight()
    {
        targetRotationX += 20f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
        // Yaw from these calls goes through AngleTo180, unlike mouse yaw in Update.
        targetRotationX = MathUtils.AngleTo180(targetRotationX);
    }

    public override void RotateLeft()
    {
        targetRotationX -= 20f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
        targetRotationX = MathUtils.AngleTo180(targetRotationX);
    }

    public override void MoveUp()
    {
        impulse += _cameraTransform.forward * moveSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
    }

    public override void MoveDown()
    {
        impulse -= _cameraTransform.forward * moveSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
    }

    public override void MoveLeft()
    {
        impulse -= _cameraTransform.right * strafeSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
    }

    public override void MoveRight()
    {
        impulse += _cameraTransform.right * strafeSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale;
    }

    public override void WheelUp()
    {
        // Wheel calls add a fifth of the per-second ascend rate.
        impulse += (Vector3.up * ascendSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale) * 0.2f;
    }

    public override void WheelDown()
    {
        impulse -= (Vector3.up * ascendSensitivity * _cameraManager.MoveSensitivity * Time.deltaTime / Time.timeScale) * 0.2f;
    }

    public override void FocusTarget()
    {
        Transform cameraTransform = _cameraTransform;

        Quaternion oldRot = cameraTransform.rotation;

        // LookAt is used only to compute target angles; the old rotation is then restored so that
        // Update eases the camera there.
        cameraTransform.LookAt(Target);

        targetRotationY = -MathUtils.AngleTo180(cameraTransform.rotation.eulerAngles.x);
        targetRotationX = MathUtils.AngleTo180(cameraTransform.rotation.eulerAngles.y);

        cameraTransform.rotation = oldRot;
    }

    public override void Follow()
    {
        // intentionally blank
    }
	public override void CancelFollow()
    {
        // intentionally blank
    }

	public override CameraPosition SavePosition(string name)
    {
        // Stores the body's position but the camera's currently displayed rotation.
        return new FlyCameraPosition(name, transform.position, _cameraTransform.rotation);
    }

    public override void LoadPosition(CameraPosition cameraPosition)
    {
        // Expects a FlyCameraPosition such as SavePosition returns.
        FlyCameraPosition flyCameraPosition = (cameraPosition as FlyCameraPosition);

        transform.position = flyCameraPosition.CameraPosition;
        positionDampVel = Vector3.zero;

        Matrix m = btRigidBody.RigidBody.CenterOfMassTransform;
        m.Origin = transform.position.ToBulletVector3();
        btRigidBody.RigidBody.CenterOfMassTransform = m;

        impulse = Vector3.zero;
        btRigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;

        // Reset Rotation
        targetRotationY = -MathUtils.AngleTo180(flyCameraPosition.CameraRotation.eulerAngles.x);
        targetRotationX = MathUtils.AngleTo180(flyCameraPosition.CameraRotation.eulerAngles.y);

        dampingTimeFactor = 5f;
    }

    public override void SetCameraTransform(Transform t)
    {
        _cameraTransform = t;

        transform.position = _cameraTransform.position;
        positionDampVel = Vector3.zero;

        Matrix m = btRigidBody.RigidBody.CenterOfMassTransform;
        m.Origin = transform.position.ToBulletVector3();
        btRigidBody.RigidBody.CenterOfMassTransform = m;

        impulse = Vector3.zero;
        btRigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;

        // Current and target angles both match the handed-over camera, so taking control causes no
        // jump.
        targetRotationY = rotationY = -MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.x);
        targetRotationX = rotationX = MathUtils.AngleTo180(_cameraTransform.rotation.eulerAngles.y);

        btRigidBody.enabled = true;
    }

    public override void ClearCameraTransform()
    {
        _cameraTransform = null;

        // With the camera cleared, Update returns at once.
        btRigidBody.enabled = false;
    }

    #endregion
}
