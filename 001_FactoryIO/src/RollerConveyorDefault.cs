using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Drives a straight roller conveyor forward from one bit. In Run, Update sets TargetSpeed to
/// DefaultSpeed while the bit is on and to zero otherwise, so this mode never runs the conveyor
/// backward. An optional encoder group follows the encoder's enabled flag, checked every frame.
/// That flag is persisted in an Encoder element.
/// </summary>
public class RollerConveyorDefault : OperatingMode
{
	private RollerConveyor _conveyor;

	public Transform encoderAnchor;

	private GroupIO _encoderGroup;

	private BitOutput _roll = new BitOutput("$C_RollerConveyor_OM_SingleBinary_T_Roll_NAME");

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<RollerConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		CreateGroupIO("Default", anchor, _roll);
	}

	private void AddEncoderGroupIO(bool resetOpMode = true)
	{
		if (!(_encoderGroup != null))
		{
			_encoderGroup = CreateGroupIO("Encoder", encoderAnchor);
			// Signal B is added before signal A.
			_encoderGroup.BinaryInputs.Add(encoder.EncoderSignalB);
			_encoderGroup.BinaryInputs.Add(encoder.EncoderSignalA);
			if (resetOpMode)
			{
				_conveyor.SetOperatingMode(_conveyor.CurrentOperatingMode);
			}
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
		if (mediator.Current == Contexts.Run)
		{
			// With the default settings the bit gives 0.3 when on and 0 when off.
			_conveyor.TargetSpeed = (_roll.Value ? _conveyor.DefaultSpeed : 0f);
			if (encoder.IsEnabled)
			{
				encoder.UpdateMemories();
			}
		}
	}

	public override void Serialize(XmlWriter writer)
	{
		base.Serialize(writer);
		writer.WriteStartElement("Encoder");
		writer.WriteAttributeString("Enabled", encoder.IsEnabled.ToString());
		writer.WriteEndElement();
	}

	public override bool Deserialize(XmlNode node, Version version)
	{
		// Reads the flag from an Encoder child of the parent node, if there is one.
		XmlElement xmlElement = node.ParentNode.SelectSingleNode("Encoder") as XmlElement;
		if (xmlElement != null)
		{
			encoder.IsEnabled = bool.Parse(xmlElement.Attributes["Enabled"].Value);
		}
		encoder.EncoderSignalA.Reset();
		encoder.EncoderSignalB.Reset();
		// Signals are reset before the group is rebuilt, and the mode reset is skipped during
		// loading.
		AddEncoderGroupIO(resetOpMode: false);
		return base.Deserialize(node, version);
	}
}
