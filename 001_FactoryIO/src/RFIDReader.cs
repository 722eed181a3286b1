/*
 * Emulates an RFID reader that runs one command on a single transponder each time the
 * ExecuteCommand signal goes from false to true. The trigger's collision callbacks keep a list of
 * tags that are inside the sphere and in front of the antenna. In run mode, Update checks that
 * list and MemoryIndex, then runs Command against the tag's memory. It reports the outcome through
 * Status, ReadData, CommandID and an LED colour that falls back to onColor after resetLEDTime.
 * Update also rescales the trigger sphere and the field indicator to follow Range, and Range is
 * saved to and loaded from XML.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class RFIDReader : ComponentIO, ISensorWithRange
{
  /// <summary>
  /// Command holds one of these values as an int; any other value ends with Status InvalidCommand.
  /// </summary>
  public enum Commands { IsTagAvailable = 0, ReadSerial = 1, Read = 2, Write = 3, Clear = 4 };
  /// <summary>
  /// When several checks fail, ErrorInvalidIndex wins because the index is checked after the tag
  /// count.
  /// </summary>
  public enum StatusValues { Success = 0, ErrorNoTag = 1, ErrorTooManyTags = 2, ErrorInvalidIndex = 3, InvalidCommand = 4 };

  // - Sensor Interface --------------------------------------------

  public float Range
  {
    get { return range; }
    // Defaults clamp to 0.1..1.5; loaded values go through this clamp too.
    set { range = Mathf.Clamp(value, minRange, maxRange); }
  }

  public Ray RangeRay { get { return new Ray(_triggerTransform.position, _triggerTransform.forward); } }
  public bool IsRangeEditable { get { return true; } }
  /// <summary>
  /// Assignments have no effect.
  /// </summary>
  public bool HideDetectionLine { set { } }

  // - Properties -----------------------------
  public int Command { get; set; }

  /// <summary>
  /// Incremented on every executed command, including failed ones, so a controller can see that a
  /// new result is ready.
  /// </summary>
  public int CommandID { get; set; }

  public StatusValues Status { get; private set; }

  public int ReadData { get; private set; }

  public int WriteData { get; set; }

  public int MemoryIndex { get; set; }

  public bool ExecuteCommand
  {
    get; set;
  }

  public Color onColor = Color.green;
  public Color okColor = new Color(1f, 100f / 255f, 0f);
  public Color errorColor = Color.red;
  public Color offColor = Color.gray;
  /// <summary>
  /// Filled and emptied only by the collision callbacks, and read in Update.
  /// </summary>
  List<BtRigidBody> _tagsInRange = new List<BtRigidBody>();
  bool _prvExecuteCommand;
  bool _executeCommand;
  BtRigidBody _tagRB;

  public float resetLEDTime = 2.0f;
  float _resetLEDElapsedTime = 0;

  Transform _triggerTransform;

  public Renderer emissiveRenderer;
  public BtTrigger trigger;
  public GameObject fieldVisualIndicator;
  Transform _fieldTransform;

  public float range = 0.5f;
  public float minRange = 0.1f;
  public float maxRange = 1.5f;

  BtSphereShape _triggerShape;

  float _visualRangeRatio;
  float _triggerRangeRatio;

  // ---------------------------------------------------------

  private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
  protected override NumberSequence InstanceNumbers => s_instanceNumbers;

  // ---------------------------------------------------------

  protected override void Awake()
  {
    base.Awake();
    _triggerTransform = trigger.transform;
    _fieldTransform = fieldVisualIndicator.transform;
    SetLEDColor(onColor);

    trigger.BtOnCollisionEnter += BtOnCollisionEnter;
    trigger.BtOnCollisionStay += BtOnCollisionStay;
    trigger.BtOnCollisionExit += BtOnCollisionExit;
    _triggerShape = trigger.GetComponent<BtSphereShape>();
    // The ratios keep the design-time proportion between range, sphere radius and indicator scale.
    // For example, radius 0.25 at range 0.5 gives a ratio of 0.5, so a range of 1.0 later yields
    // radius 0.5.
    _triggerRangeRatio = _triggerShape.radius / range;
    _visualRangeRatio = _fieldTransform.localScale.z / range;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    trigger.BtOnCollisionEnter -= BtOnCollisionEnter;
    trigger.BtOnCollisionStay -= BtOnCollisionStay;
    trigger.BtOnCollisionExit -= BtOnCollisionExit;
  }

  protected override void OnChangeToEdit()
  {
    ResetState();
  }

  protected override void ResetState()
  {
    Command = 0;
    CommandID = 0;
    Status = StatusValues.Success;
    ReadData = 0;
    WriteData = 0;

    // Copying the current signal means a signal still held high after a reset does not count as a
    // new rising edge.
    _prvExecuteCommand = ExecuteCommand;
    SetLEDColor(onColor);
    _tagsInRange.Clear();
  }

  void SetLEDColor(Color color)
  {
    Common.SetEmissiveColor(emissiveRenderer, 0, color);
    _resetLEDElapsedTime = 0;
  }

  void Update()
  {
    // Set the field and the trigger sizes.
    _triggerShape.SetRadius(BtDiscreteDynamicsWorld.Instance, range * _triggerRangeRatio);

    if (fieldVisualIndicator != null)
    {
      _fieldTransform.localScale  = Vector3.one * range * _visualRangeRatio;
      fieldVisualIndicator.SetActive(mediator.Current == Contexts.Edit || scene.DebugSensorRange);
    }

    // Everything beyond this point only matters in run mode
    if (mediator.Current != Contexts.Run)
      return;

    // Only a false-to-true change runs a command; holding the signal high runs it once.
    bool executeCommand = ExecuteCommand && !_prvExecuteCommand;
    _prvExecuteCommand = ExecuteCommand;

    int tagCount = _tagsInRange.Count;

    if (tagCount > 0)
      _tagRB = _tagsInRange[0];

    // Dividing by timeScale counts unscaled seconds, so the LED resets after resetLEDTime of real
    // time at any simulation speed.
    _resetLEDElapsedTime += Time.deltaTime / Time.timeScale;
    if (_resetLEDElapsedTime > resetLEDTime)
    {
      _resetLEDElapsedTime = 0;
      SetLEDColor(onColor);
    }

    if (executeCommand)
    {
      CommandID++;
      Status = StatusValues.Success;
      if (tagCount != 1)
        Status = tagCount < 1 ? StatusValues.ErrorNoTag : StatusValues.ErrorTooManyTags;

      // The index is checked for every command, including ReadSerial and Clear, which ignore it.
      // For example, 0 tags with MemoryIndex 200 reports ErrorInvalidIndex.
      if (MemoryIndex < 0 || MemoryIndex > Transponder.MemoryLength - 1)
        Status = StatusValues.ErrorInvalidIndex;

      if (Status != StatusValues.Success)
      {
        SetLEDColor(errorColor);
        return;
      }

      // At this point exactly one tag is in range, and _tagRB was set to it above.
      Transponder tag = _tagRB.GetComponent<Transponder>();
      switch ((Commands)Command)
      {
        case Commands.ReadSerial:
          ReadData = tag.SerialNumber;
          break;
        case Commands.Read:
          ReadData = tag.Read(MemoryIndex);
          break;
        case Commands.Write:
          tag.Write(MemoryIndex, WriteData);
          break;
        case Commands.Clear:
          tag.Clear();
          break;
        case Commands.IsTagAvailable:
          break;
        default:
          Status = StatusValues.InvalidCommand;
          break;
      }

      bool withoutError = Status == StatusValues.Success;
      SetLEDColor(withoutError ? okColor : errorColor);

      // The tag's activity pulse is shown only when the sensor-range debug view is on.
      if (withoutError && scene.DebugSensorRange)
        tag.IndicateActivity();
    }
  }

  void BtOnCollisionEnter(BtRigidBody otherRB)
  {
    Vector3 readerDirection = _triggerTransform.forward;
    Vector3 tagDirection = (otherRB.transform.position - _triggerTransform.position).normalized;
    float   dot = Vector3.Dot(tagDirection, readerDirection);
    // A positive dot product means the tag lies in the half-space in front of the trigger's
    // forward axis; tags behind it are ignored.
    bool    isTagInAntenna = dot > 0;
    bool    isTagKnown = _tagsInRange.Contains(otherRB);
    if (isTagInAntenna && !isTagKnown)
      _tagsInRange.Add(otherRB);
    if (!isTagInAntenna && isTagKnown)
      _tagsInRange.Remove(otherRB);
  }

  void BtOnCollisionStay( BtRigidBody otherRB )
  {
    // Re-running the enter test each contact step drops a tag that moves behind the antenna while
    // still inside the sphere.
    BtOnCollisionEnter(otherRB);
  }

  void BtOnCollisionExit(BtRigidBody otherRB)
  {
    if (!_tagsInRange.Contains(otherRB))
      return;

    _tagsInRange.Remove(otherRB);
  }

  // - I/O -------------------------------------------

  public override void Serialize(XmlWriter writer)
  {
    base.Serialize(writer);

    writer.WriteStartElement("Sensor");
    // Written with the invariant culture; reading also accepts files written with the current culture.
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
    return new RFIDReaderProxy(this);
  }
}
