/*
 * Runs a straight roller conveyor from an analogue voltage output in -10..10, with an optional
 * encoder I/O group. Update keeps that group in step with the encoder's enabled flag. While the
 * context is Run, it turns the clamped voltage into a target speed and updates the encoder
 * memories. The encoder flag is written next to the base data when saving and read back when
 * loading.
 */
using System;
using System.Xml;
using UnityEngine;

public class RollerConveyorAnalogue : OperatingMode
{
	private RollerConveyor _conveyor;

	public Transform encoderAnchor;

	private GroupIO _encoderGroup;

	private FloatOutput _voltage = new FloatOutput(-10f, 10f, "$C_RollerConveyor_OM_Analogue_T_Voltage_NAME");

	public override GroupIO EncoderGroup => _encoderGroup;

	protected override void Awake()
	{
		base.Awake();
		_conveyor = GetComponent<RollerConveyor>();
		encoder = GetComponent<Encoder>();
		encoder.EncoderSignalAName = string.Format(Localization.Get("$C_Encoder_SignalA_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		encoder.EncoderSignalBName = string.Format(Localization.Get("$C_Encoder_SignalB_NAME"), Localization.Get(_conveyor.nameKey), _conveyor.InstanceNumber);
		CreateGroupIO("Default", anchor, _voltage);
	}

	private void AddEncoderGroupIO(bool resetOpMode = true)
	{
		if (!(_encoderGroup != null))
		{
			// Signal B is added before signal A, which fixes their order in the group's binary
			// inputs.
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
			float speedRange = _conveyor.MaxSpeed - _conveyor.MinSpeed;
			float speedSum = _conveyor.MaxSpeed + _conveyor.MinSpeed;
			if (!float.IsNaN(_voltage.Value))
			{
				// The voltage is clamped before mapping, so -10 always yields MinSpeed and +10
				// MaxSpeed; e.g. min -1, max 1, voltage -5 gives (-5*2 + 0)/20 = -0.5.
				_conveyor.TargetSpeed = (Mathf.Clamp(_voltage.Value, -10f, 10f) * speedRange + 10f * speedSum) / 20f;
			}
			if (encoder.IsEnabled)
			{
				// Encoder memories advance only while running, so the encoder signals stay still
				// outside Run.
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
			// bool.Parse throws unless the attribute reads "True" or "False" (any case), and it
			// matches what Serialize writes.
			encoder.IsEnabled = bool.Parse(xmlElement.Attributes["Enabled"].Value);
		}
		encoder.EncoderSignalA.Reset();
		encoder.EncoderSignalB.Reset();
		AddEncoderGroupIO(resetOpMode: false);
		return base.Deserialize(node, version);
	}
}
