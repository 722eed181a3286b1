/*
 * Drives an orbit camera in which a pivot transform carries the camera as a child at a local z
 * distance, and the pivot's yaw and pitch swing it around a point. Input and the public move,
 * rotate and zoom calls only change target values. Each Update clamps those targets, can keep the
 * view inside the manager's limit planes, and then damps the applied pivot, distance and rotation
 * toward them. Follow mode ties the target to an offset from a followed transform.
 */
using FactoryIO.Scripting;
using System.Collections.Generic;
using UnityEngine;
using CameraPosition = FactoryIO.Scripting.CameraPosition;

public class OrbitCamera : CameraModel
{
	public AnimationCurve translationCurve;
	public AnimationCurve zoomCurve;
	public float minimumPitch = -85.0f;
	public float maximumPitch = 85.0f;
	public float maxTranslationSpeed = 20.0f;
	public float maxZoomSpeed = 5.0f;

	/// <summary>
	/// _pivotPosition is the smoothed pivot actually applied, and _targetPivotPosition is where it
	/// is heading. The velocity field is SmoothDamp state and is zeroed whenever values jump.
	/// </summary>
	private Vector3 _pivotPosition;
	private Vector3 _targetPivotPosition;
	private Vector3 _dampVelPivotPosition;

	private float _cameraDistance;
	private float _targetCameraDistance;
	private float _dampVelCameraDistance;

	private Vector2 _rotation;
	private Vector2 _targetRotation;
	private Vector2 _dampVelRotation;

	/// <summary>
	/// These times are multiplied by Time.timeScale in Update. Together with dt divided by
	/// timeScale, this keeps smoothing speed independent of simulation speed.
	/// </summary>
	private float _dampTimePivotPosition = .1f;
	private float _dampTimeCameraDistance = .05f;
	private float _dampTimeRotation = .03f;

	private Transform _pivotTransform;

	private float _minDistance = .25f;
	private float _maxDistance = 43.75f;

	/// <summary>
	/// Distance last chosen by zoom. RestrictToEnvironment starts from it each frame, so the camera
	/// moves back out once an obstruction is gone, while _targetCameraDistance holds the shortened
	/// value.
	/// </summary>
	private float _cameraDistanceSetPoint;
	private float _translationSpeed;
	private float _zoomSpeed;

	private float _initialCameraDistance;
	private Vector2 _initialRotation;
	private Vector3 _initialPivotPosition;

	private bool _followingGO = false;
	private Vector3 _followOffset;

	private Transform _orbitTransform;
	private Renderer _orbitRender;

	private Transform _previousCameraTransformParent;

	private float _slerpSpeed = 9f;

	/// <summary>
	/// Camera target smooth position.
	/// Accessor for camera manager.
	/// </summary>
	public Vector3 SmoothTarget => _pivotPosition;

	protected override void Awake()
	{
		base.Awake();

		_pivotTransform = transform;
		_orbitTransform = _pivotTransform.Find("Orbit");
		_orbitRender = _orbitTransform.GetComponentInChildren<Renderer>();

		// Reset returns to these values. _initialRotation uses the same (yaw, pitch) layout as
		// _rotation, so 125 is yaw and -30 is pitch.
		_initialCameraDistance = 12.0f;
		_initialRotation = new Vector2(125, -30);
		_initialPivotPosition = new Vector3(33.68371f, 0.0625f, 17.67067f);
	}

	/// <summary>
	/// Update camera smoothing, actual movement and input response.
	/// </summary>
	void Update()
	{
		// Nothing updates without an assigned camera or while the manager locks it, so targets set
		// by other calls wait until then.
		if (_cameraTransform == null || _cameraManager.LockCamera)
		{
			return;
		}

		// Frame time with timeScale divided out, so camera speed does not follow simulation speed;
		// for example, 0.01 s at timeScale 0.5 gives 0.02.
		float dt = Time.deltaTime / Time.timeScale;

		//Cancela o follow caso o objeto em questão suma.
		if (!_cameraManager.FollowTransform ||
			(_cameraManager.FollowTransform && !_cameraManager.FollowTransform.gameObject.activeInHierarchy))
		{
			CancelFollow();
		}

		// Zoom fraction used to read both curves. For example, a distance of 12 out of 43.75
		// samples them at about 0.27, so pan and zoom speed can vary with how far out the camera
		// is.
		float currentZoomPercentage = _cameraDistance / _maxDistance;

		_translationSpeed = translationCurve.Evaluate(currentZoomPercentage) * maxTranslationSpeed * _cameraManager.MoveSensitivity;
		_zoomSpeed = zoomCurve.Evaluate(currentZoomPercentage) * maxZoomSpeed;
		 
		Vector2 mouseOffset = _input.UseAlternativeMouseData
			? FactoryIO.Scripting.Input.Mouse.Delta
			: new Vector2(cInput.GetAxis("mouse_x"), cInput.GetAxis("mouse_y"));

		//Rotation
		if (cInput.GetMouseButton(1))
		{
			Vector2 mouseOffsetInverted = mouseOffset;

			if (_cameraManager.InvertedX)
			{
				mouseOffsetInverted.x = -mouseOffsetInverted.x;
			}

			// X is flipped when InvertedX is set but Y is flipped when InvertedY is not, so by
			// default pitch moves opposite to the raw mouse delta.
			if (!_cameraManager.InvertedY)
			{
				mouseOffsetInverted.y = -mouseOffsetInverted.y;
			}

			_targetRotation += mouseOffsetInverted * _cameraManager.CamerasLookSensitivity;
			// Pitch is clamped after every change, so it stays within ±85 degrees by default.
			_targetRotation.y = MathUtils.ClampAngle(_targetRotation.y, minimumPitch, maximumPitch);
		}

		if (cInput.GetAxis("vertical") != 0.0f || cInput.GetAxis("horizontal") != 0.0f || cInput.GetMouseButton(2))
		{
			if (!UnityEngine.Input.GetKey(KeyCode.LeftControl) && !UnityEngine.Input.GetKey(KeyCode.RightControl))
			{
				Vector3 hRight = new Vector3(_cameraTransform.right.x, 0.0f, _cameraTransform.right.z).normalized;
				Vector3 hForward = new Vector3(_cameraTransform.forward.x, 0.0f, _cameraTransform.forward.z).normalized;
				Vector3 moveForce = cInput.GetAxis("vertical") * _translationSpeed * dt * hForward + cInput.GetAxis("horizontal") * _translationSpeed * dt * hRight;

				if (cInput.GetMouseButton(2))
				{
					moveForce -= hRight * mouseOffset.x * _translationSpeed * 0.02f;
					moveForce -= hForward * mouseOffset.y * _translationSpeed * 0.02f;
				}

				// While following, pan input is discarded because the follow branch overwrites the
				// pivot target each frame.
				if (!_followingGO)
				{
					_targetPivotPosition += moveForce;
				}
			}
		}

		//Zoom
		Vector3 mousePos = UnityEngine.Input.mousePosition;
		bool mouseOutside = mousePos.x < 0 || mousePos.x > Screen.width || mousePos.y < 0 || mousePos.y > Screen.height;

		if (cInput.GetAxis("mouse_wheel") != 0.0f && !_cameraManager.LockScroll && !mouseOutside)
		{
			// Both distances change together, so a zoom also resets the set point that obstruction
			// limiting starts from.
			_cameraDistanceSetPoint = _targetCameraDistance = Mathf.Clamp(_targetCameraDistance - cInput.GetAxis("mouse_wheel") * _zoomSpeed, _minDistance, _maxDistance);
		}

		if (_followingGO)
		{
			Vector3 target = _followOffset + _cameraManager.FollowTransform.position;
			for (int i = 0; i < _cameraManager.LimitPlanes.Count; i++)
			{
				// A follow point on the wrong side of a limit plane is projected back onto that
				// plane by shifting the stored offset, so the correction persists in later frames.
				if (!_cameraManager.LimitPlanes[i].GetSide(target))
				{
					//A posição voltará, ao ponto mais próximo válido, para apenas depois, girar e seguir.
					_followOffset -= _cameraManager.LimitPlanes[i].GetDistanceToPoint(target) * _cameraManager.LimitPlanes[i].normal;
				}
			}

			Target = _followOffset + _cameraManager.FollowTransform.position;
		}

		//Restrict position to environment
		if (_cameraManager.RestrictToEnvironment)
		{
			RestrictToEnvironment(dt);
		}

		//Clamp target
		_targetPivotPosition = new Vector3(
			Mathf.Clamp(_targetPivotPosition.x, -30.0f, 90.0f),
			Mathf.Clamp(_targetPivotPosition.y, -10.0f, 35.0f),
			Mathf.Clamp(_targetPivotPosition.z, -30.0f, 66.0f));

		// Clamped again because RestrictToEnvironment can shorten the distance below _minDistance
		// when a plane is very close.
		_targetCameraDistance = Mathf.Clamp(_targetCameraDistance, _minDistance, _maxDistance);

		//smooth values
		_pivotPosition = Vector3.SmoothDamp(_pivotPosition, _targetPivotPosition, ref _dampVelPivotPosition, _dampTimePivotPosition * Time.timeScale);
		_cameraDistance = Mathf.SmoothDamp(_cameraDistance, _targetCameraDistance, ref _dampVelCameraDistance, _dampTimeCameraDistance * Time.timeScale);
		_rotation.x = Mathf.SmoothDampAngle(_rotation.x, _targetRotation.x, ref _dampVelRotation.x, _dampTimeRotation * Time.timeScale);
		_rotation.y = Mathf.SmoothDampAngle(_rotation.y, _targetRotation.y, ref _dampVelRotation.y, _dampTimeRotation * Time.timeScale);

		//apply to transform
		_cameraTransform.localPosition = new Vector3(0.0f, 0.0f, _cameraDistance);

		// The camera's rotation eases toward the Orbit child's rotation instead of snapping. At 60
		// fps each frame covers about 15% of the remaining angle (9 × 1/60).
		if (!_cameraTransform.rotation.Approximately(_orbitTransform.rotation))
		{
			_cameraTransform.rotation = Quaternion.Slerp(_cameraTransform.rotation, _orbitTransform.rotation, _slerpSpeed * dt);
		}

		_pivotTransform.position = _pivotPosition;
		// Euler x takes pitch from _rotation.y and Euler y takes yaw from _rotation.x; the child
		// camera at local z then orbits the pivot.
		_pivotTransform.rotation = Quaternion.Euler(_rotation.y, _rotation.x, 0.0f);
	}

	/// <summary>
	/// Runs an algorithym to ensure the player will never see outside of the environment.
	/// </summary>
	/// <param name="dt"></param>
	private void RestrictToEnvironment(float dt)
	{
		Vector3 previousPivot = _targetPivotPosition;
		Vector3 target = _targetPivotPosition;
		// Direction from the pivot to where the camera will sit. It is built from the target
		// rotation rather than the smoothed one, so the test anticipates where damping ends.
		Vector3 dir = Quaternion.Euler(_targetRotation.y, _targetRotation.x, 0.0f) * Vector3.forward;
		Vector3 newCameraPos = target + dir * _targetCameraDistance;

		float finalDistance = _cameraDistanceSetPoint;

		//Verificação de parede principais.
		float rayDistance;

		// The ray is cast from the pivot toward the camera, and only planes the pivot is inside of
		// can shorten the distance. For example, a wall 5 units along the ray with a set point of
		// 12 gives 5.
		Ray ray = new Ray(target, dir);
		for (int i = 0; i < _cameraManager.LimitPlanes.Count; i++)
		{
			if (_cameraManager.LimitPlanes[i].GetSide(target))
			{
				if (_cameraManager.LimitPlanes[i].Raycast(ray, out rayDistance))
				{
					finalDistance = Mathf.Min(finalDistance, rayDistance);
				}
			}
		}

		if (_targetCameraDistance > finalDistance)
		{
			//faz a câmera se aproximar instantaneamente no caso do objeto ser muito próximo de
			//uma superfície ou do limite do ambiente.
			_cameraDistance = finalDistance;
		}

		_targetCameraDistance = finalDistance;
		newCameraPos = target + dir * _targetCameraDistance;

		List<Plane> intersectingPlanes;
		bool pivotOutOfLimits;
		if (!CheckCameraLimits(newCameraPos, out intersectingPlanes, out pivotOutOfLimits))
		{
			int listCount = intersectingPlanes.Count;
			Vector3 movement = _targetPivotPosition - previousPivot;
			if (movement != Vector3.zero)
			{
				//Quando não estamos colidindo mas pendendo na direção da colisão, esse código evita que isso ocorra.
				//Parar caso esteja na direção do colidor.
				for (int i = 0; i < listCount; i++)
				{
					movement -= intersectingPlanes[i].GetDistanceToPoint(newCameraPos) * intersectingPlanes[i].normal;
				}
			}

			_targetPivotPosition = previousPivot + movement;

			// If the pivot is outside a plane, it is shifted along each plane normal by the
			// camera's overshoot. Otherwise it creeps away from any plane closer than 0.25, at 3
			// units per second of dt, and the smoothed pivot is snapped to match so damping cannot
			// pull it back.
			if (pivotOutOfLimits)
			{
				for (int i = 0; i < listCount; i++)
				{
					_targetPivotPosition -= intersectingPlanes[i].GetDistanceToPoint(newCameraPos) * intersectingPlanes[i].normal;
				}
			}
			else //Parar pivot caso esteja próximo da parede.
			{
				for (int i = 0; i < listCount; i++)
				{
					if(intersectingPlanes[i].GetDistanceToPoint(_targetPivotPosition) < .25f)
					{
						_targetPivotPosition += intersectingPlanes[i].normal * dt * 3;
						_pivotPosition = _targetPivotPosition;
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects the planes the camera point lies behind and flags whether the pivot target lies
	/// behind any of them. Returns true when the camera is inside all planes. The returned list is
	/// the shared _planeList and is refilled on the next call.
	/// </summary>
	private bool CheckCameraLimits(Vector3 newCameraPos, out List<Plane> intersectingPlanes, out bool pivotOutOfLimits)
	{
		_planeList.Clear();
		pivotOutOfLimits = false;
		for (int i = 0; i < _cameraManager.LimitPlanes.Count; i++)
		{
			if (!_cameraManager.LimitPlanes[i].GetSide(newCameraPos))
			{
				_planeList.Add(_cameraManager.LimitPlanes[i]);
			}

			if (!_cameraManager.LimitPlanes[i].GetSide(_targetPivotPosition))
			{
				pivotOutOfLimits = true;
			}
		}

		intersectingPlanes = _planeList;

		return intersectingPlanes.Count == 0;
	}

	/// <summary>
	/// Resets camera immediately.
	/// </summary>
	/// <param name="instantaneous">Flag that represents if the transition will be instaneous or will alter the values in Update.</param>
	public override void Reset(bool instantaneous)
	{
		// The targets move at once. With instantaneous false, the damped values glide there in
		// later Updates, and the zeroed velocities start that glide from rest.
		_targetPivotPosition = _initialPivotPosition;
		_targetRotation = _initialRotation;
		_targetCameraDistance = _cameraDistanceSetPoint = _initialCameraDistance;

		_dampVelCameraDistance = 0;
		_dampVelRotation = Vector2.zero;
		_dampVelPivotPosition = Vector3.zero;

		if (!instantaneous)
		{
			return;
		}

		_pivotPosition = _initialPivotPosition;
		_rotation = _initialRotation;
		_cameraDistance = _initialCameraDistance;
	}

	#region ICameraController Members

	public override void RotateUp()
	{
		// Keyboard rotation turns pitch 15 and yaw 25 degrees per unscaled second, times look
		// sensitivity. Yaw goes through MathUtils.AngleTo180 instead of being clamped.
		_targetRotation.y -= 15.0f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		_targetRotation.y = MathUtils.ClampAngle(_targetRotation.y, minimumPitch, maximumPitch);
	}

	public override void RotateDown()
	{
		_targetRotation.y += 15.0f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		_targetRotation.y = MathUtils.ClampAngle(_targetRotation.y, minimumPitch, maximumPitch);
	}

	public override void RotateRight()
	{
		_targetRotation.x -= 25.0f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		_targetRotation.x = MathUtils.AngleTo180(_targetRotation.x);
	}

	public override void RotateLeft()
	{
		_targetRotation.x += 25.0f * Time.deltaTime / Time.timeScale * _cameraManager.CamerasLookSensitivity;
		_targetRotation.x = MathUtils.AngleTo180(_targetRotation.x);
	}

	public override void MoveUp()
	{
		// Keyboard panning runs at half the input-driven speed along the flattened camera axes,
		// using the _translationSpeed from the last Update.
		Vector3 finalForce = new Vector3(_cameraTransform.forward.x, 0, _cameraTransform.forward.z).normalized * _translationSpeed * Time.deltaTime / Time.timeScale * 0.5f;
		_targetPivotPosition += finalForce;
	}

	public override void MoveDown()
	{
		Vector3 finalForce = new Vector3(_cameraTransform.forward.x, 0.0f, _cameraTransform.forward.z).normalized * _translationSpeed * Time.deltaTime / Time.timeScale * 0.5f;
		_targetPivotPosition -= finalForce;
	}

	public override void MoveRight()
	{
		Vector3 finalForce = new Vector3(_cameraTransform.right.x, 0, _cameraTransform.right.z).normalized * _translationSpeed * Time.deltaTime / Time.timeScale * 0.5f;
		_targetPivotPosition += finalForce;
	}

	public override void MoveLeft()
	{
		Vector3 finalForce = new Vector3(_cameraTransform.right.x, 0, _cameraTransform.right.z).normalized * _translationSpeed * Time.deltaTime / Time.timeScale * 0.5f;
		_targetPivotPosition -= finalForce;
	}

	public override void WheelUp()
	{
		// Keyed zoom moves 5 × _zoomSpeed per unscaled second, is clamped to 0.25–43.75, and is
		// copied to the set point.
		_cameraDistanceSetPoint = _targetCameraDistance = Mathf.Clamp(_targetCameraDistance -= 5f * _zoomSpeed * Time.deltaTime / Time.timeScale, _minDistance, _maxDistance);
	}

	public override void WheelDown()
	{
		_cameraDistanceSetPoint = _targetCameraDistance = Mathf.Clamp(_targetCameraDistance += 5f * _zoomSpeed * Time.deltaTime / Time.timeScale, _minDistance, _maxDistance);
	}

	/// <summary>
	/// Moves the pivot onto Target while the camera stays put in world space. Unparenting keeps the
	/// camera still, LookAt aims the pivot at it, and reparenting turns the camera's offset into a
	/// local z distance.
	/// </summary>
	public override void FocusTarget()
	{
		_cameraTransform.parent = null;
		_pivotTransform.position = _pivotPosition = Target;
		_pivotTransform.LookAt(_cameraTransform);
		_cameraTransform.parent = transform;

		//Adaptando novo valores da câmera.
		Vector3 angles = _pivotTransform.rotation.eulerAngles;
		_rotation = _targetRotation = new Vector2(MathUtils.AngleTo180(angles.y), MathUtils.AngleTo180(angles.x));
		_cameraDistance = _targetCameraDistance = _cameraDistanceSetPoint = _cameraTransform.localPosition.z;

		_dampVelCameraDistance = 0;
		_dampVelRotation = Vector2.zero;
		_dampVelPivotPosition = Vector3.zero;
	}

	public override void Follow()
	{
		SetFollowTransform();
		if(_cameraManager.FollowTransform == null)
		{
			return;
		}

		Vector3 newTarget;
		// When PickTargetFollow supplies a point, the view re-centres on it first; the offset is
		// then taken from whatever Target holds.
		if(PickTargetFollow(out newTarget))
		{
			Target = newTarget;
			FocusTarget();
		}

		_followOffset = Target - _cameraManager.FollowTransform.position;
		
		_followingGO = true;
	}

	public override void CancelFollow()
	{
		_followingGO = false;
		_cameraManager.FollowTransform = null;
	}

	public override CameraPosition SavePosition(string name)
	{
		return new OrbitCameraPosition(name, _cameraTransform.position, _targetPivotPosition);
	}

	public override void LoadPosition(CameraPosition cameraPosition)
	{
		OrbitCameraPosition orbitCameraPosition = cameraPosition as OrbitCameraPosition;

		// The rig is posed at the saved camera and pivot only to read the target yaw, pitch and
		// distance. It is then returned to the old pose and the current values are read from that,
		// so Update glides from the old view to the saved one.
		_cameraTransform.parent = null;

		Vector3 oldCameraPosition = _cameraTransform.position;
		Vector3 oldPivotPosition = _pivotTransform.position;

		_cameraTransform.position = orbitCameraPosition.CameraPosition;

		_targetPivotPosition = orbitCameraPosition.PivotPosition;
		_pivotTransform.position = _targetPivotPosition;
		_pivotTransform.LookAt(_cameraTransform);
		_cameraTransform.parent = transform;

		_targetRotation.x = MathUtils.AngleTo180(_pivotTransform.rotation.eulerAngles.y);
		_targetRotation.y = MathUtils.AngleTo180(_pivotTransform.rotation.eulerAngles.x);

		_targetCameraDistance = _cameraDistanceSetPoint = _cameraTransform.localPosition.z;

		_cameraTransform.parent = null;

		_cameraTransform.position = oldCameraPosition;
		_pivotTransform.position = oldPivotPosition;
		_pivotTransform.LookAt(_cameraTransform);
		_cameraTransform.parent = transform;

		Vector3 angles = _pivotTransform.rotation.eulerAngles;
		_rotation = new Vector2(MathUtils.AngleTo180(angles.y), MathUtils.AngleTo180(angles.x));
		_cameraDistance = _cameraTransform.localPosition.z;

		_dampVelCameraDistance = 0;
		_dampVelRotation = Vector2.zero;
		_dampVelPivotPosition = Vector3.zero;
	}

	public override void SetCameraTransform(Transform newCameraTransform)
	{
		_cameraTransform = newCameraTransform;
		_previousCameraTransformParent = _cameraTransform.parent;

		// Places the pivot along the camera's view at the initial distance of 12, or nearer if a
		// limit plane is hit first; for example, a plane 7 units ahead gives a pivot 7 units out.
		float distanceToCollision = _initialCameraDistance;
		Ray ray = new Ray(_cameraTransform.position, _cameraTransform.forward);
		for (int i = 0; i < _cameraManager.LimitPlanes.Count; i++)
		{
			Plane plane = _cameraManager.LimitPlanes[i];
			float rayDistance;
			if (plane.Raycast(ray, out rayDistance))
			{
				distanceToCollision = Mathf.Min(distanceToCollision, rayDistance);
			}
		}
			
		_targetPivotPosition = _pivotPosition = _cameraTransform.position + _cameraTransform.forward * distanceToCollision;
		_pivotTransform.position = _targetPivotPosition;
		_pivotTransform.LookAt(_cameraTransform);
		Vector3 angles = _pivotTransform.rotation.eulerAngles;
		_targetRotation = _rotation = new Vector2(MathUtils.AngleTo180(angles.y), MathUtils.AngleTo180(angles.x));

		_cameraTransform.parent = transform;
		_cameraDistance = _targetCameraDistance = _cameraDistanceSetPoint = _cameraTransform.localPosition.z;
		_dampVelCameraDistance = 0;

		// The renderer under the Orbit child is shown only while this controller owns a camera.
		_orbitRender.enabled = true;
	}
	public override void ClearCameraTransform()
	{
		_cameraTransform.parent = _previousCameraTransformParent;
		_cameraTransform = null;
		_orbitRender.enabled = false;
	}

	/// <summary>
	/// Camera target, setter/getter for camera manager.
	/// </summary>
	public override Vector3 Target
	{
		get
		{
			return _targetPivotPosition;
		}
		set
		{
			_targetPivotPosition = value;
		}
	}
	#endregion

	private List<Plane> _planeList = new List<Plane>();
}
