/*
 * Runs a belt conveyor at its default speed while a single Roll output is on, and reports the
 * optional gate state and encoder signals as inputs. Update adds or removes the encoder group as
 * the encoder is toggled, copies the gate state every frame, and drives speed only in Run. The
 * encoder's enabled flag is saved and restored with the mode.
 */
using System.Xml;
using UnityEngine;

public class BeltConveyorDefault : OperatingMode
{
    private BitOutput _rotate = new BitOutput("$C_BeltConveyor_OM_SingleBinary_T_Roll_NAME");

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

        // Roll and the optional gate input share the one default group at the default anchor.
        var group1 = CreateGroupIO("Default", anchor, _rotate);

        if (_conveyor.ConveyorGate != null)
        {
            _isOpen = new BitInput("$C_BeltConveyor_OM_SingleBinary_T_IsOpen_NAME");
            group1.Add(_isOpen);
        }
    }

    /// <summary>
    /// Exits early if the group is already present. Inputs are added in the order B, then A. Unless
    /// told otherwise, the conveyor's current operating mode is re-applied after the group is
    /// created.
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

    /// <summary>
    /// When the encoder's enabled flag stops matching whether the group exists, the group is added
    /// or removed, and the current operating mode is re-applied.
    /// </summary>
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

        // Roll on gives DefaultSpeed and off gives zero. Outside Run the target speed keeps its
        // last value.
        _conveyor.TargetSpeed = _rotate.Value == true ? _conveyor.DefaultSpeed : 0;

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
        // bool.Parse throws when the Enabled attribute is missing or not a boolean. The group is
        // then added without re-applying the mode, whatever the flag is; if the encoder is
        // disabled, the next Update removes it.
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
