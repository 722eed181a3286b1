/*
 * Drives a straight roller conveyor both ways from two bits, Roll and Reverse, placed on separate
 * anchors. In Run, Update turns them into a signed DefaultSpeed or a stop. Update also keeps an
 * optional encoder group matched to the encoder's enabled flag. Serialize and Deserialize store
 * that flag in an Encoder element.
 */
using System;
using System.Xml;
using UnityEngine;

public class RollerConveyorDoubleBinary : OperatingMode
{
	private RollerConveyor _conveyor;

	public Transform anchorRoll;

	public Transform anchorReverse;

	public Transform encoderAnchor;

	private GroupIO _encoderGroup;

	private BitOutput _roll = new BitOutput("$C_RollerConveyor_OM_DoubleBinary_T_Roll_NAME");

	private BitOutput _reverse = new BitOutput("$C_RollerConveyor_OM_DoubleBinary_T_Reverse_NAME");

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<RollerConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		CreateGroupIO("Roll", anchorRoll, _roll);
		CreateGroupIO("Reverse", anchorReverse, _reverse);
	}

	private void AddEncoderGroupIO(bool resetOpMode = true)
	{
		if (!(_encoderGroup != null))
		{
			// The group is built only while none exists, so repeated calls add no duplicate
			// signals.
			_encoderGroup = CreateGroupIO("Encoder", encoderAnchor);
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
			// Exclusive-or: Roll alone gives +DefaultSpeed and Reverse alone gives -DefaultSpeed
			// (±0.3 by default). Both bits on or both off give 0.
			_conveyor.TargetSpeed = ((_roll.Value ^ _reverse.Value) ? (_conveyor.DefaultSpeed * (_roll.Value ? 1f : (-1f))) : 0f);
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
		XmlElement xmlElement = node.ParentNode.SelectSingleNode("Encoder") as XmlElement;
		if (xmlElement != null)
		{
			// Enabled must parse as a bool, matching what Serialize writes.
			encoder.IsEnabled = bool.Parse(xmlElement.Attributes["Enabled"].Value);
		}
		encoder.EncoderSignalA.Reset();
		encoder.EncoderSignalB.Reset();
		// Adds the group even for a disabled encoder; the next Update removes it again.
		AddEncoderGroupIO(resetOpMode: false);
		return base.Deserialize(node, version);
	}
}
