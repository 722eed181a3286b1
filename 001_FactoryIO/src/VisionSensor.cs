/*
 * A Sensor subclass that, instead of a single ray, checks the rigid bodies listed by an
 * EmitterRemoverContents. A body counts only if it lies inside a view frustum built when run mode
 * starts, is roughly upright, is the first thing hit by a ray toward it, and passes the material,
 * type and color filters. The nearest such body wins and is exposed as DetectedItem and
 * DetectedVoxelObject. Operating modes set the filter flags, and loading older files remaps the
 * stored operating-mode index.
 */
using FactoryIO.Scripting;
using System;
using System.Xml;
using UnityEngine;

public class VisionSensor : Sensor
{
  public float fov = 40;
  const float ViewRatio = 1f;
  /// <summary>
  /// Built only in OnChangeToRun from the sensor's pose and range at that moment, so it is not
  /// updated while running.
  /// </summary>
  Plane[] _frustumPlanes;
  MeshRenderer _triggerRenderer;

  public bool DetectsBlue { get; set; }
  public bool DetectsGreen { get; set; }
  public bool DetectsMetal { get; set; }

  public bool DetectsBases { get; set; }
  public bool DetectsLids { get; set; }
  public bool DetectsRawMaterial { get; set; }

  public bool DetectsAll { get; set; }

  public BtShape      DetectedItem { get; private set; }
  public VoxelObject  DetectedVoxelObject { get; private set; }

  public EmitterRemoverContents contents;

  // ---------------------------------------------------------

  static readonly NumberSequence s_instanceNumbers = new NumberSequence();

  /// <summary>
  /// Entry i is the new operating-mode index for old index i; an old index beyond the nine entries
  /// throws.
  /// </summary>
  static readonly int[] s_opModes_Pre_2_3_0 = { 0, 1, 3, 4, 6, 7, 9, 10, 11 };

  protected override NumberSequence InstanceNumbers => s_instanceNumbers;

  protected override void Awake()
  {
    base.Awake();
    _triggerRenderer = transform.Find("PositionAdjuster/Trigger").GetComponentInChildren<MeshRenderer>();
    // Replaces the default range that base Awake set, giving the full maxRangeValue without going
    // through the setter.
    _range = maxRangeValue;
  }

  protected override void Update()
  {
    base.Update();
    _triggerRenderer.enabled = !HideDetectionLine && (mediator.Current == Contexts.Edit || scene.DebugSensorRange);
  }

  public override void Deserialize(XmlNode node, Version version)
  {
    if (version < new Version(2, 3, 0))
    {
      // Older versions might have saved a bogus operating mode
      // index into the file.
      // We skipped the 2nd enum value, which actually belongs to 
      // the (analogue) "default" OM in older versions. => Reassign this OM.       
      var omAttrib = node.SelectSingleNode("ComponentIO").Attributes["CurrentOperatingMode"];
      int omID = Int32.Parse(omAttrib.Value);
      // For example, a stored index of 2 is rewritten to 3 before base deserialization reads it.
      omAttrib.Value = s_opModes_Pre_2_3_0[omID].ToString();
    }

    base.Deserialize(node, version);
  }

  protected override void OnChangeToRun()
  {
    // The frustum looks along rayOrigin's right axis with its up axis, a 40° default field of view
    // and square aspect, from minRangeValue out to the current range.
    _frustumPlanes = Utils.CalculateFrustumPlanes(rayOrigin.position, rayOrigin.right, rayOrigin.up, fov, ViewRatio, minRangeValue, _range);

    if (DetectsAll)
    {
      // DetectsAll clears the color flags and the base and lid flags at run start;
      // DetectsRawMaterial is left as it is.
      DetectsBases = false;
      DetectsBlue = false;
      DetectsGreen = false;
      DetectsMetal = false;
      DetectsLids = false;
    }
  }

  protected override void ResetState()
  {
    base.ResetState();
    DetectedItem = null;
    contents.Reset();
  }

  protected override bool DetectObject(out float distance)
  {
    // Results are cleared on every tick, so an item that leaves view is dropped at once.
    distance = 0;
    _detected = false;
    DetectedItem = null;

    if (mediator.Current == Contexts.Edit)
      return false;

    if (!contents.DetectedAny)
      return false;

    for (var i = 0; i < contents.DetectedRigidBodies.Count; i++)
    {
      var rb = contents.DetectedRigidBodies[i];

      if (!Utils.PointInsidePlanes(_frustumPlanes, rb.transform.position))
        continue;

      var ray = new Ray(rayOrigin.position, rb.transform.position - transform.position);

      // Requires the item's up axis to lie within about 25.8° of the sensor's up axis, either way
      // up (|dot| > 0.9).
      if (Mathf.Abs(Vector3.Dot(transform.up, rb.transform.up)) <= 0.9f)
        continue;

      if (!BulletLite.RayCast(ray, out _closestHitResult, _range, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
        continue;

      // The nearest hit must be the body itself, so an item blocked by another object is skipped.
      if (_closestHitResult.btRigidBody != rb)
        continue;

      var shape = _closestHitResult.btShape;

      if (Array.IndexOf(detectableMaterials, shape.material) < 0)
        continue;

      // Type and color must both match, so with Bases and Blue selected a green base is rejected.
      if (!CheckItemType(shape))
        continue;

      if(!CheckItemColor(shape))
        continue;

      var hitDistance = (ray.origin - _closestHitResult.hitPoint).magnitude;

      // A farther candidate is skipped once something is detected; a candidate at equal distance
      // replaces the current one.
      if (_detected && hitDistance > distance)
        continue;

      _detected = true;

      distance = hitDistance;
      DetectedItem = shape;
      DetectedVoxelObject = rb.ParentVoxelObject;
      // Pointing RangeRay at the winner makes the base detection line draw toward that item.
      RangeRay = ray;
    }

    return _detected;
  }

  bool CheckItemType(BtShape shape)
  {
    if (DetectsAll)
      return true;

    if (DetectsBases && (shape.material == ShapeMaterial.plasticProductBase || shape.material == ShapeMaterial.metalProductBase))
      return true;

    if (DetectsLids && (shape.material == ShapeMaterial.plasticProductLid || shape.material == ShapeMaterial.metalProductLid))
      return true;

    if (DetectsRawMaterial && (shape.material == ShapeMaterial.plasticRawMaterial || shape.material == ShapeMaterial.metalRawMaterial))
      return true;

    return false;
  }

  bool CheckItemColor(BtShape shape)
  {
    if (DetectsAll)
      return true;

    if (DetectsBlue && shape.color == ShapeColor.blue)
      return true;

    if (DetectsGreen && shape.color == ShapeColor.green)
      return true;

    if (DetectsMetal && shape.color == ShapeColor.metal)
      return true;

    return false;
  }
}
