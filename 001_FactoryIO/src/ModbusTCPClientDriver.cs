/*
 * Runs a Modbus TCP master against a server at a configured address, port and slave ID. Each
 * DoReadWriteOperations pass first zeroes any input area left behind by an offset change. It then
 * writes coils and holding registers from the input buffers, and reads coils or discrete inputs
 * and holding or input registers into the output buffers. BgWorker_ProgressChanged converts
 * between points and those buffers, scaling floats by ScaleFactor and, when Linearize is set,
 * passing them through DriverUtils.Linear. Any exception during a pass reports the lost connection
 * once, sets HasError and stops the connection.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml;
using Modbus;
using UnityEngine;

public sealed class ModbusTCPClientDriver : BgWorkerServerClientDriver
{
	/// <summary>
	/// Shared zero-length results returned when no bit or register outputs are configured, so no
	/// read request is sent.
	/// </summary>
	private static bool[] s_emptyDiscrete = new bool[0];

	private static short[] s_emptyRegisters = new short[0];

	private ModbusMasterTCP _master;

	private string _ipAddress;

	private int _port;

	/// <summary>
	/// Held within 0.001..10000 by ClampScale, so the divisions in BgWorker_ProgressChanged never
	/// divide by zero.
	/// </summary>
	private float _scaleFactor;

	private FloatIO _castedFloatIO;

	private IntIO _castedIntIO;

	/// <summary>
	/// The signed register values of the last read. Each read fills a new array, so the worker
	/// never writes into the one that ProgressChanged is applying.
	/// </summary>
	private short[] _castedReadRegisters = new short[0];

	private short[] _toWriteShortData;

	private short[] _toReadShortData;

	public bool Linearize { get; set; }

	public float ScaleFactor
	{
		get
		{
			return _scaleFactor;
		}
		set
		{
			_scaleFactor = ClampScale(value);
		}
	}

	/// <summary>
	/// False whenever no master exists, as after a failed connect or a disconnect.
	/// </summary>
	public bool MasterConnected => _master?.Connected ?? false;

	public int Port
	{
		get
		{
			return _port;
		}
		// A changed value is clamped to 1..65535, then OnDisable tears down the current connection
		// and ReloadReconnectTime is called.
		set
		{
			if (_port != value)
			{
				_port = ClampPort(value);
				OnDisable();
				ReloadReconnectTime();
			}
		}
	}

	public string IPAddress
	{
		get
		{
			return _ipAddress;
		}
		// Any change drops the connection in the same way; an empty or null address later falls
		// back to LocalIP in StartConnection.
		set
		{
			if (_ipAddress != value)
			{
				_ipAddress = value;
				OnDisable();
				ReloadReconnectTime();
			}
		}
	}

	/// <summary>
	/// Chooses the bit read: coils when true, discrete inputs when false.
	/// </summary>
	public bool ToReadCoils { get; set; }

	/// <summary>
	/// Chooses the register read: holding registers when true, input registers when false.
	/// </summary>
	public bool ToReadHoldingRegisters { get; set; }

	public byte SlaveID { get; set; }

	public override string DriverName => "ModbusTCPClient";

	public override bool IsServer => false;

	protected override void Awake()
	{
		base.Awake();
		EnableConnect = true;
		// Pairs with CheckForResizes, which resizes the read/write arrays itself and rebuilds the
		// short buffers.
		dontResizeToReadWriteValues = true;
	}

	protected override void UpdateIO()
	{
		// Reports connected only while the master has a connection and no cannot-connect message
		// is outstanding.
		Connected = MasterConnected && !cannotConnectMessageSent;
		base.UpdateIO();
	}

	protected override bool CheckLicenseUnlocked()
	{
		return _license.ModbusTCPClientDriverUnlocked;
	}

	protected override bool ShouldReconnect()
	{
		return !MasterConnected;
	}

	protected override void DoReadWriteOperations()
	{
		try
		{
			// A value above -1 marks an input offset change not yet handled. The area at the old
			// offset is zeroed, and the marker is reset to -1 so this happens once.
			if (cachedBitInputOffset > -1)
			{
				WriteDefaultBitValues(cachedBitInputOffset);
				cachedBitInputOffset = -1;
			}
			if (cachedNumericInputOffset > -1)
			{
				WriteDefaultNumericValues(cachedNumericInputOffset);
				cachedNumericInputOffset = -1;
			}
			Write();
			Read();
			// A successful pass clears the flag, so a later failure is reported again.
			cannotConnectMessageSent = false;
		}
		catch
		{
			// Any failure, whether in the default writes or in the exchange, ends the connection.
			// The message fires only once until a pass succeeds.
			if (!cannotConnectMessageSent)
			{
				DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_LostConnectionWithServer"), isAnErrorMessage: true);
				cannotConnectMessageSent = true;
			}
			HasError = true;
			StopConnection();
		}
	}

	protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
	{
		// Missing bit inputs are written as false.
		for (int i = 0; i < BitInputArray.Length; i++)
		{
			ToWriteBitValues[i] = BitInputArray[i] != null && BitInputArray[i].Value;
		}
		for (int j = 0; j < NumericInputArray.Length; j++)
		{
			if (NumericInputArray[j] == null)
			{
				ToWriteNumericValues[j] = 0f;
			}
			else
			{
				switch (NumericInputArray[j].Type)
				{
				case PointIO.DataType.Float:
					_castedFloatIO = (FloatIO)NumericInputArray[j];
					if (Linearize)
					{
						// With Linearize set, the scaled value is passed to DriverUtils.Linear
						// along with the point's MinValue..MaxValue and the short range.
						ToWriteNumericValues[j] = DriverUtils.Linear(_castedFloatIO.Value * ScaleFactor, _castedFloatIO.MinValue, _castedFloatIO.MaxValue, short.MinValue, short.MaxValue);
					}
					else
					{
						// Without Linearize the value is only scaled: 12.345 with ScaleFactor 100
						// gives 1234.5, which the short cast below truncates to 1234.
						ToWriteNumericValues[j] = _castedFloatIO.Value * ScaleFactor;
					}
					break;
				case PointIO.DataType.Int:
					_castedIntIO = (IntIO)NumericInputArray[j];
					ToWriteNumericValues[j] = _castedIntIO.Value;
					break;
				}
			}
			// This short buffer is what Write sends, with one entry per numeric input and 0 for a
			// missing point.
			_toWriteShortData[j] = (short)ToWriteNumericValues[j];
		}
		for (int k = 0; k < BitOutputArray.Length; k++)
		{
			if (BitOutputArray[k] != null)
			{
				BitOutputArray[k].Value = ToReadBitValues[k];
			}
		}
		for (int l = 0; l < NumericOutputArray.Length; l++)
		{
			// The register values are already signed here, because the read methods cast them to
			// short.
			ToReadNumericValues[l] = _toReadShortData[l];
			if (NumericOutputArray[l] == null)
			{
				continue;
			}
			switch (NumericOutputArray[l].Type)
			{
			case PointIO.DataType.Float:
				_castedFloatIO = (FloatIO)NumericOutputArray[l];
				if (Linearize)
				{
					_castedFloatIO.Value = DriverUtils.Linear(ToReadNumericValues[l], short.MinValue, short.MaxValue, _castedFloatIO.MinValue, _castedFloatIO.MaxValue) / ScaleFactor;
				}
				else
				{
					// Reverses the write scaling: 1234 with ScaleFactor 100 reads back as 12.34.
					_castedFloatIO.Value = ToReadNumericValues[l] / ScaleFactor;
				}
				break;
			case PointIO.DataType.Int:
				_castedIntIO = (IntIO)NumericOutputArray[l];
				_castedIntIO.Value = (int)ToReadNumericValues[l];
				break;
			}
		}
	}

	private void Read()
	{
		// The results replace ToReadBitValues and _toReadShortData, which BgWorker_ProgressChanged
		// then applies to the output points.
		ToReadBitValues = (ToReadCoils ? ReadCoils(BitOutputOffset) : ReadInputsDiscrete(BitOutputOffset));
		_toReadShortData = (ToReadHoldingRegisters ? ReadHoldingRegisters(NumericOutputOffset) : ReadInputRegisters(NumericOutputOffset));
	}

	private void Write()
	{
		WriteCoils(BitInputOffset, ToWriteBitValues);
		WriteHoldingRegisters(NumericInputOffset, _toWriteShortData);
	}

	protected override void StartConnection()
	{
		IsConnecting = true;
		try
		{
			string ipAddress = (string.IsNullOrEmpty(_ipAddress) ? LocalIP : _ipAddress);
			_master = new ModbusMasterTCP(ipAddress, _port);
			_master.Connect();
			// Not being connected counts as a failure only when the master also reports a nonzero
			// error code.
			if (!_master.Connected && _master.Error != 0)
			{
				throw new Exception(_master.GetErrorMessage(_master.Error));
			}
			LogMessage(string.Format("Connected to server at '{0}:{1}'", _ipAddress, _port));
		}
		catch (Exception ex)
		{
			if (!cannotConnectMessageSent)
			{
				ShowMessage(Localization.Format("$DW_DRIVER_Message_ServerNotAvailable", ex.Message));
				cannotConnectMessageSent = true;
			}
			// A failed connect turns AutoConnect off and drops the master, so MasterConnected
			// reads false afterwards.
			AutoConnect = false;
			HasError = true;
			_master = null;
			IsConnecting = false;
		}
		IsConnecting = false;
	}

	protected override void StopConnection()
	{
		base.StopConnection();
		try
		{
			// Disconnects only a connected master; otherwise _master is left as it is.
			if (MasterConnected)
			{
				_master.Disconnect();
				_master = null;
				LogMessage("Closed.");
			}
		}
		catch (Exception ex)
		{
			LogMessage("Failed to disconnect: " + ex.Message);
		}
	}

	/// <summary>
	/// Zeroes every output point, with Float outputs getting a raw 0, then writes zero coils and
	/// registers at the current input offsets. A failure there is only logged, so base.RemoveDriver
	/// still runs.
	/// </summary>
	protected override void RemoveDriver()
	{
		for (int i = 0; i < BitOutputArray.Length; i++)
		{
			ToReadBitValues[i] = false;
			if (BitOutputArray[i] != null)
			{
				BitOutputArray[i].Value = ToReadBitValues[i];
			}
		}
		for (int j = 0; j < NumericOutputArray.Length; j++)
		{
			ToReadNumericValues[j] = 0f;
			if (NumericOutputArray[j] == null)
			{
				continue;
			}
			switch (NumericOutputArray[j].Type)
			{
			case PointIO.DataType.Float:
				_castedFloatIO = (FloatIO)NumericOutputArray[j];
				_castedFloatIO.Value = ToReadNumericValues[j];
				break;
			case PointIO.DataType.Int:
				_castedIntIO = (IntIO)NumericOutputArray[j];
				_castedIntIO.Value = (int)ToReadNumericValues[j];
				break;
			}
		}
		try
		{
			WriteDefaultBitValues(bitInputOffset);
			WriteDefaultNumericValues(numericInputOffset);
		}
		catch (Exception ex)
		{
			LogMessage("failed to read/write: " + ex.Message);
		}
		base.RemoveDriver();
	}

	private void WriteDefaultBitValues(int cachedOffset)
	{
		if (MasterConnected)
		{
			// Sends BitInputCount false coils, clearing the whole input range at cachedOffset;
			// nothing is sent while not connected.
			WriteCoils(cachedOffset, new bool[BitInputCount]);
		}
	}

	private void WriteDefaultNumericValues(int cachedOffset)
	{
		if (MasterConnected)
		{
			WriteHoldingRegisters(cachedOffset, new short[NumericInputCount]);
		}
	}

	private void WriteCoils(int address, bool[] values)
	{
		// An empty array sends nothing; one value uses the single-coil call and more use the
		// multiple-coil call. Errors are logged, not thrown.
		if (values.Length >= 1)
		{
			if (values.Length == 1)
			{
				_master.WriteSingleCoil(SlaveID, (ushort)address, values[0]);
			}
			else
			{
				_master.WriteMultipleCoils(SlaveID, (ushort)address, values);
			}
			if (_master.Error != 0)
			{
				LogMessage("Error writing coils. " + _master.GetErrorMessage(_master.Error));
			}
		}
	}

	private bool[] ReadCoils(int address)
	{
		if (BitOutputCount < 1)
		{
			return s_emptyDiscrete;
		}
		// When the master returns null with an error code, an all-false array of BitOutputCount
		// entries is returned, so the outputs read as off and the pass goes on.
		bool[] coils = _master.ReadCoils(SlaveID, (ushort)address, (ushort)BitOutputCount);
		if (coils == null && _master.Error != 0)
		{
			LogMessage("Error reading coils. " + _master.GetErrorMessage(_master.Error));
			return new bool[BitOutputCount];
		}
		return coils;
	}

	private bool[] ReadInputsDiscrete(int address)
	{
		if (BitOutputCount < 1)
		{
			return s_emptyDiscrete;
		}
		bool[] inputs = _master.ReadDiscreteInputs(SlaveID, (ushort)address, (ushort)BitOutputCount);
		if (inputs == null && _master.Error != 0)
		{
			LogMessage("Error reading discrete inputs. " + _master.GetErrorMessage(_master.Error));
			return new bool[BitOutputCount];
		}
		return inputs;
	}

	private void WriteHoldingRegisters(int address, short[] values)
	{
		if (values.Length < 1)
		{
			return;
		}
		ushort[] registers = new ushort[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			// Reinterprets the bits rather than converting the value: -1 is sent as 65535.
			registers[i] = (ushort)values[i];
		}
		if (values.Length == 1)
		{
			_master.WriteSingleRegister(SlaveID, (ushort)address, registers[0]);
		}
		else
		{
			_master.WriteMultipleRegisters(SlaveID, (ushort)address, registers);
		}
		if (_master.Error != 0)
		{
			LogMessage("Error reading writing registers. " + _master.GetErrorMessage(_master.Error));
		}
	}

	private short[] ReadHoldingRegisters(int address)
	{
		if (NumericOutputCount < 1)
		{
			return s_emptyRegisters;
		}
		ushort[] registers = _master.ReadHoldingRegisters(SlaveID, (ushort)address, (ushort)NumericOutputCount);
		if (registers == null && _master.Error != 0)
		{
			LogMessage("Error reading reading registers. " + _master.GetErrorMessage(_master.Error));
			return new short[NumericOutputCount];
		}
		_castedReadRegisters = new short[registers.Length];
		for (int i = 0; i < registers.Length; i++)
		{
			// The reverse reinterpretation: 65535 becomes -1.
			_castedReadRegisters[i] = (short)registers[i];
		}
		return _castedReadRegisters;
	}

	private short[] ReadInputRegisters(int address)
	{
		if (NumericOutputCount < 1)
		{
			return s_emptyRegisters;
		}
		ushort[] registers = _master.ReadInputRegisters(SlaveID, (ushort)address, (ushort)NumericOutputCount);
		if (registers == null && _master.Error != 0)
		{
			LogMessage("Error reading reading registers. " + _master.GetErrorMessage(_master.Error));
			return new short[NumericOutputCount];
		}
		_castedReadRegisters = new short[registers.Length];
		for (int i = 0; i < registers.Length; i++)
		{
			_castedReadRegisters[i] = (short)registers[i];
		}
		return _castedReadRegisters;
	}

	protected override void DoSerialization(XmlWriter writer)
	{
		base.DoSerialization(writer);
		writer.WriteStartElement("Properties");
		writer.WriteAttributeString("ReadCoils", ToReadCoils.ToString());
		writer.WriteAttributeString("ReadHoldingRegisters", ToReadHoldingRegisters.ToString());
		// Writing with the invariant culture keeps the decimal point fixed across locales.
		writer.WriteAttributeString("ScaleFactor", ScaleFactor.ToString(CultureInfo.InvariantCulture));
		writer.WriteEndElement();
	}

	protected override void DoDeserialization(XmlNode node, Version version)
	{
		base.DoDeserialization(node, version);
		XmlNode xmlNode = node.SelectSingleNode("Properties");
		if (xmlNode == null)
		{
			return;
		}
		XmlAttributeCollection attributes = xmlNode.Attributes;
		// The read flags are taken only from files at version 2.0.48 or later; older files leave
		// the current values in place.
		if (version >= new Version(2, 0, 48))
		{
			bool readFlag = false;
			if (attributes["ReadCoils"] != null && bool.TryParse(attributes["ReadCoils"].Value, out readFlag))
			{
				ToReadCoils = readFlag;
			}
			if (attributes["ReadHoldingRegisters"] != null && bool.TryParse(attributes["ReadHoldingRegisters"].Value, out readFlag))
			{
				ToReadHoldingRegisters = readFlag;
			}
		}
		float scaleFactor = 100f;
		// Invariant parsing is tried first, then the current culture. ScaleFactor changes only if
		// one of them succeeds, and its setter clamps the result.
		if (attributes["ScaleFactor"] != null && (float.TryParse(attributes["ScaleFactor"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out scaleFactor) || float.TryParse(attributes["ScaleFactor"].Value, out scaleFactor)))
		{
			ScaleFactor = scaleFactor;
		}
	}

	protected override void CheckForResizes()
	{
		if (bitInputResized)
		{
			ToWriteBitValues = DriverUtils.ResizeArray(ToWriteBitValues, BitInputCount);
		}
		if (bitOutputResized)
		{
			ToReadBitValues = DriverUtils.ResizeArray(ToReadBitValues, BitOutputCount);
		}
		if (numericInputResized)
		{
			ToWriteNumericValues = DriverUtils.ResizeArray(ToWriteNumericValues, NumericInputCount);
			// The short buffers are reallocated to the new counts, so their values start at zero.
			_toWriteShortData = new short[NumericInputCount];
		}
		if (numericOutputResized)
		{
			ToReadNumericValues = DriverUtils.ResizeArray(ToReadNumericValues, NumericOutputCount);
			_toReadShortData = new short[NumericOutputCount];
		}
		ResetResizedBools();
	}

	protected override void ResetToReadWriteData()
	{
		base.ResetToReadWriteData();
		_toWriteShortData = new short[NumericInputCount];
		_toReadShortData = new short[NumericOutputCount];
	}

	public override void ResetProperties()
	{
		base.ResetProperties();
		// Setting the backing fields skips the IPAddress and Port setters, which would otherwise
		// tear down the connection.
		_ipAddress = "127.0.0.1";
		_port = 502;
		SlaveID = 1;
		Linearize = false;
		ScaleFactor = 100f;
	}

	protected override void ConfigPointIOCountLimits()
	{
		base.ConfigPointIOCountLimits();
		minBitInputCount = 0;
		maxBitInputCount = 256;
		minBitOutputCount = 0;
		maxBitOutputCount = 256;
		minNumericInputCount = 0;
		maxNumericInputCount = 64;
		minNumericOutputCount = 0;
		maxNumericOutputCount = 64;
	}

	public override void ResetPointIOCount()
	{
		base.ResetPointIOCount();
		BitInputCount = 16;
		BitOutputCount = 16;
		NumericInputCount = 8;
		NumericOutputCount = 8;
	}

	public override void ResetPointIOOffset()
	{
		base.ResetPointIOOffset();
		BitInputOffset = 0;
		BitOutputOffset = 0;
		NumericInputOffset = 0;
		NumericOutputOffset = 0;
	}

	public override int ClampBitInputOffset(int value)
	{
		// Offsets are held to 0..65535 so that the ushort address casts in the read and write
		// methods do not wrap.
		return Mathf.Clamp(value, 0, 65535);
	}

	public override int ClampBitOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 65535);
	}

	public override int ClampNumericInputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 65535);
	}

	public override int ClampNumericOutputOffset(int value)
	{
		return Mathf.Clamp(value, 0, 65535);
	}

	public float ClampScale(float value)
	{
		return Mathf.Clamp(value, 0.001f, 10000f);
	}

	public int ClampPort(int value)
	{
		return Mathf.Clamp(value, 1, 65535);
	}

	public override void ToCommandLines(StringBuilder sb)
	{
		// Emits one assignment line per setting. The IP address is wrapped in r'...', while port,
		// slave ID and AutoConnect are written unquoted, AutoConnect as True or False.
		sb.AppendLine("drivers.modbustcp_client.ip_address = r'" + IPAddress + "'");
		sb.AppendLine(string.Format("drivers.modbustcp_client.port = {0}", Port));
		sb.AppendLine(string.Format("drivers.modbustcp_client.slave_id = {0}", SlaveID));
		sb.AppendLine(string.Format("drivers.modbustcp_client.auto_connect = {0}", AutoConnect));
	}
}
