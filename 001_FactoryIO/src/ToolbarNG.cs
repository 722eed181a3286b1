/*
 * The main toolbar mirrors scene, camera, instructor and UI proxy state onto its buttons and
 * toggles every frame. Click handlers only flip or call into the proxies, and the next Update
 * shows the result, so the widgets never hold state of their own. Awake resolves each child by a
 * fixed path and subscribes to the camera-model radio group; OnDestroy removes that subscription.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class ToolbarNG : MonoBehaviour {

	private const string playSpriteName = "play_icon";
	private const string stopSpriteName = "stop_icon";
	private const string play_button_pressed = "play_button_pressed";

	private SceneProxy _sceneProxy;
	private CameraProxy _cameraProxy;
	private UIProxy _uiProxy;
	private InstructorProxy _instructorProxy;
	private WelcomeWindowNG _welcomeWindow;
	private DriverWindowNG _driverWindow;

	private UIButton _runButton;
	private UIToggle _runToggle;
	private UIToggle _pauseToggle;
	private UIButton _resetButton;
	private UIButton _timescaleButton;
	private UIToggle _timescaleToggle;
	private RadioGroupNG _cameraModelRadioGroup;
	private UIButton _fpsCameraButton;
	private UIButton _flyCameraButton;
	private UIButton _followButton;
	private UIToggle _followToggle;
	private UIToggle _showCameraPositionsToggle;
	private UIToggle _showSensorTagsToggle;
	private UIToggle _showActuatorTagsToggle;
	private UIButton _paletteButton;
	private UIToggle _paletteToggle;
	private UISprite _runIcon;
	private UISprite _lockedIcon;
	private UILabel _timescaleLabel;
	private float _cachedTimescale;

	private GameObject _followTooltip;

	public GameObject welcomeMenuAttentionIcon;
	private AnimateNG _welcomeMenuAttentionAnimate;

	/// <summary>
	/// Each Find result is dereferenced at once, so a renamed child or window throws here.
	/// welcomeMenuAttentionIcon must be set in the inspector and have an AnimateNG on itself or a
	/// parent.
	/// </summary>
	void Awake() {
		GameObject scripting = GameObject.FindWithTag("Scripting");
		this._sceneProxy = new SceneProxy(scripting.GetComponent<Scene>());
		this._cameraProxy = new CameraProxy(scripting.GetComponent<CameraManager>());
		this._uiProxy = new UIProxy(scripting.GetComponent<UI>());
		this._instructorProxy = new InstructorProxy(scripting.GetComponent<Instructor>());

		this._welcomeWindow = GameObject.Find("WelcomeWindow").GetComponent<WelcomeWindowNG>();
		this._driverWindow = GameObject.Find("DriverWindow").GetComponent<DriverWindowNG>();

		this._runButton = this.transform.Find("RunButton").GetComponent<UIButton>();
		this._runToggle = this._runButton.GetComponent<UIToggle>();
		this._pauseToggle = this.transform.Find("PauseButton").GetComponent<UIToggle>();
		this._resetButton = this.transform.Find("ResetButton").GetComponent<UIButton>();
		this._timescaleButton = this.transform.Find("TimeScaleButton").GetComponent<UIButton>();
		this._timescaleToggle = this._timescaleButton.GetComponent<UIToggle>();
		this._cameraModelRadioGroup = this.transform.Find("CameraModelRadioGroup").GetComponent<RadioGroupNG>();
		this._fpsCameraButton = this.transform.Find("CameraModelRadioGroup/FPSCameraButton").GetComponent<UIButton>();
		this._flyCameraButton = this.transform.Find("CameraModelRadioGroup/FlyCameraButton").GetComponent<UIButton>();
		this._followButton = this.transform.Find("FollowButton").GetComponent<UIButton>();
		this._followToggle = this._followButton.GetComponent<UIToggle>();
		this._showCameraPositionsToggle = this.transform.Find("CameraPositionPanelButton").GetComponent<UIToggle>();
		this._showSensorTagsToggle = this.transform.Find("SensorTagsButton").GetComponent<UIToggle>();
		this._showActuatorTagsToggle = this.transform.Find("ActuatorTagsButton").GetComponent<UIToggle>();
		this._paletteButton = this.transform.Find("PaletteButton").GetComponent<UIButton>();
		this._paletteToggle = this._paletteButton.GetComponent<UIToggle>();

		this._runIcon = this._runButton.transform.Find("Icon").GetComponent<UISprite>();
		this._lockedIcon = this._runButton.transform.Find("LockedIcon").GetComponent<UISprite>();
		this._timescaleLabel = this._timescaleButton.transform.Find("Label").GetComponent<UILabel>();

		this._followTooltip = this.transform.Find("FollowTooltip").gameObject;

		this._welcomeMenuAttentionAnimate = this.welcomeMenuAttentionIcon.GetComponentInParent<AnimateNG>();

		this._cameraModelRadioGroup.OnSelectedIndexChanged += CameraModelChanged;
	}

	void OnDestroy() {
		this._cameraModelRadioGroup.OnSelectedIndexChanged -= CameraModelChanged;
	}

	/// <summary>
	/// Each value below is rewritten from the proxies every frame, which overrides whatever state a
	/// toggle took on from its own click.
	/// </summary>
	void Update() {
		bool runmode = this._sceneProxy.current_context == Contexts.Run;

		// When the run button is about to leave its disabled state because run_mode_only went
		// false, its normal sprite is switched to the pressed one first.
		if(!this._runButton.isEnabled && !this._instructorProxy.run_mode_only)
			this._runButton.normalSprite = play_button_pressed;

		// While run_mode_only is set, the run button is disabled and the lock icon is shown.
		this._runButton.isEnabled = !this._instructorProxy.run_mode_only;
		this._lockedIcon.gameObject.SetActive(this._instructorProxy.run_mode_only);

		this._runIcon.spriteName = runmode ? stopSpriteName : playSpriteName;

		this._timescaleLabel.gameObject.SetActive(this._sceneProxy.apply_time_scale);
		// Text is rebuilt only when time_scale changes. _cachedTimescale starts at 0, so the first
		// frame formats it unless the scale is 0. Example: 2 shows "2x" and 0.5 shows "0.5x".
		if(this._sceneProxy.time_scale != this._cachedTimescale) {
			this._cachedTimescale = this._sceneProxy.time_scale;
			this._timescaleLabel.text = string.Format("{0:0.#}x",this._cachedTimescale);
		}

		this._resetButton.isEnabled = runmode;
		this._paletteButton.isEnabled = !runmode;
		this._followTooltip.SetActive(this._cameraProxy.waiting_to_follow);
		// Both camera-model buttons share one rule: they are usable only while the scene is
		// neither paused nor applying a time scale.
		this._flyCameraButton.isEnabled = !this._sceneProxy.pause && !this._sceneProxy.apply_time_scale;
		this._fpsCameraButton.isEnabled = this._flyCameraButton.isEnabled;

		this.welcomeMenuAttentionIcon.SetActive(this._uiProxy.welcome_window_needs_attention);
		this._welcomeMenuAttentionAnimate.IsEnabled = this._uiProxy.welcome_window_needs_attention;

		// Update toggles
		this._runToggle.value = runmode;
		this._pauseToggle.value = this._sceneProxy.pause;
		this._timescaleToggle.value = this._sceneProxy.apply_time_scale;
		// The radio group is driven from the proxy here, while CameraModelChanged pushes user
		// choices back the other way.
		this._cameraModelRadioGroup.SelectedIndex = this._cameraProxy.current_camera_model;
		// The follow toggle appears on in run mode while a follow is either armed or active.
		this._followToggle.value = runmode && (this._cameraProxy.waiting_to_follow || this._cameraProxy.following);
		this._showCameraPositionsToggle.value = this._uiProxy.camera_position_list_visible;
		this._showSensorTagsToggle.value = this._uiProxy.show_sensors;
		this._showActuatorTagsToggle.value = this._uiProxy.show_actuators;
		this._paletteToggle.value = this._uiProxy.palette_visible;

		// Following is offered only in run mode with camera model 0.
		this._followButton.isEnabled = runmode && this._cameraProxy.current_camera_model == 0;
	}

	/// <summary>
	/// Each handler below toggles or calls proxy state only. The matching toggle is corrected on
	/// the next Update.
	/// </summary>
	public void RunClicked() {
		this._sceneProxy.switch_run_edit();
	}
	public void PauseClicked() {
		this._sceneProxy.pause = !this._sceneProxy.pause;
	}
	public void ResetClicked() {
		this._sceneProxy.reset();
	}
	public void ApplyTimeScaleClicked() {
		this._sceneProxy.apply_time_scale = !this._sceneProxy.apply_time_scale;
	}
	void CameraModelChanged(int index) {
		this._cameraProxy.current_camera_model = index;
	}
	/// <summary>
	/// When no follow is active, this only arms waiting_to_follow. The camera proxy then shows the
	/// follow tooltip until a follow starts. When a follow is active, it cancels it.
	/// </summary>
	public void FollowClicked() {
		if(!this._cameraProxy.following) {
			this._cameraProxy.waiting_to_follow = true;
			return;
		}
		this._cameraProxy.cancel_follow();
	}
	public void ShowCameraPositionsClicked() {
		this._uiProxy.camera_position_list_visible = !this._uiProxy.camera_position_list_visible;
	}
	public void ShowSensorsClicked() {
		this._uiProxy.show_sensors = !this._uiProxy.show_sensors;
	}
	public void ShowActuatorsClicked() {
		this._uiProxy.show_actuators = !this._uiProxy.show_actuators;
	}
	public void ShowPaletteClicked() {
		this._uiProxy.palette_visible = !this._uiProxy.palette_visible;
	}

	public void WelcomeWindowClicked() {
		this._welcomeWindow.Show();
	}

	public void DriverWindowClicked() {
		this._driverWindow.Show();
	}

	public void IndicateReset() {
		this._resetButton.DoClickJustVisual(0.2f);
	}
}
