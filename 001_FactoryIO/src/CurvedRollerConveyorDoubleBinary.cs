/*
 * Drives a curved conveyor in both directions from two bits, Roll and Reverse, each on its own
 * anchor. In Run, Update combines them into +DefaultSpeed, -DefaultSpeed or zero. It also keeps an
 * optional encoder group in step with the encoder's enabled flag. Serialize and Deserialize
 * round-trip that flag through an Encoder element placed next to the base's data.
 */
using System;
using System.Xml;
using UnityEngine;

public class CurvedRollerConveyorDoubleBinary : OperatingMode
{
	private CurvedConveyor _conveyor;

	public Transform anchorRoll;

	public Transform anchorReverse;

	public Transform encoderAnchor;

	private GroupIO _encoderGroup;

	private BitOutput _roll = new BitOutput("$C_CurvedRollerConveyor_OM_DoubleBinary_T_Roll_NAME");

	private BitOutput _reverse = new BitOutput("$C_CurvedRollerConveyor_OM_DoubleBinary_T_Reverse_NAME");

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<CurvedConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		CreateGroupIO("Roll", anchorRoll, _roll);
		CreateGroupIO("Reverse", anchorReverse, _reverse);
	}

	/// <summary>
	/// The group is created only while none exists, so repeated calls from Update and Deserialize
	/// add no duplicates.
	/// </summary>
	private void AddEncoderGroupIO(bool resetOpMode = true)
	{
		if (!(_encoderGroup != null))
		{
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

	protected override void OnEnable()
	{
		base.OnEnable();
		// Both direction signs are shown because either direction can be commanded.
		_conveyor.ShowCWSign = true;
		_conveyor.ShowCCWSign = true;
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
			// Exclusive-or: Roll alone gives +DefaultSpeed (0.3 with the default) and Reverse
			// alone gives -0.3. Both on, or both off, stop the conveyor.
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
			// Enabled must hold a bool string such as the "True" or "False" that Serialize writes.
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
