/*
 * Drives a curved conveyor in one fixed direction from a single bit. The inspector flag ccw
 * chooses the bit's label, which direction sign is shown and the sign of the speed. In Run, Update
 * turns the bit into DefaultSpeed or zero. An optional encoder group is kept in step with the
 * encoder's enabled flag and persisted as an Encoder element.
 */
using System;
using System.Xml;
using UnityEngine;

public class CurvedRollerConveyorDefault : OperatingMode
{
	private CurvedConveyor _conveyor;

	public Transform encoderAnchor;

	public bool ccw;

	private GroupIO _encoderGroup;

	private BitOutput _roll;

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<CurvedConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		// ccw is read here, so it must be set before Awake runs; it only picks the output's label
		// key.
		_roll = new BitOutput(ccw ? "$C_CurvedRollerConveyor_OM_SingleBinary_T_CCW_NAME" : "$C_CurvedRollerConveyor_OM_SingleBinary_T_CW_NAME");
		CreateGroupIO("Default", anchor, _roll);
	}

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
		// Only the sign for the configured direction is shown, never both.
		_conveyor.ShowCWSign = !ccw;
		_conveyor.ShowCCWSign = ccw;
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
			// With the bit on, ccw gives +DefaultSpeed and clockwise gives -DefaultSpeed; with the
			// bit off the target is 0.
			_conveyor.TargetSpeed = (_roll.Value ? (_conveyor.DefaultSpeed * (ccw ? 1f : (-1f))) : 0f);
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
		// Looks for an Encoder child of the parent node; if there is none, the current flag is
		// left unchanged.
		XmlElement xmlElement = node.ParentNode.SelectSingleNode("Encoder") as XmlElement;
		if (xmlElement != null)
		{
			encoder.IsEnabled = bool.Parse(xmlElement.Attributes["Enabled"].Value);
		}
		encoder.EncoderSignalA.Reset();
		encoder.EncoderSignalB.Reset();
		// The group is always added here; Update removes it again if the encoder is disabled.
		AddEncoderGroupIO(resetOpMode: false);
		return base.Deserialize(node, version);
	}
}
