/*
 * Drives a belt conveyor forward or backward from two binary outputs, Roll and Reverse. Each
 * signal, and the optional gate input, sits in its own IO group at its own anchor. An Encoder
 * group is added or removed in Update as the encoder is toggled, and its enabled flag is saved
 * alongside the mode. Speed is written only while the context is Run.
 */
using System.Xml;
using UnityEngine;

public class BeltConveyorDoubleBinary : OperatingMode
{
    private BitOutput _rotate = new BitOutput("$C_BeltConveyor_OM_DoubleBinary_T_Roll_NAME");

    private BitOutput _reverse = new BitOutput("$C_BeltConveyor_OM_DoubleBinary_T_Reverse_NAME");

    private BeltConveyor _conveyor;

    public Transform anchorOpen;

    public Transform anchorRotate;

    public Transform anchorReverse;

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

        CreateGroupIO("Rotate", anchorRotate, _rotate);
        CreateGroupIO("Reverse", anchorReverse, _reverse);
        // Without a gate, no Open group is created and _isOpen stays null; Update checks the gate
        // again before writing it.
        if (_conveyor.ConveyorGate != null)
        {
            _isOpen = new BitInput("$C_BeltConveyor_OM_SingleBinary_T_IsOpen_NAME");
            CreateGroupIO("Open", anchorOpen, _isOpen);
        }
    }

    /// <summary>
    /// Guarded against a second call: the group is built only once, with signal B placed before
    /// signal A. Passing false skips re-applying the current operating mode.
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

    /// <summary>
    /// Drops the group and clears the field, so the next enable builds a fresh one. By default the
    /// current operating mode is re-applied afterwards.
    /// </summary>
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

        // The XOR means only one active output moves the belt: Roll alone gives +DefaultSpeed,
        // Reverse alone -DefaultSpeed, and both or neither give zero.
        _conveyor.TargetSpeed = _rotate.Value ^ _reverse.Value ? _conveyor.DefaultSpeed * (_rotate.Value == true ? 1 : -1) : 0;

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
        // The Encoder element is read from the parent of the mode node. Both signals are reset,
        // and the group is added without re-applying the mode before the base loader runs.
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
