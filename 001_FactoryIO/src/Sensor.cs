/*
 * Base for ray-based sensors that cast a ray of length Range along rayOrigin's right axis on every
 * physics tick. A hit counts only if the shape's material is in detectableMaterials and the hit
 * lies between minRangeValue and Range. The tick stores the hit distance and redraws a dashed
 * detection line. Update turns that distance into a 0..10 Voltage and sets the LED from ShowLight
 * in unpaused run mode. Range is clamped, saved and loaded.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public abstract class Sensor : ComponentIO, ISensorWithRange
{
  public Transform rayOrigin;
  public bool       rangeEditable;

  public float defaultRangeValue = 0.6f;
  public float minRangeValue = 0.06f;
  public float maxRangeValue = 0.6f;

  public Renderer       emissiveRenderer;
  public ShapeMaterial[] detectableMaterials;
  int                    _detectableMaterialsMask;

  protected float _sensitivity;
  protected float _range;
  protected float _hitDistance = 0.0f;
  protected bool  _detected;

  public Color onColor = Color.green;
  public Color offColor = Color.gray;
  protected BulletLite.BtClosestRayCallback _closestHitResult;

  protected LineRenderer _detectionLine;
  /// <summary>
  /// NaN makes the first comparison in UpdateDetectionLine fail, so the first call always draws the
  /// line.
  /// </summary>
  Vector3 _cachedDetectionLineStart = Vector3.one * float.NaN;
  Vector3 _cachedDetectionLineEnd = Vector3.one * float.NaN;
  Material _detectionLineMaterial;
  public Material detectionLineMaterial;
  public float detectionLineWidth;
  public const float DashedScale = 25;

  Color           _emissiveMaterialColor;


  #region ---- Unity Callbacks ----

  protected override void Awake()
  {
    base.Awake();

    // Create the detection-line gameobject.
    _detectionLine = new GameObject("DetectionLine").AddComponent<LineRenderer>();
    _detectionLine.transform.parent = this.transform;
    _detectionLine.material         = detectionLineMaterial;
    _detectionLine.startWidth       = _detectionLine.endWidth = detectionLineWidth;
    // Reading LineRenderer.material returns this renderer's own material instance, so changing the
    // texture scale later does not affect other sensors.
    _detectionLineMaterial          = _detectionLine.material;

    // Each accepted material sets the bit for its enum value; values 1 and 3 give mask 0b1010.
    foreach (var mat in detectableMaterials)
      _detectableMaterialsMask |= 1 << (int)mat;

    SetEmissiveMaterialColor(offColor);

    ResetProperties();

    // Detection runs on the physics world's internal tick rather than per frame, so it keeps step
    // with the simulation.
    BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    // The physics world instance can be null during teardown, so it is checked before
    // unsubscribing.
    if(BtDiscreteDynamicsWorld.Instance != null)
      BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
  }

  /// <summary>
  /// When nothing is hit, _hitDistance is set to the full range. The line end is clamped to
  /// maxRangeValue.
  /// </summary>
  void InternalTick(BulletSharp.DynamicsWorld world, float timeStep)
  {
    // Do detection
    RangeRay = new Ray(rayOrigin.position, rayOrigin.right);
    float distance;
    _detected = DetectObject(out distance);
    _hitDistance = _detected ? distance : _range;

    // Update distance information for view and GUI
    UpdateDetectionLine(RangeRay.origin, RangeRay.origin + RangeRay.direction * Mathf.Min(_hitDistance, maxRangeValue), _hitDistance);
  }

  /// <summary>
  /// Setting the texture scale to dash * 25 keeps the dash spacing constant. A 0.4 distance gives
  /// 10 repeats.
  /// </summary>
  void UpdateDetectionLine(Vector3 start, Vector3 end, float dash)
  {
    if (_cachedDetectionLineStart == start && _cachedDetectionLineEnd == end)
      return;

    _cachedDetectionLineStart = start;
    _cachedDetectionLineEnd = end;

    _detectionLine.SetPosition(0, start);
    _detectionLine.SetPosition(1, end);
    _detectionLineMaterial.mainTextureScale = new Vector2(dash * DashedScale, 1);
  }

  protected override void OnChangeToEdit()
  {
    ResetState();
  }

  protected override void ResetState()
  {
    base.ResetState();
    _detected = false;
    ShowLight = false;
    SetEmissiveMaterialColor(ShowLight ? onColor : offColor);
  }

  protected override void ResetProperties()
  {
    base.ResetProperties();
    Range = defaultRangeValue;
    RangeRay = new Ray(rayOrigin.position, rayOrigin.right);
    Voltage = 0;
  }

  protected float CalculateAnalogSignal(float distance)
  {
    // Scales so that Range maps to 10. With Range 0.6 and min 0.06, sensitivity is about 18.5, and
    // 0.3 gives about 4.4. Range equal to minRangeValue divides by zero.
    _sensitivity = 10 / (Range - minRangeValue);
    // A hit at or inside minRangeValue gives 0. No detection leaves _hitDistance at Range, which
    // gives exactly 10.
    return distance > minRangeValue ? _sensitivity * (distance - minRangeValue) : 0f;
  }

  /// <summary>
  /// distance stays at Range on every failure path. The cast is limited to Range, then filtered by
  /// the material mask and then by the minimum distance.
  /// </summary>
  protected virtual bool DetectObject(out float distance)
  {
    distance = Range;
    if (!BulletLite.RayCast(RangeRay, out _closestHitResult, Range, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
      return false;
    if ((_detectableMaterialsMask & (1 << (int)_closestHitResult.btShape.material)) == 0)
      return false;

    float distanceVec = (this.RangeRay.origin - _closestHitResult.hitPoint).magnitude;
    // Hits closer than minRangeValue count as no detection.
    if (distanceVec < minRangeValue || distanceVec > this.Range)
      return false;

    distance = distanceVec;    
    return true;
  }

  protected virtual void Update()
  {
    if (BtDiscreteDynamicsWorld.Instance == null)
      return;

    // The line is visible in edit mode or with the sensor-range debug view on, unless
    // HideDetectionLine is set.
    _detectionLine.enabled = !HideDetectionLine && (mediator.Current == Contexts.Edit || scene.DebugSensorRange);

    // Voltage and LED stay frozen while paused or outside run mode.
    if (mediator.Current == Contexts.Run && !scene.Paused)
    {
      Voltage = CalculateAnalogSignal( _hitDistance );
      SetEmissiveMaterialColor(ShowLight ? onColor : offColor);
    }
  }
  #endregion


  #region ---- I/O ------------------------------------------------------

  public override void Serialize(XmlWriter writer)
  {
    base.Serialize(writer);

    writer.WriteStartElement("Sensor");
    writer.WriteAttributeString("Range", Range.ToString(CultureInfo.InvariantCulture));
    writer.WriteEndElement();
  }

  public override void Deserialize(XmlNode node, System.Version version)
  {
    base.Deserialize(node, version);
    XmlNode sensor = node.SelectSingleNode("Sensor");
    if (sensor != null)
      Range = XmlUtils.ParseFloat(sensor.Attributes["Range"].Value);
  }

  public override ComponentIOProxy GetProxy()
  {
    return new SensorProxy(this);
  }

  #endregion


  #region ---- Helper Functions ------------------------------------------------

  /// <summary>
  /// Reports false outside run mode, even if the last tick detected something.
  /// </summary>
  public virtual bool Detected => _detected && mediator.Current == Contexts.Run;

  public float Voltage { get; protected set; }

  public bool ShowLight { get; set; }


  #endregion
  


  #region ---- Sensor Interface Implementation ---------------------------------

  public float Range
  {
    get { return _range; }
    set { _range = Mathf.Clamp(value, minRangeValue, maxRangeValue); }
  }

  public Ray RangeRay { get; protected set; }

  public bool IsRangeEditable => rangeEditable;

  public bool HideDetectionLine { get; set; }

  #endregion


  #region Helper Functions

  /// <summary>
  /// Skipping unchanged colours avoids setting the renderer's emissive colour every frame.
  /// </summary>
  private void SetEmissiveMaterialColor(Color color)
  {
    if (color == _emissiveMaterialColor)
      return;

    _emissiveMaterialColor = color;
    Common.SetEmissiveColor(emissiveRenderer, 0, color);
  }

  #endregion
}
