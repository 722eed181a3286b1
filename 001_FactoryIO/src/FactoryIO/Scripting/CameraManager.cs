/*
 * Switches the view among an orbit, a fly and an FPS camera model, drives each frame's field of
 * view, zoom, double-click focus, follow and cycling through saved camera positions, and writes
 * its settings and saved positions out as command lines or XML. Awake collects sibling components
 * and applies defaults, and Start picks the orbit model and reads the environment limits, so
 * SetEnvironment runs only after a first model exists. CameraPositions is the shared list that
 * SavePosition, LoadPosition, CameraPositionIndex, Serialize and Deserialize all read or change,
 * and CameraPositionChanged fires after each add, remove or clear.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace FactoryIO.Scripting
{
	public class CameraManager : MonoBehaviour
	{
		public delegate void CameraPositionDelegate(CameraManager sender);
		/// <summary>
		/// Invoked after SavePosition, RemovePosition and ClearPositions; LoadPosition and the
		/// cycling index do not raise it.
		/// </summary>
		public CameraPositionDelegate CameraPositionChanged;

		public float minLookSensitivity = 0.1f;
		public float maxLookSensitivity = 5.0f;
		public float fovSmoothTime = 0.1f;
		public float doubleClickTimer = 0.3f;
		public BtCollisionFilterGroups defaultCameraGroup = BtCollisionFilterGroups.Cameras;
		public BtCollisionFilterGroups detectedCameraGroup = BtCollisionFilterGroups.DefaultFilter;
		public Transform cameraTransform;
		public OrbitCamera orbitCamera;
		public FlyCamera flyCamera;
		public FPSCamera fpsCamera;
		public GameObject orbitTarget;

		/// <summary>
		/// Time of the last lone click release, or -1 once a double-click has been used up, so a
		/// third click starts a new pair.
		/// </summary>
		private float _doubleClickTime = -1.0f;
		/// <summary>
		/// Compared against a squared distance in pixels, so the mouse may move about 7 pixels
		/// between the two clicks.
		/// </summary>
		private float _doubleClickPositionThreshold = 50;
		private const int ScreenshotWidth = 400;
		private const int ScreenshotHeight = 226;
		private const int ThumbnailWidth = 192;
		private const int ThumbnailHeight = 108;

		private UI _ui;
		private Video _video;
		private Console _console;
		private CursorManager _cursorManager;
        private ContextMediator _contextMediator;

        private Vector3 _doubleClickPosition;

		private float _fov;
		private float _currentFOV;
		private float _targetFOV;
		private float _fovVel;
		private float _lookSensitivity;
		private float _moveSensitivity;
		private bool _waitingToFollow;
		private bool _cameraDetectedBySensors;
		private bool _mouseLocked;

		private EnvironmentObject _environment;
		private EnvironmentSectionHider _environmentHider;
		private bool _restrictToEnvironment;
		private List<Plane> _limitPlanes = new List<Plane>();

		private float _cameraVerticalObliqueness;

		private int _cameraPositionIndex = -1;
		/// <summary>
		/// Unscaled seconds since the last position load; LoadPosition sets it back to zero, so
		/// each load restarts the countdown.
		/// </summary>
		private float _positionCycleElapsed;
		private float _positionCycleInterval;

		private void Awake()
		{
			_ui = GetComponent<UI>();
			_video = GetComponent<Video>();
			_console = GetComponent<Console>();
			_cursorManager = GetComponent<CursorManager>();
			_contextMediator = GetComponent<ContextMediator>();

			MainCamera = cameraTransform.Find("Main Camera").GetComponent<Camera>();
			CameraPositions = new List<CameraPosition>();

			// Default sets FOV first, so the current and target FOV below start at that value and
			// do not animate in from zero.
			Default();

			_currentFOV = _targetFOV = FOV;

			ChangeCamerasFilterGroup(defaultCameraGroup);
		}

		private void Start()
		{
			// CurrentCameraModel is still null here, so no earlier model is detached, and
			// _environmentHider is still null, so the hider is left alone until SetEnvironment.
			SetOrbitCamera();
			CurrentCameraModel.Reset(true);
			SetEnvironment(GameObject.FindGameObjectWithTag("Environment").GetComponent<EnvironmentObject>());
		}

		private void Update()
		{
			// The smoothing runs ahead of the lock check, so a zoom already under way finishes
			// even while input is locked.
			_currentFOV = Mathf.SmoothDamp(_currentFOV, _targetFOV, ref _fovVel, fovSmoothTime);
			MainCamera.fieldOfView = _currentFOV;

			LockCamera = UICamera.IsInputUISelected() || _ui.WindowOpened || _console.FocusInput;

			LockScroll = CursorManager.IsHoveringUI;

			if (LockCamera) { return; }

			// A click while waiting ends the wait every time, but starts a follow only in the Run
			// context and only when the hit test reports false.
			if (WaitingToFollow && cInput.GetMouseButton(0))
			{
				if ((_contextMediator.Current == Contexts.Run && !cInput.HitTest()))
				{
					CurrentCameraModel.Follow();
				}

				WaitingToFollow = false;
			}

			if (cInput.GetMouseButtonUpHT(0))
			{
				// Time.time is scaled, so the window is scaled as well: with doubleClickTimer 0.3
				// and timeScale 2, clicks 0.6 game seconds or 0.3 real seconds apart still count.
				if (Time.time - _doubleClickTime < doubleClickTimer * Time.timeScale && Vector3.SqrMagnitude(UnityEngine.Input.mousePosition - _doubleClickPosition) < _doubleClickPositionThreshold)
				{
					CurrentCameraModel.CancelFollow();
					CurrentCameraModel.Focus();
					_doubleClickTime = -1.0f;
				}
				else
				{
					_doubleClickTime = Time.time;
					_doubleClickPosition = UnityEngine.Input.mousePosition;
				}
			}

			// Zoom holds only while the key is down; every other frame sets the target back to
			// FOV.
			if (cInput.GetKey("zoom"))
			{
				ZoomIn();
			}
			else
			{
				ZoomOut();
			}

			if (cInput.GetKeyDown("camera_reset"))
			{
				CurrentCameraModel.Reset(false);
			}

			// The first Escape cancels a pending follow; only when nothing is pending does it
			// cancel an active one.
			if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
			{
				if (WaitingToFollow)
				{
					WaitingToFollow = false;
				}
				else
				{
					CurrentCameraModel.CancelFollow();
				}
			}

			// Dividing by timeScale counts real seconds, so the cycle runs at the same pace at any
			// simulation speed.
			if (_contextMediator.Current == Contexts.Run && _positionCycleInterval > 0) { _positionCycleElapsed += Time.deltaTime / Time.timeScale; }
			// Incrementing the index loads the next position, and LoadPosition resets the elapsed
			// time, so this fires once per interval.
			if (_positionCycleElapsed > _positionCycleInterval) { CameraPositionIndex++; }

			if (cInput.GetButtonDown("changeCameraPos+")) { CameraPositionIndex++; }
			if (cInput.GetButtonDown("changeCameraPos-")) { CameraPositionIndex--; }

			if (CurrentCameraModel == orbitCamera)
			{
				// The orbit target marker stays visible only while the view is being rotated,
				// panned or moved, and follows the orbit camera's smoothed target.
				if (cInput.GetMouseButton(1) || cInput.GetAxis("vertical") != 0 || cInput.GetAxis("horizontal") != 0 || cInput.GetMouseButton(2))
				{
					if (!orbitTarget.gameObject.activeSelf)
					{
						orbitTarget.gameObject.SetActive(true);
					}

					orbitTarget.transform.position = orbitCamera.SmoothTarget;
				}
				else
				{
					if (orbitTarget.gameObject.activeSelf)
					{
						orbitTarget.gameObject.SetActive(false);
					}
				}
			}
		}

		public void SetOrbitCamera()
		{
			if (CurrentCameraModel == orbitCamera) { return; }

			if (CurrentCameraModel)
			{
				CurrentCameraModel.ClearCameraTransform();
				CurrentCameraModel.CancelFollow();
			}
			// The section hider runs only under the orbit model and only while the view is not
			// restricted to the environment.
			if (_environmentHider != null)
			{
				_environmentHider.enabled = !_restrictToEnvironment;
			}

			CurrentCameraModel = orbitCamera;
			CurrentCameraModel.SetCameraTransform(cameraTransform);
		}

		public void SetFlyCamera()
		{
			if (CurrentCameraModel == flyCamera) { return; }

			if (CurrentCameraModel)
			{
				CurrentCameraModel.ClearCameraTransform();
				CurrentCameraModel.CancelFollow();
			}
			if (_environmentHider != null)
			{
				_environmentHider.enabled = false;
			}

			// Before the fly model takes over, the position is clamped into a fixed box, one range
			// per axis.
			cameraTransform.position = new Vector3(Mathf.Clamp(cameraTransform.position.x, 0.5f, 59), Mathf.Clamp(cameraTransform.position.y, 0.5f, 12),  Mathf.Clamp(cameraTransform.position.z, 0.5f, 35));

			CurrentCameraModel = flyCamera;
			CurrentCameraModel.SetCameraTransform(cameraTransform);
		}

		public void SetFPSCamera()
		{
			if (CurrentCameraModel == fpsCamera) { return; }

			if (CurrentCameraModel)
			{
				CurrentCameraModel.ClearCameraTransform();
				CurrentCameraModel.CancelFollow();
			}
			if (_environmentHider != null)
			{
				_environmentHider.enabled = false;
			}

			// The same box clamp as in SetFlyCamera is applied before the FPS model takes over.
			cameraTransform.position = new Vector3(Mathf.Clamp(cameraTransform.position.x, 0.5f, 59), Mathf.Clamp(cameraTransform.position.y, 0.5f, 12), Mathf.Clamp(cameraTransform.position.z, 0.5f, 35));

			CurrentCameraModel = fpsCamera;
			CurrentCameraModel.SetCameraTransform(cameraTransform);
		}

		public void SavePosition(string name)
		{
			CameraPositions.Add(CurrentCameraModel.SavePosition(name));

			CameraPositionChanged?.Invoke(this);
		}

		public void RemovePosition(CameraPosition position)
		{
			CameraPositions.Remove(position);

			CameraPositionChanged?.Invoke(this);
		}

		public void LoadPosition(CameraPosition cameraPosition)
		{
			if (CameraPositions.Contains(cameraPosition))
			{
				// A position missing from the list, such as the one Deserialize loads and then
				// removes, leaves the index unchanged.
				_cameraPositionIndex = CameraPositions.IndexOf(cameraPosition);
			}

			// Switching the model first detaches the old one, so the new model applies the saved
			// pose to a camera it already owns.
			switch (cameraPosition.Type)
			{
				case CameraType.OrbitCamera:
					SetOrbitCamera();
					break;
				case CameraType.FlyCamera:
					SetFlyCamera();
					break;
				case CameraType.FPSCamera:
					SetFPSCamera();
					break;
			}

			CurrentCameraModel.LoadPosition(cameraPosition);

			_positionCycleElapsed = 0.0f;
		}

		public void LoadPosition(int index)
		{
			if (CameraPositions.Count == 0) { return; }

			// An out-of-range index picks the nearest end: with 3 positions, 7 loads the last and
			// -2 loads the first.
			LoadPosition(CameraPositions[Mathf.Clamp(index, 0, CameraPositions.Count - 1)]);
		}

		public void ClearPositions()
		{
			_cameraPositionIndex = -1;
			CameraPositions.Clear();
			CameraPositionChanged?.Invoke(this);
		}

		/// <summary>
		/// A PNG of the main camera's view, thumbnail sized (as scene files keep it) or screenshot sized.
		/// </summary>
		public byte[] TakeScreenshot(bool thumbnail)
		{
			int width = thumbnail ? ThumbnailWidth : ScreenshotWidth;
			int height = thumbnail ? ThumbnailHeight : ScreenshotHeight;
			RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.Default);
			// The previously active render texture is kept and restored below, so other rendering
			// is left as it was.
			RenderTexture previousActive = RenderTexture.active;
			MainCamera.targetTexture = renderTexture;
			MainCamera.Render();
			RenderTexture.active = renderTexture;
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			texture.Apply();
			// Clearing the target texture makes the main camera draw to the screen again.
			MainCamera.targetTexture = null;
			RenderTexture.active = previousActive;
			RenderTexture.ReleaseTemporary(renderTexture);
			byte[] png = texture.EncodeToPNG();
			// The Texture2D is destroyed once encoded, so only the PNG bytes outlive the call.
			Destroy(texture);
			return png;
		}

		public void ZoomIn()
		{
			// With FOV 50 the zoom target is 12.5 degrees, and Update eases toward it through
			// SmoothDamp.
			_targetFOV = FOV * 0.25f;
		}

		public void ZoomOut()
		{
			_targetFOV = FOV;
		}

		public void Default()
		{
			FOV = 50;
			LookSensitivity = 1.0f;
			MoveSensitivity = 1.0f;
			InvertedX = false;
			InvertedY = false;
			AutoFocus = false;
			MouseLocked = false;
			LockMouseOnRotation = true;
		}

		public string ToCommandLines()
		{
			StringBuilder commandLines = new StringBuilder();
			commandLines.AppendLine($"camera.fov = {FOV.ToString(CultureInfo.InvariantCulture)}");
			commandLines.AppendLine($"camera.move_sensitivity = {MoveSensitivity.ToString(CultureInfo.InvariantCulture)}");
			commandLines.AppendLine($"camera.look_sensitivity = {LookSensitivity.ToString(CultureInfo.InvariantCulture)}");
			commandLines.AppendLine($"camera.look_invert_x = {InvertedX.ToString()}");
			commandLines.AppendLine($"camera.look_invert_y = {InvertedY.ToString()}");
			commandLines.AppendLine($"camera.auto_focus = {AutoFocus.ToString()}");
			commandLines.AppendLine($"camera.lock_mouse_on_rotation = {LockMouseOnRotation.ToString()}");
			commandLines.AppendLine($"camera.restrict_to_environment = {RestrictToEnvironment.ToString()}");
			commandLines.AppendLine($"camera.vertical_obliqueness = {CameraVerticalObliqueness.ToString(CultureInfo.InvariantCulture)}");
			commandLines.AppendLine($"camera.use_planar_drag = {UsePlanarDrag.ToString()}");
			return commandLines.ToString();
		}

		public void SetEnvironment(EnvironmentObject environment)
		{
			_environment = environment;
			_environmentHider = environment.GetComponent<EnvironmentSectionHider>();
			_limitPlanes.Clear();

			foreach (Transform limit in _environment.limits)
			{
				// Each limit transform becomes a plane facing its forward axis through its
				// position; these are read back through LimitPlanes.
				_limitPlanes.Add(new Plane(limit.forward, limit.position));
			}
		}

		public void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Camera");
			{
				// The live view is appended as a position named Current so it is written last, and
				// it is removed again after writing, leaving the list as before.
				SavePosition("Current");

				foreach (CameraPosition pos in CameraPositions)
				{
					writer.WriteStartElement("CameraPosition");
					writer.WriteAttributeString("Name", pos.Name);
					writer.WriteAttributeString("Type", pos.Type.ToString());
					pos.Serialize(writer);
					writer.WriteEndElement();
				}

				// Because the Current entry is removed with RemovePosition, CameraPositionChanged
				// fires twice during each Serialize call.
				RemovePosition(CameraPositions[CameraPositions.Count - 1]);
			}
			writer.WriteEndElement();
		}

		public bool Deserialize(XmlNode rootNode)
		{
			XmlNode cameraRootNode = rootNode.SelectSingleNode("Camera");

			if (cameraRootNode == null) { return false; }

			try
			{
				CameraPositions.Clear();

				foreach (XmlNode cameraPositionNode in cameraRootNode.SelectNodes("CameraPosition"))
				{
					CameraPositions.Add(CameraPosition.Deserialize(cameraPositionNode));
				}

				// The last entry holds the saved view; it is loaded and then removed, and the
				// index is reset because it names no stored position. An empty Camera element
				// makes this indexing throw, which the catch turns into false.
				LoadPosition(CameraPositions[CameraPositions.Count - 1]);
				RemovePosition(CameraPositions[CameraPositions.Count - 1]);
				_cameraPositionIndex = -1;
			}
			catch (Exception e)
			{
				string message = $"Error loading camera positions. Exception: {e.ToString()}";

				Debug.Log(message);
				_console.WriteError(message);

				return false;
			}

			return true;
		}

		public void ChangeCamerasFilterGroup(BtCollisionFilterGroups newGroup)
		{
			var flyCam = flyCamera.GetComponent<BtRigidBody>();
			var fpsCam = fpsCamera.GetComponent<BtRigidBody>();

			// Each body's enabled state is saved, the group is set while it is disabled, and the
			// old state is then restored, so a disabled body stays disabled.
			var flyCamEn = flyCam.enabled;
			var fpsCamEn = fpsCam.enabled;

			flyCam.enabled = false;
			fpsCam.enabled = false;

			flyCam.collisionFilterGroup = newGroup;
			fpsCam.collisionFilterGroup = newGroup;

			flyCam.enabled = flyCamEn;
			fpsCam.enabled = fpsCamEn;
		}

		#region Scripting API

		// CurrentCameraModel.
		public CameraModel CurrentCameraModel { get; private set; }

		// CameraPositions.
		public List<CameraPosition> CameraPositions { get; private set; }

		// LookSensitivity.
		public float LookSensitivity
		{
			get { return _lookSensitivity; }
			set
			{
				// The user value is clamped to 0..2 and mapped linearly onto min..max: 0 gives
				// 0.1, 1 gives 0.1 + 4.9 × 0.5 = 2.55, 2 gives 5.0.
				_lookSensitivity = Mathf.Clamp(value, 0, 2);
				CamerasLookSensitivity = (minLookSensitivity) + ((maxLookSensitivity - minLookSensitivity) * _lookSensitivity * 0.5f);
			}
		}

		// CamerasLookSensitivity.
		public float CamerasLookSensitivity { get; private set; }

		// MoveSensitivity.
		public float MoveSensitivity
		{
			get { return _moveSensitivity; }
			set { _moveSensitivity = Mathf.Clamp(value, 0, 10); }
		}

		// InvertedX.
		public bool InvertedX { get; set; }

		// InvertedY.
		public bool InvertedY { get; set; }

		// LockCamera.
		public bool LockCamera { get; set; }

		// LockScroll.
		public bool LockScroll { get; set; }

		// FOV.
		public float FOV
		{
			get { return _fov; }
			// Values outside 30..120 degrees are clamped, so 20 becomes 30.
			set { _fov = Mathf.Clamp(value, 30, 120); }
		}

		// WaitingToFollow.
		public bool WaitingToFollow
		{
			get { return _waitingToFollow; }
			set
			{
				_waitingToFollow = value;
				if (_waitingToFollow)
				{
					// Waiting to follow shows the follow cursor and holds it until the wait ends.
					_cursorManager.LockCursor(CursorManager.Cursors.Follow);
				}
				else
				{
					_cursorManager.UnlockCursor();
				}
			}
		}

		// Following.
		public bool Following => FollowTransform && FollowTransform.parent != null;

		// CameraDetectedBySensors.
		public bool CameraDetectedBySensors
		{
			get { return _cameraDetectedBySensors; }
			set
			{
				// The group is changed only on an actual change, which avoids disabling and
				// re-enabling both bodies every time.
				if (_cameraDetectedBySensors == value)
				{
					return;
				}

				_cameraDetectedBySensors = value;

				ChangeCamerasFilterGroup(_cameraDetectedBySensors ? detectedCameraGroup : defaultCameraGroup);
			}
		}

		// AutoFocus.
		public bool AutoFocus { get; set; }

		// MouseLocked.
		public bool MouseLocked
		{
			get
			{
				return _mouseLocked;
			}
			set
			{
				// Cursor.lockState is written only when the value changes.
				if (value == _mouseLocked)
				{
					return;
				}

				_mouseLocked = value;
				Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
			}
		}

		// LockMouseOnRotation.
		public bool LockMouseOnRotation { get; set; }

		// RestrictToEnvironment.
		public bool RestrictToEnvironment
		{
			get
			{
				return _restrictToEnvironment;
			}
			set
			{
				if (_restrictToEnvironment == value)
				{
					return;
				}

				_restrictToEnvironment = value;
				if (_environmentHider != null)
				{
					// The hider is turned on only when the view is not restricted and the orbit
					// model is active, the same rule SetOrbitCamera applies.
					_environmentHider.enabled = !_restrictToEnvironment && CurrentCameraModel == orbitCamera;
				}
			}
		}

		// LimitPlanes.
		public List<Plane> LimitPlanes
		{
			get
			{
				return _limitPlanes;
			}
		}

		// CameraVerticalObliqueness.
		public float CameraVerticalObliqueness
		{
			get
			{
				return _cameraVerticalObliqueness;
			}
			set
			{
				if (value == _cameraVerticalObliqueness)
				{
					return;
				}

				_cameraVerticalObliqueness = value;

				// Zero restores Unity's own projection; any other value is written into row 1,
				// column 2 of the current projection matrix.
				if (_cameraVerticalObliqueness == 0)
				{
					MainCamera.ResetProjectionMatrix();
				}
				else
				{
					Matrix4x4 matrix = MainCamera.projectionMatrix;
					matrix[1, 2] = _cameraVerticalObliqueness;
					MainCamera.projectionMatrix = matrix;
				}
			}
		}

		// MainCamera.
		public Camera MainCamera { get; private set; }

		// FollowTransform.
		public Transform FollowTransform { get; set; }

		// CameraPositionIndex.
		public int CameraPositionIndex
		{
			get { return _cameraPositionIndex; }
			set
			{
				if (CameraPositions.Count == 0)
				{
					_cameraPositionIndex = -1;
					return;
				}

				// The index wraps in both directions: with 3 positions, 3 becomes 0, and -1 gives
				// -1 % 3 = -1 and then 2.
				value %= CameraPositions.Count;
				if (value < 0) { value += CameraPositions.Count; }
				LoadPosition(CameraPositions[value]);
			}
		}

		// PositionCycleInterval.
		public float PositionCycleInterval
		{
			get
			{
				return _positionCycleInterval;
			}
			set
			{
				// Intervals under one second become zero, which stops cycling because Update
				// counts time only while the interval is above zero; 0.5 therefore turns cycling
				// off.
				if (value < 1)
				{
					value = 0;
				}

				_positionCycleInterval = value;
				_positionCycleElapsed = 0;
			}
		}

		// UsePlanarDrag.
		public bool UsePlanarDrag { get; set; }

		#endregion
	}
}
