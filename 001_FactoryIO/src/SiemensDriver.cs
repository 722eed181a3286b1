/*
 * Links simulation points to a Siemens PLC over TCP/IP through a ComDrvS7Helper. StartConnection
 * builds an IoSettings from the current offsets and counts and calls ConnectToPLC, which resizes
 * buffers and resolves the local adapter address. The base ConnectToPLC does not create comDrvS7,
 * so the connect branches act on it only when it is non-null. Once connected,
 * DoReadWriteOperations runs the exchange off the main thread: pending default writes, then bit
 * write, bit read, numeric write and numeric read. Any failure stops the connection and sets
 * HasError. On each progress report the worker moves bits between buffers and points, and numeric
 * conversion is left to subclasses. Offset and count changes are copied into ioSettings whenever
 * it exists.
 */
using System.Collections.Generic;
using Siemens_TCP;
using UnityEngine;
using System.ComponentModel;
using System;
using System.Text;

public abstract class SiemensDriver : BgWorkerServerClientDriver
{
    /// <summary>
    /// Size of the addressable area that the offset clamps below stay within.
    /// </summary>
    private const int MemorySizeInBytes = 16384; //16KB

    protected SiemensTarget target;
    protected ComDrvS7Helper comDrvS7;
    protected IoSettings ioSettings;

    private string _ipAddress = string.Empty;
    public string IPAddress
    {
        get
        {
            return _ipAddress;
        }
        set
        {
            // Assigning the same value does nothing. A real change disconnects if connected,
            // reloads the reconnect delay and sets _networkPropertiesChanged.
            if (_ipAddress == value) return;
            _ipAddress = value;
            if (Connected) OnDisable();
            ReloadReconnectTime();
            _networkPropertiesChanged = true;
        }
    }

    private string _networkAdapter = string.Empty;
    public string NetworkAdapter
    {
        get
        {
            return _networkAdapter;
        }
        set
        {
            if (_networkAdapter == value) return;
            _networkAdapter = value;
            if (Connected) OnDisable();
            ReloadReconnectTime();
            _networkPropertiesChanged = true;
        }
    }

    protected string proxyName;
    
    protected short[] toWriteShortData;
    protected short[] toReadShortData;

    /// <summary>
    /// Cleared just before ConnectToPLC. If an address or adapter setter sets it again during the
    /// attempt, the failure message for that attempt is suppressed.
    /// </summary>
    private bool _networkPropertiesChanged;

    protected FloatIO castedFloatIO;
    protected IntIO castedIntIO;

    private const int ConnectionAttemptsCountLimit = 100;

    public override bool IsServer { get { return false; } }

    /// <summary>
    /// Bit inputs go to the Inputs area unless a subclass switches them to VM. The other three area
    /// properties follow the same rule with their own flags.
    /// </summary>
    protected ComDrvS7Area DIArea
    {
        get
        {
            if (!DIUsesVariableMemory)
            {
                return ComDrvS7Area.Inputs;
            }
            return ComDrvS7Area.VM;
        }
    }
    protected ComDrvS7Area AIArea
    {
        get
        {
            if (!AIUsesVariableMemory)
            {
                return ComDrvS7Area.Inputs;
            }
            return ComDrvS7Area.VM;
        }
    }
    protected ComDrvS7Area DOArea
    {
        get
        {
            if (!DOUsesVariableMemory)
            {
                return ComDrvS7Area.Outputs;
            }
            return ComDrvS7Area.VM;
        }
    }
    protected ComDrvS7Area AOArea
    {
        get
        {
            if (!AOUsesVariableMemory)
            {
                return ComDrvS7Area.Outputs;
            }
            return ComDrvS7Area.VM;
        }
    }

    public virtual bool DIUsesVariableMemory { get { return false; } }
    public virtual bool AIUsesVariableMemory { get { return false; } }
    public virtual bool DOUsesVariableMemory { get { return false; } }
    public virtual bool AOUsesVariableMemory { get { return false; } }

    public virtual int DefaultDIOffset { get { return 0; } }
    /// <summary>
    /// Numeric areas start at 100 by default and bit areas at 0. Subclasses may override these
    /// values, and ResetPointIOOffset and the legacy offset shift both use them.
    /// </summary>
    public virtual int DefaultAIOffset { get { return 100; } }
    public virtual int DefaultDOOffset { get { return 0; } }
    public virtual int DefaultAOOffset { get { return 100; } }

    protected override void Awake()
    {
        base.Awake();
        EnableConnect = true;
        dontResizeToReadWriteValues = true;
        // Both fields already start empty, so these setter calls return at the equality check.
        // They neither disconnect nor set the change flag.
        IPAddress = string.Empty;
        NetworkAdapter = string.Empty;
    }

    protected override void DoReadWriteOperations()
    {
        try
        {
            // An offset above -1 is a pending request to zero the bit inputs at an earlier offset.
            // It is written first and then reset to -1, so it runs only once.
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
            // Each step throws on a failed driver call, which skips the remaining steps for this
            // cycle.
            WriteBitData();
            ReadBitData();
            WriteNumericData();
            ReadNumericData();
        }
        catch (Exception e)
        {
            LogFailedToReadWriteError(e.Message);
        }
    }

    protected virtual void WriteBitData()
    {
        // The write is skipped when there are no bit inputs. The bit read below is gated by the DO
        // count in ioSettings instead.
        if(ToWriteBitValues.Length > 0)
        {
            if (!comDrvS7.WriteDiscreteInputs(ioSettings, DIArea, ToWriteBitValues))
                throw new Exception(comDrvS7.GetComDrvS7ErrorString());
        }
    }

    protected virtual void ReadBitData()
    {
        if(ioSettings.DOCount > 0)
        {
            if (!comDrvS7.ReadDiscreteOutputs(ioSettings, DOArea, toReadBitValues))
                throw new Exception(comDrvS7.GetComDrvS7ErrorString());
        }
    }

    protected virtual void WriteNumericData()
    {
        if(toWriteShortData.Length > 0)
        {
            if (!comDrvS7.WriteAnalogInputs(ioSettings, AIArea, toWriteShortData))
                throw new Exception(comDrvS7.GetComDrvS7ErrorString());
        }
    }

    protected virtual void ReadNumericData()
    {
        if(ioSettings.AOCount > 0)
        {
            if (!comDrvS7.ReadAnalogOutputs(ioSettings, AOArea, toReadShortData))
                throw new Exception(comDrvS7.GetComDrvS7ErrorString());
        }
    }

    /// <summary>
    /// Shows the error, closes and disposes the driver connection, then marks the driver as failed.
    /// </summary>
    protected void LogFailedToReadWriteError(string error)
    {
        ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToReadWrite", error));
        StopConnection();
        HasError = true;
    }

    /// <summary>
    /// Copies bits between points and buffers, then calls the numeric hook, which does nothing in
    /// this class.
    /// </summary>
    protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        CacheBitData();
        CacheNumericData();
    }

    protected virtual void CacheBitData()
    {
        for (var i = 0; i < BitInputArray.Length; i++)
        {
            ToWriteBitValues[i] = BitInputArray[i] != null ? BitInputArray[i].Value : false;
        }
        for (var i = 0; i < BitOutputArray.Length; i++)
        {
            if (BitOutputArray[i] != null)
                BitOutputArray[i].Value = ToReadBitValues[i];
        }
    }

    protected virtual void CacheNumericData()
    {
        //use in subclass
    }

    public virtual string GetConnectionError(UInt16 error)
    {
        // The three listed codes share one localized message. Any other code is described by the
        // driver's own error string.
        if (error == 509 || error == 582 || error == 585)
            return Localization.Get("$DW_DRIVER_Message_FailedToConnect_Siemens_Common");
        else
            return comDrvS7.GetComDrvS7ErrorString();
    }

    protected override void StartConnection()
    {
        try
        {
            IsConnecting = true;
            var settings = new PlcConnectionSettings();
            ioSettings = new IoSettings();
            ioSettings.DIStartAddress = this.BitInputOffset;
            ioSettings.DOStartAddress = this.BitOutputOffset;
            ioSettings.DICount = this.BitInputCount;
            ioSettings.DOCount = this.BitOutputCount;
            ioSettings.AIStartAddress = this.NumericInputOffset;
            ioSettings.AOStartAddress = this.NumericOutputOffset;
            ioSettings.AICount = this.NumericInputCount;
            ioSettings.AOCount = this.NumericOutputCount;

            // Pushes the current output start addresses into the ioSettings built above.
            BitOutputOffsetChanged(this.BitInputOffset);
            NumericOutputOffsetChanged(this.NumericOutputOffset);
            _networkPropertiesChanged = false;
            Connected = ConnectToPLC(settings);
            // When the attempt fails and a driver object exists, the error is shown once per
            // cannotConnectMessageSent cycle and only if an address is set. The object is then
            // disposed. A failed attempt with no driver object takes the else branch and logs
            // nothing.
            if (!Connected && comDrvS7 != null)
            {

                if (!cannotConnectMessageSent && !string.IsNullOrEmpty(this.IPAddress) && !_networkPropertiesChanged)
                {
                    ShowMessage(GetConnectionError(comDrvS7.ComDrvS7Error));
                    cannotConnectMessageSent = true;
                }
                comDrvS7.Dispose();
                comDrvS7 = null;
                HasError = true;
            }
            else
            {
                if (comDrvS7 != null)
                {
                    switch (target)
                    {
                        case SiemensTarget.S7_300_400:
                            LogMessage(string.Format("connected with IP={0}, Slot={1}, Rack={2}", settings.IpAddress, settings.Slot, settings.Rack));
                            break;
                        // For LOGO targets the log line reports the default numeric offsets as VW
                        // addresses.
                        case SiemensTarget.LOGO:
                            //IP, AI->VW100, AQ->VW100
                            LogMessage(string.Format("connected with IP={0}, AI->VW{1}, AQ->VW{2}", settings.IpAddress, DefaultAIOffset, DefaultAOOffset));
                            break;
                        default:
                            LogMessage("connected with IP=" + settings.IpAddress);
                            break;
                    }
                }
            }
            IsConnecting = false;
        }
        catch (System.Net.NetworkInformation.NetworkInformationException ex)
        {
            AutoConnect = false;
            if (comDrvS7 != null)
            {
                comDrvS7.Dispose();
                comDrvS7 = null;
            }
            OnDisable();
            if (_connectionAttemptsCount < ConnectionAttemptsCountLimit)
            {
                _connectionAttemptsCount++; 
                tryToConnect = true;
            }
            else
            {
                _connectionAttemptsCount = 0;
                HasError = true;
                Connected = false;
                IsConnecting = false;
                if (!cannotConnectMessageSent && !string.IsNullOrEmpty(this.IPAddress) && !_networkPropertiesChanged)
                {
                    ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToConnect", "Still closing connection. Please wait a few moments before attempting to connect again."));
                    LogMessage(Localization.Format("$DW_DRIVER_Message_FailedToConnect", ex.Message)); 
                    cannotConnectMessageSent = true;
                }
            }
        }
        catch (Exception e)
        {
            AutoConnect = false;
            if (!cannotConnectMessageSent && !string.IsNullOrEmpty(this.IPAddress) && !_networkPropertiesChanged)
            {
                ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToConnect", e.Message));
                cannotConnectMessageSent = true;
            }
            if (comDrvS7 != null)
            {
                comDrvS7.Dispose();
                comDrvS7 = null;
            }
            HasError = true;
            Connected = false;
            IsConnecting = false;
        }
    }

    /// <summary>
    /// The base stop runs first. Then the driver connection is closed, and a close failure is only
    /// logged. The driver object is disposed and nulled in every case, so the next StartConnection
    /// starts fresh.
    /// </summary>
    protected override void StopConnection()
    {
        base.StopConnection();
        if (comDrvS7 != null)
        {
            if (!comDrvS7.CloseConnection())
                LogMessage("failed to close connection: " + comDrvS7.GetComDrvS7ErrorString());
            comDrvS7.Dispose();
            comDrvS7 = null;
        }
        Connected = false;
        IsConnecting = false;
    }

    /// <summary>
    /// Returns false when no PLC address is set, showing the prompt only once. Otherwise it resizes
    /// the buffers first, so their lengths match the counts copied into ioSettings. It then
    /// resolves the local adapter IP from the named adapter, or from the first active interface
    /// when none is named. It also returns false when no interface is active.
    /// </summary>
    protected virtual bool ConnectToPLC(PlcConnectionSettings settings)
    {
        if (string.IsNullOrEmpty(IPAddress))
        {
            if (!cannotConnectMessageSent)
            {
                ShowMessage(Localization.Get("$DW_DRIVER_Message_SetPLCAddress"));
                cannotConnectMessageSent = true;
            }
            return false;
        }
        CheckForResizes();
        settings.IpAddress = IPAddress;
        if (!string.IsNullOrEmpty(NetworkAdapter))
        {
            settings.IpAddressOfNetworkAdapter = NetworkadapterHelper.GetIpAddressOfNetworkAdapter(NetworkAdapter, IPAddress);
        }
        else
        {
            List<string> networkInterfaces = NetworkUtils.GetActiveInterfaceDescriptions();
            if (networkInterfaces.Count > 0)
            {
                settings.IpAddressOfNetworkAdapter = NetworkadapterHelper.GetIpAddressOfNetworkAdapter(networkInterfaces[0], IPAddress);
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same teardown as in S7PLCSIMDriverBase, but a failure to write defaults goes to LogMessage.
    /// </summary>
    protected override void RemoveDriver()
    {
        for (int i = 0; i < BitOutputArray.Length; i++)
        {
            ToReadBitValues[i] = false;
            if (BitOutputArray[i] != null)
                BitOutputArray[i].Value = ToReadBitValues[i];
        }
        for (int i = 0; i < NumericOutputArray.Length; i++)
        {
            ToReadNumericValues[i] = 0f;
            if (NumericOutputArray[i] != null)
            {
                switch (NumericOutputArray[i].Type)
                {
                    case PointIO.DataType.Float:
                        castedFloatIO = (FloatIO)NumericOutputArray[i];
                        castedFloatIO.Value = ToReadNumericValues[i];
                        break;
                    case PointIO.DataType.Int:
                        castedIntIO = (IntIO)NumericOutputArray[i];
                        castedIntIO.Value = (int)ToReadNumericValues[i];
                        break;
                }
            }
        }
        try
        {
            WriteDefaultBitValues(BitInputOffset);
            WriteDefaultNumericValues(NumericInputOffset);
        }
        catch (Exception e)
        {
            LogMessage("failed to read/write: " + e.Message);
        }
        base.RemoveDriver();
    }

    /// <summary>
    /// Writes an all-false array of BitInputCount bits at cachedOffset. DIStartAddress is swapped
    /// only for this call and then restored. The call's result is ignored, and nothing is written
    /// while disconnected.
    /// </summary>
    private void WriteDefaultBitValues(int cachedOffset)
    {
        if (Connected)
        {
            int prevOffset = ioSettings.DIStartAddress;
            ioSettings.DIStartAddress = cachedOffset;
            comDrvS7.WriteDiscreteInputs(ioSettings, DIArea, new bool[BitInputCount]);
            ioSettings.DIStartAddress = prevOffset;
        }
    }

    protected virtual void WriteDefaultNumericValues(int cachedOffset) { }
    
    public List<string> GetAllActiveNetworkAdapter()
    {
        return NetworkUtils.GetActiveInterfaceDescriptions();
    }

    #region PointIOMemoryArea limits

    /// <summary>
    /// Bit input offsets are clamped to 0 through 16384 minus twice NumericInputCount. With 8
    /// numeric inputs the highest offset is 16368. The bit output clamp uses NumericOutputCount in
    /// the same way.
    /// </summary>
    public override int ClampBitInputOffset(int value)
    {
        int limit = MemorySizeInBytes - (NumericInputCount * 2);
        return Mathf.Clamp(value, 0, limit);
    }

    public override int ClampBitOutputOffset(int value)
    {
        int limit = MemorySizeInBytes - (NumericOutputCount * 2);
        return Mathf.Clamp(value, 0, limit);
    }

    /// <summary>
    /// Each numeric value takes two bytes, so 64 inputs give a limit of 16256.
    /// </summary>
    public override int ClampNumericInputOffset(int value)
    {
        int limit = MemorySizeInBytes - (NumericInputCount * 2);
        return Mathf.Clamp(value, 0, limit);
    }

    public override int ClampNumericOutputOffset(int value)
    {
        int limit = MemorySizeInBytes - (NumericOutputCount * 2);
        return Mathf.Clamp(value, 0, limit);
    }

    protected override void BitInputOffsetChanged(int prevValue)
    {
        base.BitInputOffsetChanged(prevValue);
        // Before the first connection ioSettings is null, and StartConnection later takes the
        // offset from the property.
        if (ioSettings == null) return;
        ioSettings.DIStartAddress = bitInputOffset;
    }

    protected override void BitOutputOffsetChanged(int prevValue)
    {
        base.BitOutputOffsetChanged(prevValue);
        if (ioSettings == null) return;
        ioSettings.DOStartAddress = bitOutputOffset;
    }

    protected override void NumericInputOffsetChanged(int prevValue)
    {
        base.NumericInputOffsetChanged(prevValue);
        if (ioSettings == null) return;
        ioSettings.AIStartAddress = numericInputOffset;
    }

    protected override void NumericOutputOffsetChanged(int prevValue)
    {
        base.NumericOutputOffsetChanged(prevValue);
        if (ioSettings == null) return;
        ioSettings.AOStartAddress = numericOutputOffset;
    }

    #endregion 
    /// <summary>
    /// Each resize flag resizes its buffer and, if ioSettings exists, updates the matching count so
    /// reads and writes cover the new size.
    /// </summary>
    protected override void CheckForResizes()
    {
        if (bitInputResized)
        {
            ToWriteBitValues = DriverUtils.ResizeArray(ToWriteBitValues, BitInputCount);
            if (ioSettings != null) ioSettings.DICount = BitInputCount;
        }
        if (bitOutputResized)
        {
            ToReadBitValues = DriverUtils.ResizeArray(ToReadBitValues, BitOutputCount);
            if (ioSettings != null) ioSettings.DOCount = BitOutputCount;
        }
        if (numericInputResized)
        {
            ToWriteNumericValues = DriverUtils.ResizeArray(ToWriteNumericValues, NumericInputCount);
            ResizeNumericInputCachedData();
            if (ioSettings != null) ioSettings.AICount = NumericInputCount;
        }
        if (numericOutputResized)
        {
            ToReadNumericValues = DriverUtils.ResizeArray(ToReadNumericValues, NumericOutputCount);
            ResizeNumericOutputCachedData();
            if (ioSettings != null) ioSettings.AOCount = NumericOutputCount;
        }
        ResetResizedBools();
    }

    /// <summary>
    /// Replaces the buffer with a new zero-filled array rather than keeping its old values.
    /// Subclasses can override it to size their own cached data.
    /// </summary>
    protected virtual void ResizeNumericInputCachedData()
    {
        toWriteShortData = new Int16[NumericInputCount];
    }

    protected virtual void ResizeNumericOutputCachedData()
    {
        toReadShortData = new Int16[NumericOutputCount];
    }

    protected override void ResetToReadWriteData()
    {
        base.ResetToReadWriteData();
        ResizeNumericInputCachedData();
        ResizeNumericOutputCachedData();
    }

    /// <summary>
    /// The same 256 bit and 64 numeric limits as the PLCSIM driver, after which existing counts are
    /// checked against them.
    /// </summary>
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
        ValidatePointIOCounts();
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
        BitInputOffset = DefaultDIOffset;
        BitOutputOffset = DefaultDOOffset;
        NumericInputOffset = DefaultAIOffset;
        NumericOutputOffset = DefaultAOOffset;
    }

    #region Serialization

    /// <summary>
    /// Base data loads first. Saves older than 1.3.0 then have the subclass default offset added to
    /// their numeric offsets, so a saved 4 becomes 104 with the default of 100. Both offset
    /// attributes must then be present.
    /// </summary>
    protected override void DoDeserialization(System.Xml.XmlNode node, Version version)
    {
        base.DoDeserialization(node, version);
        System.Xml.XmlNode prop = node.SelectSingleNode("Properties");
        if (prop == null) return;
        if (version < new Version(1, 3, 0))
        {
            NumericInputOffset = int.Parse(prop.Attributes["NumericInputOffset"].Value) + DefaultAIOffset;
            NumericOutputOffset = int.Parse(prop.Attributes["NumericOutputOffset"].Value) + DefaultAOOffset;
        }
    }

    #endregion

    /// <summary>
    /// Counts consecutive NetworkInformationException retries in StartConnection.
    /// </summary>
    int _connectionAttemptsCount;

    public override void ToCommandLines(StringBuilder sb)
    {
        sb.AppendLine(string.Format("drivers.{0}.ip_address = r'{1}'", proxyName, IPAddress));
        sb.AppendLine(string.Format("drivers.{0}.network_adapter = r'{1}'", proxyName, NetworkAdapter));
        sb.AppendLine(string.Format("drivers.{0}.auto_connect = {1}", proxyName, AutoConnect.ToString()));
    }
}
