/*
 * Drives a curved conveyor from an analogue voltage output limited to -10..10 and, when its
 * encoder is enabled, exposes the encoder's two signals as a second I/O group. Each frame Update
 * adds or removes that group to match the encoder's enabled flag. While the context is Run, it
 * maps the voltage onto the conveyor's speed range and refreshes the encoder. Serialize and
 * Deserialize save and restore the encoder's enabled flag.
 */
using System;
using System.Xml;
using UnityEngine;

public class CurvedRollerConveyorAnalog : OperatingMode
{
	private CurvedConveyor _conveyor;

	public Transform encoderAnchor;

	private GroupIO _encoderGroup;

	private FloatOutput _voltage = new FloatOutput(-10f, 10f, "$C_CurvedRollerConveyor_OM_Analogue_T_Voltage_NAME");

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<CurvedConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		CreateGroupIO("Default", anchor, _voltage);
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
				// Re-applies the current operating mode after the group set changes; Deserialize
				// skips this by passing resetOpMode false.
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
			float speedRange = _conveyor.MaxSpeed - _conveyor.MinSpeed;
			float speedSum = _conveyor.MaxSpeed + _conveyor.MinSpeed;
			if (!float.IsNaN(_voltage.Value))
			{
				// Linear map where -10 gives MinSpeed, +10 gives MaxSpeed and 0 the midpoint; e.g.
				// min 0, max 2, voltage 5 gives (5*2 + 10*2)/20 = 1.5. A NaN voltage leaves the
				// previous target speed in place.
				_conveyor.TargetSpeed = (Mathf.Clamp(_voltage.Value, -10f, 10f) * speedRange + 10f * speedSum) / 20f;
			}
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
		// The Encoder element is looked up among node's siblings, not inside it; if it is absent,
		// the encoder flag keeps its current value.
		XmlElement xmlElement = node.ParentNode.SelectSingleNode("Encoder") as XmlElement;
		if (xmlElement != null)
		{
			encoder.IsEnabled = bool.Parse(xmlElement.Attributes["Enabled"].Value);
		}
		encoder.EncoderSignalA.Reset();
		encoder.EncoderSignalB.Reset();
		// The group is added whatever flag was restored; if the encoder is disabled, the next
		// Update removes it again.
		AddEncoderGroupIO(resetOpMode: false);
		return base.Deserialize(node, version);
	}
}
