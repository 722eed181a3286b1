/*
 * Exposes scene I/O points as a Modbus TCP slave with one datastore for the configured slave ID,
 * listening on a chosen network adapter and port. On each cycle, DoReadWriteOperations writes the
 * staged input values into coils or discrete inputs and holding or input registers. It then reads
 * the other side back into staging arrays. BgWorker_ProgressChanged moves values between those
 * arrays and the scene points, scaling or linearizing float points into signed 16-bit registers.
 * When the write target is switched between coils and discrete inputs, or between holding and
 * input registers, the old offset and target are kept so that the next cycle zeroes the range
 * written before. Settings are stored as XML attributes and emitted as command lines.
 */
using Modbus;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using UnityEngine;

public sealed class ModbusTCPServerDriver : BgWorkerServerClientDriver
{
    /// <summary>
    /// Null whenever the server is not listening; UpdateIO derives Started from it.
    /// </summary>
    private ModbusSlaveTCP _slave = null;
    private int _port;
    /// <summary>
    /// Kept inside 0.001 to 10000 by ClampScale.
    /// </summary>
    private float _scaleFactor;
    private string _networkAdapter;
    private byte _slaveID;
    private bool _toWriteCoils;
    private bool _toWriteHoldingRegisters;

    private FloatIO _castedFloatIO;
    private IntIO _castedIntIO;

    /// <summary>
    /// Signed 16-bit copies of numeric inputs, filled in BgWorker_ProgressChanged and written to
    /// the datastore by Write.
    /// </summary>
    private short[] _toWriteShortData;
    /// <summary>
    /// Raw registers filled by Read and converted to point values in BgWorker_ProgressChanged.
    /// </summary>
    private short[] _toReadShortData;

    /// <summary>
    /// Write targets that were in effect when the pending clear was recorded; they tell the clear
    /// which area to zero.
    /// </summary>
    private bool _cachedToWriteCoils;
    private bool _cachedToWriteHoldingRegisters;

    #region Properties

    public bool Linearize { get; set; }

    public float ScaleFactor
    {
        get => _scaleFactor;
        set => _scaleFactor = ClampScale(value);
    }

    public int Port
    {
        get => _port;
        set
        {
            // Compared before clamping, so a value that clamps to the current port still disables
            // and reloads.
            if (_port == value) return;

            _port = ClampPort(value);
            // Unlike SlaveID, a port change calls OnDisable even when the server is not started.
            OnDisable();
            ReloadReconnectTime();
        }
    }

    public string NetworkAdapter
    {
        get => _networkAdapter;
        set
        {
            if (_networkAdapter == value) return;

            _networkAdapter = value;

            var adapter = NetworkUtils.GetInterface(NetworkAdapter);
            // LocalIP is updated only when the adapter is found and yields an address; otherwise
            // it keeps its previous value.
            if (adapter != null && NetworkUtils.GetInterfaceAddress(adapter, out IPAddress a))
                LocalIP = a.ToString();

            if (Started) OnDisable();
            ReloadReconnectTime();
        }
    }

    public byte SlaveID
    {
        get => _slaveID;
        set
        {
            if (_slaveID == value) return;

            _slaveID = value;

            if (Started)
            {
                OnDisable();
                ReloadReconnectTime();
            }
        }
    }

    public bool ToReadInputDiscretes { get; set; }

    public bool ToWriteCoils
    {
        get => _toWriteCoils;
        set
        {
            if (value == _toWriteCoils) return;

            // Records the current offset as a pending clear; the next DoReadWriteOperations zeroes
            // that range in the previous area.
            cachedBitInputOffset = bitInputOffset;

            _toWriteCoils = value;
        }
    }

    public bool ToReadInputRegisters { get; set; }

    public bool ToWriteHoldingRegisters
    {
        get => _toWriteHoldingRegisters;
        set
        {
            if (value == _toWriteHoldingRegisters) return;

            // Same pending-clear mechanism as ToWriteCoils, for the numeric write area.
            cachedNumericInputOffset = numericInputOffset;

            _toWriteHoldingRegisters = value;
        }
    }

    #endregion

    public override string DriverName { get { return "ModbusTCPServer"; } }

    public override bool IsServer { get { return true; } }

    protected override void Awake()
    {
        base.Awake();
        EnableConnect = true;
        dontResizeToReadWriteValues = true;
        // The field starts out null, so this assignment passes the equality check and runs the
        // setter.
        NetworkAdapter = string.Empty;
    }

    protected override void UpdateIO()
    {
        // Started is refreshed from _slave before the base update uses it.
        Started = _slave != null;
        base.UpdateIO();
    }

    protected override bool CheckLicenseUnlocked() { return _license.ModbusTCPServerDriverUnlocked; }

    protected override void DoReadWriteOperations()
    {
        try
        {
            // A value above -1 marks a pending clear; the previous target is used, then the cached
            // target is synced with the current flag.
            if (cachedBitInputOffset > -1)
            {
                WriteDefaultBitValues(cachedBitInputOffset, _cachedToWriteCoils);

                cachedBitInputOffset = -1;
                _cachedToWriteCoils = ToWriteCoils;
            }

            if (cachedNumericInputOffset > -1)
            {
                WriteDefaultNumericValues(cachedNumericInputOffset, _cachedToWriteHoldingRegisters);

                cachedNumericInputOffset = -1;
                _cachedToWriteHoldingRegisters = ToWriteHoldingRegisters;
            }

            // Write runs before Read, so a value written this cycle can be read back in the same
            // cycle when both ranges overlap.
            Write();
            Read();
        }
        catch (Exception ex)
        {
            DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), string.Format(Localization.Get("$DW_DRIVER_Message_FailedToReadWrite"), ex.Message), true);

            // Any datastore error stops the server and flags the driver instead of letting the
            // exception escape.
            StopConnection();

            HasError = true;
        }
    }

    protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        for (int i = 0; i < BitInputArray.Length; i++)
        {
            // A missing input point is written as false.
            ToWriteBitValues[i] = BitInputArray[i] != null && BitInputArray[i].Value;
        }

        for (int i = 0; i < BitOutputArray.Length; i++)
        {
            if (BitOutputArray[i] != null)
                BitOutputArray[i].Value = ToReadBitValues[i];
        }

        for (int i = 0; i < NumericInputArray.Length; i++)
        {
            if (NumericInputArray[i] != null)
            {
                switch (NumericInputArray[i].Type)
                {
                    case PointIO.DataType.Float:
                        _castedFloatIO = (FloatIO)NumericInputArray[i];
                        // With Linearize, value times scale is mapped from the point's range onto
                        // -32768..32767; without it, value 1.5 with scale 100 gives 150.
                        if (Linearize)
                            ToWriteNumericValues[i] = DriverUtils.Linear(_castedFloatIO.Value * ScaleFactor, _castedFloatIO.MinValue,
                                _castedFloatIO.MaxValue, Int16.MinValue, Int16.MaxValue);
                        else
                            ToWriteNumericValues[i] = (_castedFloatIO.Value * ScaleFactor);
                        break;
                    case PointIO.DataType.Int:
                        _castedIntIO = (IntIO)NumericInputArray[i];
                        ToWriteNumericValues[i] = _castedIntIO.Value;
                        break;
                }
            }
            else
                ToWriteNumericValues[i] = 0.0F;

            // Truncating cast: 150.7 becomes 150.
            _toWriteShortData[i] = (Int16)ToWriteNumericValues[i];
        }

        for (int i = 0; i < NumericOutputArray.Length; i++)
        {
            ToReadNumericValues[i] = _toReadShortData[i];

            if(NumericOutputArray[i] != null)
                switch (NumericOutputArray[i].Type)
                {
                    case PointIO.DataType.Float:
                        _castedFloatIO = (FloatIO)NumericOutputArray[i];
                        // The reverse of the input path: with scale 100, a raw register of 250
                        // gives 2.5 without Linearize; with it, the raw value is first mapped onto
                        // the point's range and then divided by the scale.
                        if (Linearize)
                            _castedFloatIO.Value = DriverUtils.Linear(ToReadNumericValues[i], Int16.MinValue, Int16.MaxValue,
                                _castedFloatIO.MinValue, _castedFloatIO.MaxValue) / ScaleFactor;
                        else
                            _castedFloatIO.Value = ToReadNumericValues[i] / ScaleFactor;
                        break;
                    case PointIO.DataType.Int:
                        _castedIntIO = (IntIO)NumericOutputArray[i];
                        _castedIntIO.Value = (int)ToReadNumericValues[i];
                        break;
                }
        }
    }

    private void Read()
    {
        // Datastore address is the point index plus the output offset; e.g. with offset 100, point
        // 3 reads address 103.
        for (int i = 0; i < BitOutputCount; i++)
        {
            if (ToReadInputDiscretes)
                ToReadBitValues[i] = ReadInputDiscrete(i + BitOutputOffset);
            else
                ToReadBitValues[i] = ReadCoil(i + BitOutputOffset);
        }

        for (int i = 0; i < NumericOutputCount; i++)
        {
            if (ToReadInputRegisters)
                _toReadShortData[i] = ReadInputRegister(i + NumericOutputOffset);
            else
                _toReadShortData[i] = ReadHoldingRegister(i + NumericOutputOffset);
        }
    }

    private void Write()
    {
        // Inputs are written at the point index plus the input offset, into coils or discrete
        // inputs depending on ToWriteCoils.
        for (int i = 0; i < BitInputCount; i++)
        {
            if (ToWriteCoils)
                WriteCoil(i + BitInputOffset, ToWriteBitValues[i]);
            else
                WriteInputDiscrete(i + BitInputOffset, ToWriteBitValues[i]);
        }

        for (int i = 0; i < NumericInputCount; i++)
        {
            if (ToWriteHoldingRegisters)
                WriteHoldingRegister(i + NumericInputOffset, _toWriteShortData[i]);
            else
                WriteInputRegister(i + NumericInputOffset, _toWriteShortData[i]);
        }
    }

    protected override void StartConnection()
    {
        try
        {
            // A single datastore holds the configured slave ID; every accessor below uses index 0.
            var ds = new Datastore[]
            {
                new Datastore(SlaveID)
            };

            var adapter = NetworkUtils.GetInterface(NetworkAdapter);
            // With a usable adapter address, the listener binds to it; otherwise the slave is
            // created with the port only.
            if (adapter != null && NetworkUtils.GetInterfaceAddress(adapter, out IPAddress selectedIp))
            {
                _slave = new ModbusSlaveTCP(ds, selectedIp, _port);
                LocalIP = selectedIp.ToString();
            }
            else
            {
                _slave = new ModbusSlaveTCP(ds, _port);
            }

            _slave.StartListen();

            LogMessage($"Started at '{LocalIP}:{_port}'. Waiting for a client connection...");

            // Reset so that a later failure shows its message again.
            cannotConnectMessageSent = false;
        }
        catch (Exception e)
        {
            // The failure message is shown only once until a start succeeds.
            if (!cannotConnectMessageSent)
            {
                ShowMessage(Localization.Format((Localization.Get("$DW_DRIVER_Message_FailedToStart")), e.Message));
                cannotConnectMessageSent = true;
            }

            // Auto-connect is turned off after a failed start.
            AutoConnect = false;
            HasError = true;
            _slave = null;
        }
    }

    protected override void StopConnection()
    {
        // The base stop runs before the listener is stopped.
        base.StopConnection();

        try
        {
            if (_slave != null)
            {
                _slave.StopListen();
                _slave = null;

                LogMessage("Stopped.");
            }
        }
        catch (Exception e)
        {
            LogMessage("Failed to stop: " + e.Message);
        }
    }

    protected override void RemoveDriver()
    {
        // Scene outputs are zeroed so nothing keeps the last value read from clients once the
        // driver is removed.
        for (int i = 0; i < BitOutputArray.Length; i++)
        {
            ToReadBitValues[i] = false;
            if (BitOutputArray[i] != null)
                BitOutputArray[i].Value = ToReadBitValues[i];
        }

        for (int i = 0; i < NumericOutputArray.Length; i++)
        {
            ToReadNumericValues[i] = 0.0F;

            if (NumericOutputArray[i] != null)
                switch (NumericOutputArray[i].Type)
                {
                    case PointIO.DataType.Float:
                        _castedFloatIO = (FloatIO)NumericOutputArray[i];
                        _castedFloatIO.Value = ToReadNumericValues[i];
                        break;
                    case PointIO.DataType.Int:
                        _castedIntIO = (IntIO)NumericOutputArray[i];
                        _castedIntIO.Value = (int)ToReadNumericValues[i];
                        break;
                }
        }

        try
        {
            // Zeroes the range currently written by inputs; skipped inside the helpers when not
            // started.
            WriteDefaultBitValues(bitInputOffset, ToWriteCoils);
            WriteDefaultNumericValues(numericInputOffset, ToWriteHoldingRegisters);
        }
        catch (Exception e)
        {
            LogMessage("Failed to read/write: " + e.Message);
        }

        base.RemoveDriver();
    }

    private void WriteDefaultBitValues(int cachedOffset, bool cachedWriteCoils)
    {
        // Returns when not started; Started is set only while _slave exists.
        if (!Started) return;

        for (int i = 0; i < BitInputCount; i++)
        {
            if (cachedWriteCoils)
                WriteCoil(i + cachedOffset, false);
            else
                WriteInputDiscrete(i + cachedOffset, false);
        }
    }

    private void WriteDefaultNumericValues(int cachedOffset, bool cachedWriteHoldingRegisters)
    {
        if (!Started) return;

        for (int i = 0; i < NumericInputCount; i++)
        {
            if (cachedWriteHoldingRegisters)
                WriteHoldingRegister(i + cachedOffset, 0);
            else
                WriteInputRegister(i + cachedOffset, 0);
        }
    }

    private bool ReadCoil(int address)
    {
        return _slave.ModbusDB[0].Coils[address];
    }

    private bool ReadInputDiscrete(int address)
    {
        return _slave.ModbusDB[0].DiscreteInputs[address];
    }

    private void WriteInputDiscrete(int address, bool value)
    {
        _slave.ModbusDB[0].DiscreteInputs[address] = value;
    }

    private void WriteCoil(int address, bool value)
    {
        _slave.ModbusDB[0].Coils[address] = value;
    }

    private Int16 ReadHoldingRegister(int address)
    {
        // Registers are stored unsigned; the cast reinterprets them, so 65535 reads as -1.
        return (Int16)_slave.ModbusDB[0].HoldingRegisters[address];
    }

    private Int16 ReadInputRegister(int address)
    {
        return (Int16)_slave.ModbusDB[0].InputRegisters[address];
    }

    private void WriteInputRegister(int address, Int16 value)
    {
        // The reverse cast stores -1 as 65535.
        _slave.ModbusDB[0].InputRegisters[address] = (UInt16)value;
    }

    private void WriteHoldingRegister(int address, Int16 value)
    {
        _slave.ModbusDB[0].HoldingRegisters[address] = (UInt16)value;
    }

    protected override bool ShouldReconnect()
    {
        // Reconnect is requested whenever the server is not started.
        return !Started;
    }

    #region Serialization

    protected override void DoSerialization(XmlWriter writer)
    {
        base.DoSerialization(writer);
        writer.WriteStartElement("Properties");
        writer.WriteAttributeString("ReadInputDiscretes", ToReadInputDiscretes.ToString());
        writer.WriteAttributeString("WriteCoils", ToWriteCoils.ToString());
        writer.WriteAttributeString("ReadInputRegisters", ToReadInputRegisters.ToString());
        writer.WriteAttributeString("WriteHoldingRegisters", ToWriteHoldingRegisters.ToString());
        // Written with the invariant culture so the decimal separator is always a dot.
        writer.WriteAttributeString("ScaleFactor", ScaleFactor.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    protected override void DoDeserialization(XmlNode node, Version version)
    {
        base.DoDeserialization(node, version);

        var propertiesNode = node.SelectSingleNode("Properties");

        if (propertiesNode == null) return;

        var attributes = propertiesNode.Attributes;

        // Files with a version below 2.0.48 keep the current read and write flags.
        if (version >= new Version(2, 0, 48))
        {
            var val = false;

            if (attributes["ReadInputDiscretes"] != null && Boolean.TryParse(attributes["ReadInputDiscretes"].Value, out val))
                ToReadInputDiscretes = val;

            // Going through the setters, a changed write flag also queues a clear of the current
            // range.
            if (attributes["WriteCoils"] != null && Boolean.TryParse(attributes["WriteCoils"].Value, out val))
                ToWriteCoils = val;

            if (attributes["ReadInputRegisters"] != null && Boolean.TryParse(attributes["ReadInputRegisters"].Value, out val))
                ToReadInputRegisters = val;

            if (attributes["WriteHoldingRegisters"] != null && Boolean.TryParse(attributes["WriteHoldingRegisters"].Value, out val))
                ToWriteHoldingRegisters = val;
        }

        // Parsing tries the invariant culture that the writer uses, then the current culture of
        // files written before.
        var valFloat = 100F;

        if (attributes["ScaleFactor"] != null && (float.TryParse(attributes["ScaleFactor"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat) || float.TryParse(attributes["ScaleFactor"].Value, out valFloat)))
            ScaleFactor = valFloat;
    }
    #endregion

    protected override void CheckForResizes()
    {
        if (bitInputResized)
            ToWriteBitValues = DriverUtils.ResizeArray(ToWriteBitValues, BitInputCount);

        if (bitOutputResized)
            ToReadBitValues = DriverUtils.ResizeArray(ToReadBitValues, BitOutputCount);

        if (numericInputResized)
        {
            ToWriteNumericValues = DriverUtils.ResizeArray(ToWriteNumericValues, NumericInputCount);
            // The short buffers are recreated zero-filled at the new size instead of resized.
            _toWriteShortData = new short[NumericInputCount];
        }

        if (numericOutputResized)
        {
            ToReadNumericValues = DriverUtils.ResizeArray(ToReadNumericValues, NumericOutputCount);
            _toReadShortData = new short[NumericOutputCount];
        }

        // Flags are reset last so each resize is handled once.
        ResetResizedBools();
    }

    protected override void ResetToReadWriteData()
    {
        base.ResetToReadWriteData();

        _toWriteShortData = new Int16[NumericInputCount];
        _toReadShortData = new Int16[NumericOutputCount];
    }

    public override void ResetProperties()
    {
        base.ResetProperties();
        AutoConnect = true;
        // Set on the field, so the Port setter's disable and reload do not run here; SlaveID below
        // goes through its setter.
        _port = 502;
        Linearize = false;
        SlaveID = 1;
        ScaleFactor = 100F;
    }

    protected override void ConfigPointIOCountLimits()
    {
        base.ConfigPointIOCountLimits();

        // At most 256 bit points and 64 numeric points in each direction.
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
        // Offsets stay within the 16-bit Modbus address range, 0 to 65535.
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
        return Mathf.Clamp(value, 0.001F, 10000F);
    }

    /// <summary>
    /// Port 0 is excluded; the range is 1 to 65535.
    /// </summary>
    public int ClampPort(int value)
    {
        return Mathf.Clamp(value, 1, 65535);
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        sb.AppendLine($"drivers.modbustcp_server.port = {Port}");
        // The adapter name is wrapped as r'…' with no escaping of its characters.
        sb.AppendLine("drivers.modbustcp_server.network_adapter = r'" + NetworkAdapter + "'");
        sb.AppendLine($"drivers.modbustcp_server.slave_id = {SlaveID}");
        sb.AppendLine($"drivers.modbustcp_server.auto_connect = {AutoConnect}");
    }
}
