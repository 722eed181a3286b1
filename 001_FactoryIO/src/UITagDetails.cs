/*
 * Shows one floating popup for a point near the mouse, with its name, a sensor/actuator label and
 * a data-type sprite. The static Show and ShowingFor reach the single instance set in Awake and do
 * nothing without it. ShowDetailsFor only sets targets and placement; Update then fades every
 * child widget toward the target alpha and, with scaling on, slides and shrinks the panel into
 * place.
 */
using UnityEngine;

public class UITagDetails : MonoBehaviour
{
	protected static UITagDetails _instance = null;

	/// <summary>
	/// True from the moment Show is given a point until it is hidden, including while it is still
	/// fading in.
	/// </summary>
	public static bool IsVisible => _instance != null && _instance._targetAlpha == 1f;


	[SerializeField] 
	UnityEngine.Camera _uiCamera;
	[SerializeField]
	private float _appearSpeed = 50f;
    [SerializeField]
    private float _disappearSpeed = 10.0f;
    [SerializeField]
    private bool _scalingTransitions = true;
	[SerializeField]
    private Vector3 _displayOffset = Vector3.zero;

	float _transitionSpeed;
	[SerializeField]
	private string _bitSprite;
	[SerializeField]
	private string _intSprite;
	[SerializeField]
	private string _floatSprite;

	Transform _transform;
    float _targetAlpha = 0f;
	float _currentAlpha = 0f;
    Vector3 _position;
    Vector3 _size;
    UIWidget[] _widgets;
      

    [SerializeField]
    private UISprite _nameBackground;
    [SerializeField]
    private UISprite _typeBackground;
    [SerializeField]
    private UILabel _nameLabel;
    [SerializeField]
    private UILabel _typeLabel;

	PointIO _point;
	

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
        _instance = null;
    }

	void Start()
	{
        _widgets = GetComponentsInChildren<UIWidget>();
        _transform = transform;

		_position = _transform.localPosition;

		if (_uiCamera == null)
        {
            _uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }

		SetAlpha(0f);
	}

	void Update()
	{
        // Each frame closes a share of the gap equal to RealTime.deltaTime times the transition
        // speed, and the last 0.001 snaps to the target so updates stop. Widgets receive the
        // square of the value, so 0.5 shows as 0.25.
        if (_currentAlpha == _targetAlpha) return;

        // Scale alpha
		_currentAlpha = Mathf.Lerp(_currentAlpha, _targetAlpha, RealTime.deltaTime * _transitionSpeed);
        if (Mathf.Abs(_currentAlpha - _targetAlpha) < 0.001f) _currentAlpha = _targetAlpha;
        SetAlpha(_currentAlpha * _currentAlpha); // Smooth alpha
        if (!_scalingTransitions) return;

        // Scale and move element to target position on appear and turn down on disappear
        Vector3 down = _size * 0.25f;
        down.y = -down.y;
        // Scale goes from 1.5 at alpha 0 to 1 at alpha 1, while the position moves from a quarter
        // of the panel's size left and up toward its resting place.
        Vector3 scale = Vector3.one * (1.5f - _currentAlpha * 0.5f);
		Vector3 position = Vector3.Lerp(_position - down, _position, _currentAlpha);
        
		_transform.localPosition = position;
        _transform.localScale = scale;
	}

	// Sets the alpha of all widgets that children the gameobject of this script
	private void SetAlpha(float value)
    {
        foreach(UIWidget widget in _widgets)
        {
            Color color = widget.color;
            color.a = value;
            widget.color = color;
        } 
    }

	// Sets the name of the tag and it's type, modify the position to be at the current Input.mousePosition and make visible
	private void ShowDetailsFor(PointIO point, bool showName)
	{
		_point = point;

		// A null point starts the fade-out at the disappear speed and keeps the previous texts.
		if (point == null)
		{
			_transitionSpeed = _disappearSpeed;
			_targetAlpha = 0f;

			return;
		}

		_nameLabel.text = showName ? point.Name : string.Empty;
		_nameBackground.enabled = showName;

		switch (point.MemoryType)
		{
			case EngineIO.MemoryType.Sensor: _typeLabel.text = Localization.Get("$TT_TagDetail_Sensor"); break;
			case EngineIO.MemoryType.Actuator: _typeLabel.text = Localization.Get("$TT_TagDetail_Actuator"); break;
			default: _typeLabel.text = string.Empty; break;
		}

		switch (point.Type)
		{
			case PointIO.DataType.Bit: _typeBackground.spriteName = _bitSprite; break;
			case PointIO.DataType.Int: _typeBackground.spriteName = _intSprite; break;
			// A data type not listed here keeps the previous point's sprite.
			case PointIO.DataType.Float: _typeBackground.spriteName = _floatSprite; break;
		}

		// Fix element position on the screen
		_position = Input.mousePosition + _displayOffset;
		_transitionSpeed = _appearSpeed;
		_targetAlpha = 1f;

		// Label and text size
		_size = Vector3.Scale(_nameLabel.printedSize, _nameLabel.transform.localScale) 
				+ Vector3.Scale(_typeLabel.printedSize, _typeLabel.transform.localScale);
		
		_position.x = Mathf.Clamp01(_position.x / Screen.width);
		_position.y = Mathf.Clamp01(_position.y / Screen.height);

		// Screen height over twice the orthographic size, corrected by the parent's scale, gives
		// pixels per local unit, which turns the label size into viewport fractions.
		float cameraOrthographicSize = _uiCamera.orthographicSize / _transform.parent.lossyScale.y;
		float pixelSizeAdjustment = Screen.height * 0.5f / cameraOrthographicSize;
		
		Vector2 screenCoordinatesPanelSize = new Vector2(
			pixelSizeAdjustment * _size.x / Screen.width,
			pixelSizeAdjustment * _size.y / Screen.height);

		// Keep the panel inside the screen
		_position.x = Mathf.Min(_position.x, 1f - screenCoordinatesPanelSize.x);
		// x was just capped so the right edge stays on screen (a panel 0.1 wide with the mouse at
		// 0.95 gives 0.9); y is kept at least the panel's height so its bottom stays on screen
		// too.
		_position.y = Mathf.Max(_position.y, screenCoordinatesPanelSize.y);

		// The clamped viewport point is placed in world space, then read back as a local position
		// rounded to whole units, which Update uses as the resting position.
		_transform.position = _uiCamera.ViewportToWorldPoint(_position);
		_position = _transform.localPosition;
		_position.x = Mathf.Round(_position.x);
		_position.y = Mathf.Round(_position.y);
		_transform.localPosition = _position;
	}


	public static void Show(PointIO point, bool showName)
	{
		if (_instance == null) return;
		_instance.ShowDetailsFor(point, showName);
    }

	public static PointIO ShowingFor()
	{
		if (_instance == null) return null;
        else return _instance._point;
	}
}
