using System;
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Siemens LOGO driver.
/// </summary>
public class SiemensLOGODriver : SiemensDriver
{
	/// <summary>
	/// Possible PLC type of LOGO device.
	/// </summary>
	public enum PLCType
	{
		/// <summary>
		/// Legacy LOGO device which uses LOGO version 7.
		/// </summary>
		LOGO_0BA7,
		/// <summary>
		/// Current LOGO device which uses LOGO version 8.
		/// </summary>
		LOGO_0BA8
	}

	/// <summary>
	/// Bytes of LOGO Variable Memory that offsets and counts must fit inside; numeric values take
	/// two bytes each, so offset + count * 2 must stay within it.
	/// </summary>
	private const int VariableMemoryParameterSize = 850;

	// Fields
	private PLCType _type;
	private float _scaleFactor;
	private bool _writeDiscreteToVariableMemory;
	private bool _writeNumericToVariableMemory;

	/// <summary>
	/// PLC type of LOGO connected device. Default value corresponds to <see cref="PLCType.LOGO_0BA8"/>
	/// </summary>
	public PLCType Type
	{
		get { return _type; }
		// Changing the model changes the valid ranges, so an open connection is dropped and
		// offsets and counts are clamped again before the reconnect timer is reloaded.
		set
		{ 
			if (_type == value)
				return;

			_type = value;

			if (Connected)
				OnDisable();

			ValidatePointIOOffsets();
			ValidatePointIOCounts();

			ReloadReconnectTime();
		} 
	}

	/// <summary>
	/// Factor used to scale down float values in numeric Input/Output registers of Siemens LOGO. Default value corresponds to 100.
	/// </summary>
	public float ScaleFactor
	{
		get { return _scaleFactor; }
		// Clamped to 0.001..10000 so reading divides by a nonzero value; a float of 0.5 with
		// factor 100 is sent as 50, and 50 read back becomes 0.5.
		set { _scaleFactor = Mathf.Clamp(value, 0.001f, 10000.0f); }
	}

	/// <summary>
	/// Indicates if the discrete inputs and outputs should be copied to Variable Memory (VM) instead of Inputs(I)/Output(Q) area.
	/// </summary>
	public bool WriteDiscreteToVariableMemory
	{
		get { return _writeDiscreteToVariableMemory; }
		// Offsets are validated before counts because the count limits are computed from the
		// current offsets.
		set
		{
			if (_writeDiscreteToVariableMemory == value)
				return;

			_writeDiscreteToVariableMemory = value;

			// Keeps 'bitInputOffset' from the default value, since there is ONLY ONE VM area for digital values.
			cachedBitInputOffset = bitInputOffset;

			ValidatePointIOOffsets();
			ValidatePointIOCounts();
		}
	}

	/// <summary>
	/// Indicates if the numeric inputs and output should be copied to Variable Memory (VM) instead of Inputs(I)/Output(Q) area. (LOGO 0BA8 exclusive)
	/// </summary>
	public bool WriteNumericToVariableMemory
	{
		get { return _writeNumericToVariableMemory; }
		// Offsets are validated before counts because the count limits are computed from the
		// current offsets.
		set
		{
			if (_writeNumericToVariableMemory == value)
				return;

			_writeNumericToVariableMemory = value;

			// Keeps 'numericInputOffset' from the default value, since there is ONLY ONE VM area for numeric values.
			cachedNumericInputOffset = numericInputOffset;

			ValidatePointIOOffsets();
			ValidatePointIOCounts();
		}
	}

	#region IBooleanPointController Properties

	public override bool DIUsesVariableMemory { get { return true; } }
	public override bool AIUsesVariableMemory { get { return true; } }
	/// <summary>
	/// Digital outputs live in VM only when the flag is set; otherwise they come from the Q area.
	/// </summary>
	public override bool DOUsesVariableMemory { get { return WriteDiscreteToVariableMemory; } }
	public override bool AOUsesVariableMemory { get { return true; } }
	public override int DefaultDIOffset { get { return 0; } }
	public override int DefaultAIOffset { get { return 200; } }
	/// <summary>
	/// In VM the digital outputs start at byte 100 so they do not overlap the inputs at 0 and the
	/// numeric inputs at 200.
	/// </summary>
	public override int DefaultDOOffset { get { return WriteDiscreteToVariableMemory ? 100 : 0; } }
	public override int DefaultAOOffset { get { return WriteNumericToVariableMemory ? 300 : 0; } }

	#endregion

	#region DriverBasedBehaviour Members
	public override string DriverName { get { return "SiemensLOGOTCP"; } }

	protected override void Awake()
	{
		base.Awake();

		// Proxy
		proxyName = "siemens_logo";
		// The target is fixed for LOGO here, while the S7-1200/1500 driver picks it at connect
		// time.
		target = Siemens_TCP.SiemensTarget.LOGO;

		// Initial values
		Type = PLCType.LOGO_0BA8;
	}

	public override void ResetProperties()
	{
		base.ResetProperties();

		// Default scale factor
		ScaleFactor = 100;
	}

	protected override bool CheckLicenseUnlocked()
	{
		return _license.SiemensLOGOTCPUnlocked;
	}

	public override void ToCommandLines(StringBuilder sb)
	{
		base.ToCommandLines(sb);
		sb.AppendLine(string.Format("drivers.{0}.plc_type = {1}", proxyName, ((int)Type).ToString()));
	}

	public override void Deserialize(XmlNode rootNode, Version version)
	{
		// Files that use the older element name are still loaded when the current name is absent;
		// with neither present nothing changes.
		XmlNode node = rootNode.SelectSingleNode(DriverName);

		// Backward compatibility with the old command line
		if (node == null)
			node = rootNode.SelectSingleNode("SiemensLOGO0BA7TCP");

		if (node == null)
			return;

		DoDeserialization(node, version);
	}
	#endregion

	#region Overridden Siemens Methods

	protected override bool ConnectToPLC(Siemens_TCP.PlcConnectionSettings settings)
	{
		// On a false from the base no helper is created and no message is sent; only the error
		// flag is set.
		if (base.ConnectToPLC(settings) == false)
		{
			// If baseclass returns false, it means a precondition was not satisfied, like: driver is not enabled, device connection attempt was refused...
			HasError = true;
			return false;
		}

		try
		{
			// A new helper is created for each connection attempt.
			comDrvS7 = new Siemens_TCP.ComDrvS7Helper(target);

			return comDrvS7.Connect(settings);
		}
		catch (Exception ex)
		{
			// Only the first failure is reported, and only when an IP address is set; the flag
			// keeps later retries quiet.
			if (!cannotConnectMessageSent && !string.IsNullOrEmpty(IPAddress))
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToConnect"), ex.Message), true);

				// Prevents from sending more cannot connect messages.
				this.cannotConnectMessageSent = true;
			}

			HasError = true;
		}

		return false;
	}

	/// <summary>
	/// Writes zero to the numeric inputs of the Siemens PLC starting at the offset <paramref name="cachedOffset"/>.
	/// </summary>
	protected override void WriteDefaultNumericValues(int cachedOffset)
	{
		if (Connected)
		{
			// The start address is changed for this single write and then restored, so the normal
			// exchange keeps its configured offset.
			int previousOffset = ioSettings.AIStartAddress;
			ioSettings.AIStartAddress = cachedOffset;

			// Clear the inputs at the cached offset.
			comDrvS7.WriteAnalogInputs(ioSettings, AIArea, new short[NumericInputCount]);

			ioSettings.AIStartAddress = previousOffset;
		}
	}

	protected override void CacheNumericData()
	{
		base.CacheNumericData();

		// Prepare values to write. The value between 0.0 and 1.0 is scaled by ScaleFactor, to work with integers which is the type LOGO uses.
		for (int i = 0; i < NumericInputArray.Length; i++)
		{
			if (NumericInputArray[i] != null)
			{
				switch (NumericInputArray[i].Type)
				{
					case PointIO.DataType.Float:
						castedFloatIO = (FloatIO)NumericInputArray[i];
						// The cast to short truncates and wraps outside -32768..32767, so Value *
						// ScaleFactor has to stay in that range.
						toWriteShortData[i] = (short)(castedFloatIO.Value * ScaleFactor);
						break;
					case PointIO.DataType.Int:
						castedIntIO = (IntIO)NumericInputArray[i];
						toWriteShortData[i] = (short)castedIntIO.Value;
						break;
						// Skip other types.
				}
			}
			else
			{
				ToWriteNumericValues[i] = 0;
			}

			// Overwrites the zero set above with the buffered value, which for an empty slot is
			// whatever was cached last.
			ToWriteNumericValues[i] = toWriteShortData[i];
		}

		// Extract values read. The raw integer values are scaled by ScaleFactor, to work with real values between 0.0 and 1.0.
		for (int i = 0; i < NumericOutputArray.Length; i++)
		{
			// The raw register value is kept for display before any scaling.
			ToReadNumericValues[i] = toReadShortData[i];

			if (NumericOutputArray[i] != null)
			{
				switch (NumericOutputArray[i].Type)
				{
					case PointIO.DataType.Float:
						castedFloatIO = (FloatIO)NumericOutputArray[i];
						castedFloatIO.Value = toReadShortData[i] / ScaleFactor;
						break;
					case PointIO.DataType.Int:
						castedIntIO = (IntIO)NumericOutputArray[i];
						castedIntIO.Value = toReadShortData[i];
						break;
						// Skip other types.
				}
			}
		}
	}
	#endregion

	#region Serialization Methods

	protected override void DoSerialization(XmlWriter writer)
	{
		base.DoSerialization(writer);

		writer.WriteStartElement("LOGOProperties");

		writer.WriteAttributeString("WriteDiscreteToVM", WriteDiscreteToVariableMemory.ToString());
		writer.WriteAttributeString("WriteNumericToVM", WriteNumericToVariableMemory.ToString());
		writer.WriteAttributeString("ScaleFactor", ScaleFactor.ToString(CultureInfo.InvariantCulture));

		writer.WriteEndElement();
	}

	protected override void DoDeserialization(XmlNode node, Version version)
	{
		XmlNode siemensLogonode = node.SelectSingleNode("LOGOProperties");
		if (siemensLogonode == null)
			return;

		XmlAttributeCollection attributes = siemensLogonode.Attributes;

		// Files older than 1.3.0 hold no usable scale factor, so the default of 100 is used and
		// the VM flags keep their values.
		if (version < Version.Parse("1.3.0"))
		{
			ScaleFactor = 100.0f;
		}
		else if (version < new Version(2, 0, 48))
		{
			// Before 2.0.48 there were no VM attributes and the values were always exchanged
			// through VM, so both flags are forced on.
			_writeDiscreteToVariableMemory = true;
			_writeNumericToVariableMemory = true;
			// float.Parse throws if the ScaleFactor attribute is missing or malformed.
			this.ScaleFactor = XmlUtils.ParseFloat(siemensLogonode.Attributes["ScaleFactor"].Value);
		}
		else
		{
			bool parsedValue = false;

			if (attributes["WriteDiscreteToVM"] != null)
				if (bool.TryParse(attributes["WriteDiscreteToVM"].Value, out parsedValue))
					_writeDiscreteToVariableMemory = parsedValue;

			if (attributes["WriteNumericToVM"] != null)
				if (bool.TryParse(attributes["WriteNumericToVM"].Value, out parsedValue))
					_writeNumericToVariableMemory = parsedValue;

			this.ScaleFactor = XmlUtils.ParseFloat(siemensLogonode.Attributes["ScaleFactor"].Value);
		}

		// Offsets and counts are reset to match the loaded flags before the base reads its own
		// values.
		ResetPointIOOffset();
		ResetPointIOCount();

		base.DoDeserialization(node, version);
	}

	#endregion

	#region In / Out Validation and Compension Methods

	public override void ResetPointIOCount()
	{
		BitInputCount = 16;
		BitOutputCount = 16;
		NumericInputCount = 8;
		// LOGO 0BA7 outside VM has only two numeric outputs.
		NumericOutputCount = !WriteNumericToVariableMemory && Type == PLCType.LOGO_0BA7 ? 2 : 8;
	}

	public override int ClampBitInputCount(int value)
	{
		return Mathf.Clamp(value, minBitInputCount, maxBitInputCount);
	}

	public override int ClampBitOutputCount(int value)
	{
		// LOGO0BA7 does not write discretes to VM.
		int maxCountOutput = WriteDiscreteToVariableMemory ? maxBitOutputCount : 16;
		return Mathf.Clamp(value, minBitOutputCount, maxCountOutput);
	}

	public override int ClampNumericInputCount(int value)
	{
		// Two VM bytes a value after the offset; offset 800 leaves room for 25.
		int maxCountInput = Mathf.Max(minNumericInputCount, Mathf.Min(maxNumericInputCount, (VariableMemoryParameterSize - NumericInputOffset) / 2));

		return Mathf.Clamp(value, minNumericInputCount, maxCountInput);
	}

	public override int ClampNumericOutputCount(int value)
	{
		int maxCountOutput;

		// LOGO0BA7 does not write numerics to VM.
		if (WriteNumericToVariableMemory)
			maxCountOutput = Mathf.Max(minNumericOutputCount, Mathf.Min(maxNumericOutputCount, (VariableMemoryParameterSize - NumericOutputOffset) / 2));
		else
			maxCountOutput = Type == PLCType.LOGO_0BA7 ? 2 : 16;

		return Mathf.Clamp(value, minNumericOutputCount, maxCountOutput);
	}

	public override int ClampBitInputOffset(int value)
	{
		// Eight bits per byte: 16 bit inputs take 2 bytes, so the highest offset is 848.
		int maxOffset = Mathf.Max(0, VariableMemoryParameterSize - (BitInputCount / 8));

		return Mathf.Clamp(value, 0, maxOffset);
	}

	public override int ClampBitOutputOffset(int value)
	{
		int minOffset, maxOffset;

		//LOGO0BA7 does not write discretes to VM
		if (WriteDiscreteToVariableMemory)
		{
			minOffset = 0;
			maxOffset = Mathf.Max(minOffset, VariableMemoryParameterSize - (BitOutputCount / 8));
		}
		else
		{
			minOffset = 0;
			// Outside VM the digital outputs are read from a fixed area, so the only valid offset
			// is 0.
			maxOffset = 0;
		}

		return Mathf.Clamp(value, minOffset, maxOffset);
	}

	public override int ClampNumericInputOffset(int value)
	{
		// Each numeric input is two bytes: 8 inputs allow offsets up to 850 - 16 = 834.
		int maxOffset = Mathf.Max(0, VariableMemoryParameterSize - NumericInputCount * 2);

		return Mathf.Clamp(value, 0, maxOffset);
	}

	public override int ClampNumericOutputOffset(int value)
	{
		int minOffset, maxOffset;
		
		//LOGO0BA7 does not write numerics to VM
		if (WriteNumericToVariableMemory)
		{
			minOffset = 0;
			maxOffset = Mathf.Max(minOffset, VariableMemoryParameterSize - NumericOutputCount * 2);
		}
		else
		{
			minOffset = 0;
			// Outside VM the numeric outputs sit at a fixed per-model address, so the offset has
			// to be 0.
			maxOffset = 0;
		}

		return Mathf.Clamp(value, minOffset, maxOffset);
	}

	protected override void NumericOutputOffsetChanged(int prevValue)
	{
		base.NumericOutputOffsetChanged(prevValue);

		// Offset changes may arrive before the I/O settings exist; in that case nothing is moved.
		if (ioSettings == null)
			return;

		// If writing to VM there is no problem since there is only one address for writing.
		if (!WriteNumericToVariableMemory)
		{
			// The per-model base address of the numeric output area; each output adds two bytes,
			// so output offset 1 on 0BA8 gives 1074.
			int offset = Type == PLCType.LOGO_0BA7 ? 944 : 1072;
			ioSettings.AOStartAddress = offset + numericOutputOffset * 2;
		}
	}

	#endregion
}

/// <summary>
/// Siemens S7-1200 and S7-1500 driver.
/// </summary>
public class SiemensS71200S71500Driver : SiemensS7Driver
{
	#region Public Types

	public enum PLCType
	{
		S71200,
		S71500,
	}

	#endregion

	#region Fields

	private PLCType type;

	#endregion

	#region Public Properties

	public PLCType Type
	{
		get { return type; }
		set
		{
			if (type == value)
				return;

			type = value;

			// A different model needs a different target, so an open connection is closed and
			// reopened with the new one.
			if (Connected)
				OnDisable();

			ReloadReconnectTime();
		}
	}

	#endregion

	#region Overriden Properties

	public override string DriverName { get { return "SiemensS71200S71500TCP"; } }

	#endregion

	#region Overridden Siemens Methods

	protected override void Awake()
	{
		base.Awake();

		// Proxy.
		proxyName = "siemens_s71200_s71500";

		// Initial values.
		Type = PLCType.S71200;
	}

	protected override bool CheckLicenseUnlocked()
	{
		return _license.SiemensS71200S71500TCPUnlocked;
	}

	
	protected override bool ConnectToPLC(Siemens_TCP.PlcConnectionSettings settings)
	{
		if (base.ConnectToPLC(settings) == false)
		{
			// If baseclass returns false, it means a precondition was not satisfied, like: driver is not enabled, device connection attempt was refused...
			HasError = true;
			return false;
		}

		try
		{
			// The target is chosen here from Type because the base Awake does not know the model.
			switch (Type)
			{
				case PLCType.S71200:
					target = Siemens_TCP.SiemensTarget.S7_1200;
					break;
				case PLCType.S71500:
					target = Siemens_TCP.SiemensTarget.S7_1500;
					break;
			}

			comDrvS7 = new Siemens_TCP.ComDrvS7Helper(target);

			return comDrvS7.Connect(settings);
		}
		catch (Exception ex)
		{
			if (!cannotConnectMessageSent && !string.IsNullOrEmpty(IPAddress))
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Format("$DW_DRIVER_Message_FailedToConnect", ex.Message), true);

				// Prevents from sending more cannot connect messages.
				this.cannotConnectMessageSent = true;
			}

			HasError = true;
		}

		return false;
	}

	public override string GetConnectionError(ushort error)
	{
		switch (error)
		{
			// These TSAP errors share one localized hint; every other code falls back to the text
			// reported by the helper.
			case 585: // LocalTSAP < MinLocalTSAP
			case 509: // Remote TSAP Error
			case 582: // RemoteTSAP < MinRemoteTSAP
				return Localization.Get("$DW_DRIVER_Message_FailedToConnect_S71200S71500_Common");
		}

		return comDrvS7.GetComDrvS7ErrorString();
	}

	#endregion

	#region Serialization Methods
	public override void ToCommandLines(StringBuilder sb)
	{
		base.ToCommandLines(sb);
		sb.AppendLine(string.Format("drivers.{0}.plc_type = {1}", proxyName, ((int)Type).ToString()));
	}

	public override void Deserialize(XmlNode rootNode, Version version)
	{
		XmlNode node = rootNode.SelectSingleNode(DriverName);

		// Backwards compatibility with the old command line
		if (node == null)
			node = rootNode.SelectSingleNode("SiemensS71200TCP");

		if (node == null)
			return;

		DoDeserialization(node, version);
	}
	#endregion
}

public class SiemensS7300S7400Driver : SiemensS7Driver
{
	#region Constants

	/// <summary>
	/// Represents the total allocated external memory for the VM area, allowed by the S7-200 PLC.
	/// </summary>
	private const int s200VariableMemoryParameterSize = 2044;
	private const int minSlotValue = 2;
	private const int maxSlotValue = 18;
	private const int minRackValue = 0;
	private const int maxRackValue = 4;

	private const int s7400SlotDefaultValue = 4;
	private const int s7400RackDefaultValue = 0;

	private const int s7300SlotDefaultValue = 2;
	private const int s7300RackDefaultValue = 0;
	#endregion

	#region Public Types

	public enum PLCType
	{
		S7200,
		S7300,
		S7400
	}

	#endregion

	#region Fields

	private PLCType type;
	private int slot;
	private int rack;
	private bool writeDiscreteToVariableMemory;
	private bool writeNumericToVariableMemory;

	#endregion

	#region Public Properties

	/// <summary>
	/// PLC type of the connected device.
	/// </summary>
	public PLCType Type
	{
		get
		{
			return type;
		}
		set
		{
			if (type == value)
				return;

			type = value;
			AdjustSettingsToPLC(type);

			ReloadReconnectTime();
		}
	}

	/// <summary>
	/// Represents the slot of the master PLC. 
	/// </summary>
	public int Slot
	{
		get
		{
			return slot;
		}
		set
		{
			if (slot == value)
				return;

			// The equality test runs on the raw value, so an out-of-range value that clamps to the
			// current slot still drops the connection.
			slot = ClampSlot(value);

			if (Connected)
				OnDisable();

			ReloadReconnectTime();
		}
	}

	/// <summary>
	/// Represents the rack of the master PLC. 
	/// </summary>
	public int Rack
	{
		get
		{
			return rack;
		}
		set
		{
			if (rack == value)
				return;

			rack = ClampRack(value);

			if (Connected)
				OnDisable();

			ReloadReconnectTime();
		}
	}

	/// <summary>
	/// Indicates if the discrete output points should be exchanged from the writable I/O buffers and 
	/// variable memory addreses instead of I/O memory areas.
	/// (!!!)WARNING: Selecting this property will override the possition of the input buffers.
	/// </summary>
	public bool WriteDiscreteToVariableMemory
	{
		get
		{
			return writeDiscreteToVariableMemory;
		}
		set
		{
			// The VM flags apply only to S7-200; on other models the setter does nothing.
			if (type != PLCType.S7200 || value == writeDiscreteToVariableMemory)
				return;

			// The input offset is cached before the flag changes, so the old input range can be
			// cleared once the validation moves it.
			cachedBitInputOffset = bitInputOffset;
			writeDiscreteToVariableMemory = value;

			ValidatePointIOOffsets();
			ValidatePointIOCounts();
		}
	}

	/// <summary>
	/// Indicates if the numeric outputs and inputs points should be exchanged in the variable memory addresses
	/// instead of/or in addition of I/O memory areas.
	/// (!!!)WARNING: Selecting this property will override the possition of the current input buffers.
	/// </summary>
	public bool WriteNumericToVariableMemory
	{
		get
		{
			return writeNumericToVariableMemory;
		}
		set
		{
			if (type != PLCType.S7200 || value == writeNumericToVariableMemory)
				return;

			cachedNumericInputOffset = numericInputOffset;
			writeNumericToVariableMemory = value;

			ValidatePointIOOffsets();
			ValidatePointIOCounts();
		}
	}

	#endregion

	#region IBooleanPointController Properties

	public override bool DIUsesVariableMemory { get { return type == PLCType.S7200; } }
	public override bool AIUsesVariableMemory { get { return type == PLCType.S7200; } }
	public override bool DOUsesVariableMemory { get { return type == PLCType.S7200 && WriteDiscreteToVariableMemory; } }
	public override bool AOUsesVariableMemory { get { return type == PLCType.S7200 && WriteNumericToVariableMemory; } }
	public override int DefaultDIOffset { get { return DIUsesVariableMemory ? 0 : base.DefaultDIOffset; } }
	public override int DefaultAIOffset { get { return AIUsesVariableMemory ? 200 : base.DefaultAIOffset; } }
	public override int DefaultDOOffset { get { return DOUsesVariableMemory ? 100 : base.DefaultDOOffset; } }
	/// <summary>
	/// An S7-200 not using VM reads its numeric outputs from byte 4 by default.
	/// </summary>
	public override int DefaultAOOffset { get { return AOUsesVariableMemory ? 300 : (type == PLCType.S7200 ? 4 : base.DefaultAOOffset); } }

	#endregion

	#region DriverBasedBehaviour Members

	public override string DriverName { get { return "SiemensS7300S7400TCP"; } }

	protected override void Awake()
	{
		base.Awake();

		// Proxy.
		proxyName = "siemens_s7300_s7400";

		// Initial values.
		Type = PLCType.S7300;
	}

	public override void ResetProperties()
	{
		base.ResetProperties();

		// Re-applies the model defaults: target, slot and rack for S7-300/400, then validation.
		AdjustSettingsToPLC(Type);
	}

	protected override bool CheckLicenseUnlocked()
	{
		return _license.SiemensS7300S7400TCPUnlocked;
	}

	protected override bool ConnectToPLC(Siemens_TCP.PlcConnectionSettings settings)
	{
		if (base.ConnectToPLC(settings) == false)
		{
			// If baseclass returns false, it means a precondition was not satisfied, like: driver is not enabled, device connection attempt was refused...
			HasError = true;
			return false;
		}

		try
		{
			comDrvS7 = new Siemens_TCP.ComDrvS7Helper(target);

			// IMPORTANT: Slot and Rack have to be setup in PlcConnectionSettings object BEFORE calling connect.
			settings.Slot = Slot;
			settings.Rack = Rack;
			return comDrvS7.Connect(settings);
		}
		catch (Exception ex)
		{
			if (!cannotConnectMessageSent && !string.IsNullOrEmpty(IPAddress))
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Format("$DW_DRIVER_Message_FailedToConnect", ex.Message), true);

				// Prevents from sending more cannot connect messages.
				this.cannotConnectMessageSent = true;
			}

			HasError = true;
		}

		return false;
	}

	#endregion

	#region Serialization Methods
	public override void ToCommandLines(StringBuilder sb)
	{
		base.ToCommandLines(sb);

		sb.AppendLine(string.Format("drivers.{0}.slot = {1}", proxyName, Slot));
		sb.AppendLine(string.Format("drivers.{0}.rack = {1}", proxyName, Rack));
		sb.AppendLine(string.Format("drivers.{0}.plc_type = {1}", proxyName, ((int)Type).ToString()));
	}

	public override void Deserialize(XmlNode rootNode, Version version)
	{
		XmlNode node = rootNode.SelectSingleNode(DriverName);

		// Backwards compatibility with the old command line
		if (node == null)
			node = rootNode.SelectSingleNode("SiemensS7300TCP");

		if (node == null)
			return;

		DoDeserialization(node, version);
	}

	protected override void DoSerialization(XmlWriter writer)
	{
		base.DoSerialization(writer);
		// Only S7-200 writes this element; when loading, its presence is what marks a saved
		// S7-200.
		if (type == PLCType.S7200)
		{
			writer.WriteStartElement("S7-200Properties");
			writer.WriteAttributeString("WriteDiscreteToVM", WriteDiscreteToVariableMemory.ToString());
			writer.WriteAttributeString("WriteNumericToVM", WriteNumericToVariableMemory.ToString());
			writer.WriteEndElement();
		}
	}

	protected override void DoDeserialization(XmlNode node, Version version)
	{
		// Both flags default to on, so an S7-200 element without attributes, or any other model,
		// loads with VM enabled.
		writeDiscreteToVariableMemory = true;
		writeNumericToVariableMemory = true;

		XmlNode s7_200Node = node.SelectSingleNode("S7-200Properties");

		if (s7_200Node != null)
		{
			// Setting Type here runs AdjustSettingsToPLC against the flags as they stand at this
			// point.
			Type = SiemensS7300S7400Driver.PLCType.S7200;

			XmlAttributeCollection attributes = s7_200Node.Attributes;

			if (version < new Version(2, 0, 48))
			{
				writeDiscreteToVariableMemory = true;
				writeNumericToVariableMemory = true;
			}
			else
			{
				bool parsedValue = false;

				if (attributes["WriteDiscreteToVM"] != null)
					if (bool.TryParse(attributes["WriteDiscreteToVM"].Value, out parsedValue))
						writeDiscreteToVariableMemory = parsedValue;

				if (attributes["WriteNumericToVM"] != null)
					if (bool.TryParse(attributes["WriteNumericToVM"].Value, out parsedValue))
						writeNumericToVariableMemory = parsedValue;
			}
		}

		base.DoDeserialization(node, version);
	}

	#endregion

	#region In / Out Validation and Compension Methods

	public override int ClampBitOutputCount(int value)
	{
		if (type == PLCType.S7200)
		{
			// NOTE: There are only 16 bytes availables from one point of the variable memory address,
			// the rest of the space are taken from the address memory after that separating zone.
			int maxCountOutput = WriteDiscreteToVariableMemory ? maxBitOutputCount : Mathf.Min(maxBitOutputCount, (16 - BitOutputOffset) * 8);

			return Mathf.Clamp(value, minBitOutputCount, maxCountOutput);

		}
		return base.ClampBitOutputCount(value);
	}
	public override int ClampNumericInputCount(int value)
	{
		if(type == PLCType.S7200)
		{
			int intSize = UseWords ? 2 : 4; //Value in bytes
			// Words take 2 bytes and double words 4; offset 44 with double words allows (2044 -
			// 44) / 4 = 500 values.
			int maxCountInput = Mathf.Max(minNumericInputCount, Mathf.Min(maxNumericInputCount, (s200VariableMemoryParameterSize - NumericInputOffset) / intSize));

			return Mathf.Clamp(value, minNumericInputCount, maxCountInput);
		}
		return base.ClampNumericInputCount(value);
	}

	public override int ClampNumericOutputCount(int value)
	{
		if(type == PLCType.S7200)
		{
			int intSize = UseWords ? 2 : 4; //Value in bytes
			int maxCountOutput;

			// NOTE: There are only 16 bytes availables from one point of the variable memory address,
			// the rest of the space are taken from the address memory after that separating zone.
			if (writeNumericToVariableMemory)
				maxCountOutput = Mathf.Max(minNumericOutputCount, Mathf.Min(maxNumericOutputCount, (s200VariableMemoryParameterSize - NumericOutputOffset) / intSize));
			else
				maxCountOutput = (16 - NumericOutputOffset) / intSize;

			return Mathf.Clamp(value, minNumericOutputCount, maxCountOutput);
		}
		return base.ClampNumericOutputCount(value);
	}

	public override int ClampBitInputOffset(int value)
	{
		if(type == PLCType.S7200)
		{
			int maxOffset = Mathf.Max(0, s200VariableMemoryParameterSize - (BitInputCount / 8));

			return Mathf.Clamp(value, 0, maxOffset);
		}
		return base.ClampBitInputOffset(value);
	}

	public override int ClampBitOutputOffset(int value)
	{
		if(type == PLCType.S7200)
		{
			int minOffset, maxOffset;

			if (writeDiscreteToVariableMemory)
			{
				minOffset = 0;
				maxOffset = Mathf.Max(minOffset, s200VariableMemoryParameterSize - (BitOutputCount / 8));
			}
			else
			{
				minOffset = 0;
				maxOffset = Mathf.Max(minOffset, 16 - BitOutputCount / 8);
			}

			return Mathf.Clamp(value, minOffset, maxOffset);
		}
		return base.ClampBitOutputOffset(value);
	}

	public override int ClampNumericInputOffset(int value)
	{
		if(type == PLCType.S7200)
		{
			int intSize = UseWords ? 2 : 4; //Value in bytes
			int maxOffset = Mathf.Max(0, s200VariableMemoryParameterSize - (NumericInputCount * intSize));

			return Mathf.Clamp(value, 0, maxOffset);
		}
		return base.ClampNumericInputOffset(value);
	}

	public override int ClampNumericOutputOffset(int value)
	{
		if(type == PLCType.S7200)
		{
			int intSize = UseWords ? 2 : 4; //Value in bytes
			int minOffset, maxOffset;
			

			if (writeNumericToVariableMemory)
			{
				minOffset = 0;
				maxOffset = Mathf.Max(minOffset, s200VariableMemoryParameterSize - NumericOutputCount * intSize);
			}
			else
			{
				minOffset = 0;
				maxOffset = Mathf.Max(minOffset, 16 - NumericOutputCount * intSize);
			}

			return Mathf.Clamp(value, minOffset, maxOffset);
		}
		return base.ClampNumericOutputOffset(value);
	}

	public int ClampSlot(int value)
	{
		return Mathf.Clamp(value, minSlotValue, maxSlotValue);
	}

	public int ClampRack(int value)
	{
		return Mathf.Clamp(value, minRackValue, maxRackValue);
	}

	private void AdjustSettingsToPLC(PLCType plc)
	{
		switch (plc)
		{
			case PLCType.S7200:
				target = Siemens_TCP.SiemensTarget.S7_200;
				break;
			case PLCType.S7300:
				target = Siemens_TCP.SiemensTarget.S7_300_400;
				// These assignments go through the setters, which clamp the values and drop an
				// open connection.
				Slot = 2;
				Rack = 0;
				break;
			case PLCType.S7400:
				target = Siemens_TCP.SiemensTarget.S7_300_400;
				Slot = 4;
				Rack = 0;
				break;
		}

		// Runs for every model, since the offset and count limits depend on the model.
		ValidatePointIOOffsets();
		ValidatePointIOCounts();
	}

	#endregion
}

/// <summary>
/// Base abstract driver for all Siemens PLC.
/// </summary>
public abstract class SiemensS7Driver : SiemensDriver
{
	#region Fields (1) 
	/// <summary>
	/// Double-word buffers used when UseWords is false; they are sized in the resize methods.
	/// </summary>
	private int[] toReadDwordData;
	private int[] toWriteDwordData;
	#endregion Fields 

	#region Properties (1)
	/// <summary>
	/// Is true if the driver uses 16-bit words instead of 32-bit doubled words.
	/// </summary>
	public bool UseWords { get; set; }
	#endregion Properties

	#region Unity Methods (1) 
	protected override void Awake()
	{
		base.Awake();
		// Default configuration for most Siemens S7 PLCs.
		UseWords = false;
	}
	#endregion Unity Methods 

	#region Siemens specific driver related methods (5)

	protected override void WriteDefaultNumericValues(int cachedOffset)
	{
		if (Connected)
		{
			int previousOffset = ioSettings.AIStartAddress;
			ioSettings.AIStartAddress = cachedOffset;

			// Clear the inputs at the cached offset.
			if (UseWords)
				comDrvS7.WriteAnalogInputs(ioSettings, AIArea, new short[NumericInputCount]);
			else
				comDrvS7.WriteAnalogInputs(ioSettings, AIArea, new int[NumericInputCount]);

			ioSettings.AIStartAddress = previousOffset;
		}
	}
	protected override void WriteNumericData()
	{
		if (UseWords)
		{
			// An empty buffer skips the write; a failed write throws with the helper's error text
			// so the caller sees it.
			if (toWriteShortData.Length != 0 && !comDrvS7.WriteAnalogInputs(ioSettings, AIArea, toWriteShortData))
				throw new Exception(comDrvS7.GetComDrvS7ErrorString());
		}
		else
		{
			if (toWriteDwordData.Length != 0 && !comDrvS7.WriteAnalogInputs(ioSettings, AIArea, toWriteDwordData))
				throw new Exception(comDrvS7.GetComDrvS7ErrorString());
		}
	}

	protected override void ReadNumericData()
	{
		// With no numeric outputs configured nothing is read and the cached values stay as they
		// were.
		if (ioSettings.AOCount > 0)
		{
			// Read analog outputs.
			if (UseWords ? 
				!comDrvS7.ReadAnalogOutputs(ioSettings, AOArea, toReadShortData)
				: !comDrvS7.ReadAnalogOutputs(ioSettings, AOArea, toReadDwordData))
			{
				throw new Exception(comDrvS7.GetComDrvS7ErrorString());
			}
		}
	}

	protected override void CacheNumericData()
	{
		// NOTE: Structure of messages. There is NO padding between elements. Only between Double Words
		// +---------------------+------------------+
		// | Element1 (16-bits)  | Element2(16-bits)|
		// +-------------------- ------------------+
		// | Element3 (16-bits)  | Element4(16-bits)|
		// +-------------------- ------------------+
		// |    ... (16-bits)    |    ... (16-bits) |
		// +---------------------+------------------+
		// |    ... (16-bits)    | Element16(16-bits)
		// +---------------------+------------------+

		base.CacheNumericData();

		for (int i = 0; i < NumericInputArray.Length; i++)
		{
			if (NumericInputArray[i] != null)
			{
				switch (NumericInputArray[i].Type)
				{
					case PointIO.DataType.Float:
						castedFloatIO = (FloatIO)NumericInputArray[i];
						if (UseWords)
							toWriteShortData[i] = DriverUtils.StandardizeAnalogValue(castedFloatIO.Value, castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric);
						else
							toWriteDwordData[i] = DriverUtils.FloatToIntBitWise(castedFloatIO.Value);
						break;
					case PointIO.DataType.Int:
						castedIntIO = (IntIO)NumericInputArray[i];
						if (UseWords)
							toWriteShortData[i] = (short)castedIntIO.Value;
						else
							toWriteDwordData[i] = castedIntIO.Value;
						break;
						// Skip other types.
				}

				// The value shown is the raw buffered integer, so a bitwise float shows as its bit
				// pattern.
				ToWriteNumericValues[i] = UseWords ? (float)toWriteShortData[i] : (float)toWriteDwordData[i];
			}
			else
			{
				ToWriteNumericValues[i] = 0;
			}
		}

		for (int i = 0; i < NumericOutputArray.Length; i++)
		{
			ToReadNumericValues[i] = UseWords ? (float)toReadShortData[i] : (float)toReadDwordData[i];

			if (NumericOutputArray[i] != null)
			{
				switch (NumericOutputArray[i].Type)
				{
					case PointIO.DataType.Float:
						castedFloatIO = (FloatIO)NumericOutputArray[i];
						castedFloatIO.Value = UseWords ?
							DriverUtils.DestandardizeAnalogValue(toReadShortData[i], castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric)
							: DriverUtils.IntToFloatBitWise(toReadDwordData[i]);
						break;
					case PointIO.DataType.Int:
						castedIntIO = (IntIO)NumericOutputArray[i];
						castedIntIO.Value = UseWords ? toReadShortData[i] : toReadDwordData[i];
						break;
						// Skip other types.
				}
			}
		}
	}

	protected override void ResizeNumericInputCachedData()
	{
		base.ResizeNumericInputCachedData();
		// Re-created at the new size, which drops earlier cached values.
		toWriteDwordData = new int[NumericInputCount];
	}

	protected override void ResizeNumericOutputCachedData()
	{
		base.ResizeNumericOutputCachedData();
		toReadDwordData = new int[NumericOutputCount];
	}
	#endregion Siemens specific driver related methods 

	#region Serialization Methods (2)

	protected override void DoSerialization(XmlWriter writer)
	{
		base.DoSerialization(writer);

		writer.WriteStartElement("S7Properties");

		writer.WriteAttributeString("UseWords",				UseWords.ToString());

		writer.WriteEndElement();
	}
	protected override void DoDeserialization(XmlNode node, Version version)
	{
		XmlNode s7Node = node.SelectSingleNode("S7Properties");
		if (s7Node != null)
		{
			// Files older than 1.3.0 always used words; newer ones need the attribute, and
			// bool.Parse throws when it is missing.
			UseWords = version < Version.Parse("1.3.0") 
						? true
						: UseWords = bool.Parse(s7Node.Attributes["UseWords"].Value);
		}

		base.DoDeserialization(node, version);
	}
	#endregion Seriaization Methods 
}
