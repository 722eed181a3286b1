/*
 * A world-space label for one PointIO that shows its address and name, colours the text by on/off
 * and forced state, marks short and open circuit failures, and reacts to pointer hover and clicks.
 * Update polls the point every frame for state changes, eases the tag's scale toward hoverScale
 * while hovered, opens the details popup after half a second of hover, and serves camera-focus
 * requests. Any geometry change sets _needColliderResize. LateUpdate turns that into
 * _doColliderResize, and the next Update calls ResizeColliders, so the collider, highlight and
 * failure markers are measured from the text bounds one frame after the change.
 */
using FactoryIO.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class Tag3D : MonoBehaviour {
  // Static.
  public static bool IsHoveringTags;

  public float hoverScale = 1.1f;
  public Color onColor, offColor;
  public Color forcedOnColor, forcedOffColor;

  /// <summary>
  /// float.MaxValue means no details popup is pending.
  /// </summary>
  private float _showDetailsTimeout = float.MaxValue;
  private float _defaultScale, _targetScale, _scaleVel;
  private Vector3 _currentScale;
  private BoxCollider _collider;
  private Renderer _openCircurtR;
  private Renderer _shortCircuitR;
  private GameObject _highlightGo;
  private UI _ui;
  private InstructorProxy _instructorProxy;
  private QuickTagsTableNG _quickTagsTable;
  private CursorManager _cursorManager;
  private PointIO _pointIO;
  private bool _isForcedCached, _isOnCached;
  /// <summary>
  /// This is a resize handshake: _needColliderResize makes the request, LateUpdate promotes it to
  /// _doColliderResize, and Update performs it.
  /// </summary>
  private bool _pointerInside, _needColliderResize, _doColliderResize;
  private bool _needColorUpdate;
  private CameraManager _cameraManager;
  private Transform _transform, _cameraTransform;
  private TextMeshPro _tmp;
  private bool _showShortCircuit, _showOpenCircuit, _highlight;
  private bool _showDetails;

  private void Awake() {
    _tmp = transform.Find("Text").GetComponent<TextMeshPro>();
    _collider = _tmp.GetComponent<BoxCollider>();
    _openCircurtR = _tmp.transform.Find("OpenFailure").GetComponent<Renderer>();
    _shortCircuitR = _tmp.transform.Find("ShortFailure").GetComponent<Renderer>();
    _highlightGo = _tmp.transform.Find("HighlightFront").gameObject;
    
    var scriptingGo = GameObject.FindWithTag("Scripting");
    var uiBaseGo = GameObject.FindWithTag("UiBase");
    _ui = scriptingGo.GetComponent<UI>();
    _instructorProxy = _ui.InstructorProxy;
    _quickTagsTable = uiBaseGo.transform.Find("QuickTagsTable").GetComponent<QuickTagsTableNG>();
    DriverManager.Instance.IONamesChanged += UpdateNameLabel;
    _ui.TagFormatChanged += OnTagFormatChanged;
    _cursorManager = scriptingGo.GetComponent<CursorManager>();
    _cameraManager = scriptingGo.GetComponent<CameraManager>();

    _transform = transform;
    // A main camera must exist when Awake runs.
    _cameraTransform = Camera.main.transform;
    _currentScale = transform.localScale;
    _defaultScale = _targetScale = _currentScale.x;
    _needColliderResize = true;
  }

  private void Update() {
    if (_needColorUpdate) {
      _needColorUpdate = false;
      UpdateLabelColor();
    }

    if (_doColliderResize) {
      _doColliderResize = false;
      // A true result means the text bounds were zero, which re-arms the request so the resize is
      // retried next frame; colours are refreshed on the frame after.
      _needColliderResize = ResizeColliders();
      _needColorUpdate = true;
    }

    var distanceToCam = (transform.position - _cameraTransform.position).sqrMagnitude;

    // Show details.
    if (RealTime.time > _showDetailsTimeout) {
      _showDetailsTimeout = float.MaxValue;
      var lossyScale = _transform.lossyScale;
      var maxLossyScale = Mathf.Max(lossyScale.x, lossyScale.y);
      // The ratio is the squared camera distance over the larger scale axis. At scale 1 and 3
      // units away it is 9, which exceeds 4 and sets showUnderTags; at 2 units it is exactly 4 and
      // does not.
      var distanceRatio = distanceToCam / maxLossyScale;
      var showUnderTags = distanceRatio > 4f;
      UITagDetails.Show(PointIO, showUnderTags);
    }

    // Scale.
    var scaleX = Mathf.SmoothDamp(_currentScale.x, _targetScale, ref _scaleVel, 0.1f*Time.timeScale);
    var newScale = new Vector3(scaleX, scaleX, 1f);
    if (_currentScale != newScale) {
      _currentScale = _transform.localScale = newScale;
    }

    if (PointIO == null) return;
    
    // Update highlight and label color.
    if (_isOnCached != PointIO.IsValueOn() || _isForcedCached != PointIO.UseForcedValue) {
      UpdateLabelColor();
      _isForcedCached = PointIO.UseForcedValue;
      _isOnCached = PointIO.IsValueOn();
    }
    // Highlight is the requested state; Highlight2 applies it to the highlight object and requests
    // a resize only when it changes.
    Highlight2 = Highlight;

    // Failures.
    var active = !_instructorProxy.hide_failures && !PointIO.UseForcedValue;
    ShowShortCircuit = active && PointIO.ShortCircuit;
    ShowOpenCircuit = active && PointIO.OpenCircuit;

    // Update scale target.
    if (_pointerInside) {
      // Hover growth needs the pointer clear of UI and selectables, with neither the right nor the
      // middle button held; otherwise the tag shrinks back and releases the cursor.
      if (!HitTest() && !UnityEngine.Input.GetMouseButton(1) && !UnityEngine.Input.GetMouseButton(2)) {
        _targetScale = _defaultScale * hoverScale;
        _cursorManager.SetCursor(CursorManager.Cursors.HoverInteractable, true);
      } else {
        _targetScale = _defaultScale;
        _cursorManager.ReleaseCursor();
      }
    } else {
      // A left click that lands on neither UI nor a tag clears this tag's highlight and deselects
      // all quick tags; every tag not under the pointer runs this check.
      if (UnityEngine.Input.GetMouseButtonDown(0) && !CursorManager.IsHoveringUI && !CursorManager.IsHoveringTags) {
        Highlight = false;
        _quickTagsTable.DeselectAll();
      }
      _targetScale = _defaultScale;
    }

    // Honor camera shortcuts.
    if (PointIO?.WantsFocus ?? false) {
      PointIO.WantsFocus = false;
      var cameraModel = _cameraManager.CurrentCameraModel;
      cameraModel.Target = _highlightGo.transform.position;
      cameraModel.FocusTarget();
    }
  }

  private void LateUpdate() {
    IsHoveringTags = false;
    if (_needColliderResize) {
      _needColliderResize = false;
      _doColliderResize = true;
    }
  }
  
  private void OnDisable() {
    if (UITagDetails.ShowingFor() == _pointIO) {
      UITagDetails.Show(null, false);
    }
  }

  private void OnDestroy() {
    if (DriverManager.Instance != null) {
      DriverManager.Instance.IONamesChanged -= UpdateNameLabel;
    }
    if (_ui != null) {
      _ui.TagFormatChanged -= OnTagFormatChanged;
    }
  }

  private bool HitTest() {
    return CursorManager.IsHoveringUI || CursorManager.IsHoveringSelectable;
  }

  // Event handlers.

  public void OnPointerEnter() {
    IsHoveringTags = true;
    _pointerInside = true;
    _cursorManager.SetCursor(CursorManager.Cursors.HoverInteractable, true);
    _showDetailsTimeout = RealTime.time + 0.5f;
  }

  public void OnPointerExit() {
    _pointerInside = false;
    _cursorManager.ReleaseCursor();
    _showDetailsTimeout = float.MaxValue;
    UITagDetails.Show(null, false);
  }

  public void OnPointerDown() {
    IsHoveringTags = true;
    if (HitTest()) return;
    // Request quick tag.
    _quickTagsTable.CreateQuickTag(PointIO);
  }

  public void OnPointerOver() {
    IsHoveringTags = true;
  }

  private void OnTagFormatChanged() {
    UpdateNameLabel();
  }

  // Utils.

  private void UpdateNameLabel() {
    if (PointIO == null) return;
    // Argument 0 is the address and argument 1 the name, with a localized placeholder for an empty
    // name; TagsAddressVisible picks the format.
    _tmp.text = string.Format(Localization.Get(_ui.TagsAddressVisible ? "$TAG_ADDRESS_FORMAT" : "$TAG_DEFAULT_FORMAT"),
      PointIO.Address.ToString(),
      string.IsNullOrEmpty(PointIO.Name) ? Localization.Get("$C_NONAME") : PointIO.Name);

    // Cancels any resize already due this frame and restarts the handshake, so the new text is
    // measured a frame later.
    _doColliderResize = false;
    _needColliderResize = true;
  }

  private void UpdateLabelColor() {
    var newColor = PointIO.UseForcedValue
      ? PointIO.IsValueOn()
        ? forcedOnColor
        : forcedOffColor
      : PointIO.IsValueOn()
        ? onColor
        : offColor;
    _tmp.color = newColor;
  }

  private bool ResizeColliders() {
    // Fix cases where Text is deactivated and we need a collider.
    var fixRequired = false;
    var center = Vector3.zero;
    var size = Vector3.zero;
    var tmpBounds = _tmp.bounds;

    if (_tmp.gameObject.activeSelf) {
      var openCircuitWidth = _openCircurtR.transform.localScale.x;
      // Padding and the highlight offset are divided by the text scale, so text scaled by 0.5 gets
      // padding of 0.12 by 0.072.
      var scaleComp = 1f / _tmp.rectTransform.localScale.x;
      
      center = tmpBounds.center;
      size = tmpBounds.size;

      // Adjust for the failure indicators.
      // We only need to adjust the width with respect to the handle position.
      if (_openCircurtR.enabled || _shortCircuitR.enabled) {
        // Only the left side grows: with a marker 0.2 wide, center.x drops 0.1 and size.x grows
        // 0.2, so the right edge stays put.
        center.x -= openCircuitWidth / 2;
        size.x += openCircuitWidth;
        size.y = Mathf.Max(openCircuitWidth, size.y);
      }

      // Add padding and keep consistency between the display modes.
      size += new Vector3(0.06f, 0.036f, 0.06f) * scaleComp;
      size.y = Mathf.Max(0.1f, size.y);
      
      // Enlarge highlight.
      _highlightGo.transform.localPosition = center + Vector3.forward * (0.01f * scaleComp);
      _highlightGo.transform.localScale = size;

      // Resize collider.
      _collider.center = center;
      _collider.size = new Vector3(size.x, size.y, _collider.size.z);

      // Test for potential issue caused by disabling Text.
      if (Mathf.Approximately(tmpBounds.size.sqrMagnitude, 0f)) {
        fixRequired = true;
      }
    }

    // Update failure signals position (must be here for when bounds size is 0).
    var openCircuitT = _openCircurtR.transform;
    var shortCircuitT = _shortCircuitR.transform;
    // Both markers share one spot whose right edge meets the text's left edge: x is the bounds'
    // left edge minus half the marker width.
    var localPos = new Vector3(
      tmpBounds.center.x - tmpBounds.size.x/2 - _openCircurtR.transform.localScale.x/2,
      _openCircurtR.transform.localPosition.y,
      _openCircurtR.transform.localPosition.z);
    shortCircuitT.localPosition = localPos;
    openCircuitT.localPosition = localPos;

    return fixRequired;
  }

  // Properties.

  public PointIO PointIO {
    get { return _pointIO; }
    set {
      if (_pointIO == value) return;
      _pointIO = value;
      UpdateNameLabel();
      UpdateLabelColor();
    }
  }

  public TextAlignmentOptions Align {
    get { return _tmp.alignment; }
    set {
      if (value == _tmp.alignment) return;
      _tmp.alignment = value;
      // The pivot moves to the aligned side so the text extends away from it; other alignments
      // keep the current pivot, and the collider is re-measured.
      switch (value) {
        case TextAlignmentOptions.Left: _tmp.rectTransform.pivot = new Vector2(0f, 0.5f); break;
        case TextAlignmentOptions.Right: _tmp.rectTransform.pivot = new Vector2(1f, 0.5f); break;
        case TextAlignmentOptions.Center: _tmp.rectTransform.pivot = new Vector2(0.5f, 0.5f); break;
      }

      _doColliderResize = false;
      _needColliderResize = true;
    }
  }

  public bool Highlight { get; set; }

  private bool ShowShortCircuit {
    get { return _showShortCircuit; }
    set {
      if (value == _showShortCircuit) return;
      _showShortCircuit = value;
      _shortCircuitR.enabled = _showShortCircuit;
      // The collider widens for a visible marker, so toggling the marker requests a resize.
      _needColliderResize = true;
    }
  }

  private bool ShowOpenCircuit {
    get { return _showOpenCircuit; }
    set {
      if (value == _showOpenCircuit) return;
      _showOpenCircuit = value;
      _openCircurtR.enabled = _showOpenCircuit;
      _needColliderResize = true;
    }
  }

  private bool Highlight2 {
    get { return _highlight; }
    set {
      if (value == _highlight) return;
      _highlight = value;
      _highlightGo.SetActive(_highlight);
      _needColliderResize = true;
    }
  }

  public bool ShowDetails {
    get { return _showDetails; }
    set {
      if (value == _showDetails) return;
      _showDetails = value;
    }
  }
}
