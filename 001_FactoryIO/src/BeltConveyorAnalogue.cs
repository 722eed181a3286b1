/*
 * Turns an analogue voltage output (-10 to 10) into a belt conveyor's target speed, and exposes
 * the gate's open state and optional encoder signals as inputs. Update keeps the encoder group
 * matched to the encoder's enabled flag, mirrors the gate state every frame, and sets speed only
 * in Run. The encoder flag is saved in an Encoder element.
 */
using System.Xml;
using UnityEngine;

public class BeltConveyorAnalogue : OperatingMode
{
    private FloatOutput _voltage = new FloatOutput(-10, 10, "$C_BeltConveyor_OM_Analogue_T_Voltage_NAME");

    private BeltConveyor _conveyor;

    public Transform encoderAnchor;

    private GroupIO _encoderGroup;

    private BitInput _isOpen;

    public override GroupIO EncoderGroup
    {
        get => _encoderGroup;
    }

    protected override void Awake()
    {
        base.Awake();

        _conveyor = GetComponent<BeltConveyor>();

        encoder = GetComponent<Encoder>();
        encoder.EncoderSignalAName =
            string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
        encoder.EncoderSignalBName =
            string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);

        var group1 = CreateGroupIO("Default", anchor, _voltage);

        // The gate input exists only when the conveyor has a gate, and Update checks the same
        // condition before writing it, so _isOpen is never written while null.
        if (_conveyor.ConveyorGate != null)
        {
            _isOpen = new BitInput("$C_BeltConveyor_OM_SingleBinary_T_IsOpen_NAME");
            group1.Add(_isOpen);
        }
    }

    /// <summary>
    /// Does nothing if the group already exists. Signal B is added before signal A, so the group's
    /// inputs are ordered B then A. With false, the conveyor's current operating mode is not
    /// re-applied.
    /// </summary>
    private void AddEncoderGroupIO(bool resetOpMode = true)
    {
        if (_encoderGroup != null)
        {
            return;
        }

        _encoderGroup = CreateGroupIO("Encoder", encoderAnchor);
        _encoderGroup.BinaryInputs.Add(encoder.EncoderSignalB);
        _encoderGroup.BinaryInputs.Add(encoder.EncoderSignalA);

        if (resetOpMode)
        {
            _conveyor.SetOperatingMode(_conveyor.CurrentOperatingMode);
        }
    }

    private void RemoveEncoderGroupIO(bool resetOpMode = true)
    {
        RemoveGroupIO(_encoderGroup);
        _encoderGroup = null;

        if (resetOpMode)
        {
            _conveyor.SetOperatingMode(_conveyor.CurrentOperatingMode);
        }
    }

    private void Update()
    {
        if (encoder.IsEnabled && _encoderGroup == null)
        {
            AddEncoderGroupIO();
        }

        if (!encoder.IsEnabled && _encoderGroup != null)
        {
            RemoveEncoderGroupIO();
        }

        if (_conveyor.ConveyorGate != null)
        {
            _isOpen.Value = _conveyor.ConveyorGate.IsOpen;
        }

        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Linear map from voltage to speed: -10 gives MinSpeed, 10 gives MaxSpeed and 0 the
        // midpoint. With MinSpeed -1 and MaxSpeed 1, a voltage of 5 gives (5*2 + 10*0)/20 = 0.5. A
        // NaN voltage leaves the previous target speed in place.
        var diff = _conveyor.MaxSpeed - _conveyor.MinSpeed;
        var add = _conveyor.MaxSpeed + _conveyor.MinSpeed;
        if (!float.IsNaN(_voltage.Value))
        {
            _conveyor.TargetSpeed = (Mathf.Clamp(_voltage.Value, -10f, 10f) * diff + 10f * add) / 20f;
        }

        if (encoder.IsEnabled)
        {
            encoder.UpdateMemories();
        }
    }

    public override void Serialize(XmlWriter writer)
    {
        base.Serialize(writer);

        writer.WriteStartElement("Encoder");
        writer.WriteAttributeString("Enabled", encoder.IsEnabled.ToString());
        writer.WriteEndElement();
    }

    public override bool Deserialize(XmlNode node, System.Version version)
    {
        // The Encoder element is looked up under the mode node's parent. A present element with a
        // missing or non-boolean Enabled attribute makes this throw.
        var encoderNode = node.ParentNode.SelectSingleNode("Encoder");
        if (encoderNode != null)
        {
            encoder.IsEnabled = bool.Parse(encoderNode.Attributes["Enabled"].Value);
        }

        encoder.EncoderSignalA.Reset();
        encoder.EncoderSignalB.Reset();
        AddEncoderGroupIO(false);

        return base.Deserialize(node, version);
    }
}
