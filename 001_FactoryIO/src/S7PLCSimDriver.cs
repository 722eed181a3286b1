/*
 * Moves data between the simulation and a simulated S7 controller through one of three backends,
 * chosen by Type: an S7ProSim COM object, a PlcSimConnector, or an S7PLCSIMAdvancedClientV3
 * helper. Most overrides of the base driver (update, read/write cycle, start, stop, default
 * writes) test the three Type predicates and forward to the matching backend method. All backends
 * share the base's offsets, counts and read/write arrays. Each cycle they copy controller outputs
 * into the read arrays and push the write arrays to controller inputs. Start must succeed before a
 * cycle does any work. The V5 and PlcSimConnector stops write default inputs first unless told not
 * to. The point-io overrides clamp offsets and counts to an address limit that depends on the
 * backend.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using S7PROSIMLib;
using System.Text;
using FactoryIO.Scripting;
using Dorrerix.PLCSIMPlusConnector;

/// <summary>
/// Keeps one field per backend (_ps5, _psDorrerix, _advClient3), and each backend's update method
/// derives Connected from its own field.
/// </summary>
public class S7PLCSIMDriver : S7PLCSIMDriverBase
{
    /// <summary>
    /// ToCommandLines writes these numeric values as plc_type, so renumbering members changes that
    /// output. StartConnectionDorrerix maps five of them to PlcSimType and throws on the rest.
    /// </summary>
    public enum PLCType
    {
        S71200_V_14_19 = 0,
        S71500_V_14_19 = 1,
        S7300_V5 = 2,
        S71500_Advanced = 3,
        S71200 = 4,
        S71200_G2 = 5,
        S71500 = 6,
    }

    private PLCType _type;
    private FactoryIO.Scripting.App _app;
    /// <summary>
    /// True when the reported operating system string contains "64". It picks the 64 or 86 helper
    /// file name in StartConnectionS7PLCSimAdvancedV3.
    /// </summary>
    private bool _os64;

    /// <summary>
    /// _app and _os64 are set before base.Awake. The settings after it replace any value base.Awake
    /// gave those members.
    /// </summary>
    protected override void Awake()
    {
        // Needs an object tagged Scripting in the scene: FindWithTag returns null otherwise, and
        // the GetComponent call on it then throws.
        _app = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.App>();
        _os64 = SystemInfo.operatingSystem.Contains("64");

        base.Awake();

        // Written to _type directly instead of through Type, so no StopConnection runs during
        // Awake.
        _type = PLCType.S71200;
        EnableConnect = true;
        dontResizeToReadWriteValues = true;
        AutoConnect = false;
        UseWords = false;
        // Stored as a plain number; StartConnectionDorrerix multiplies it by 1000, so 45 is passed
        // as 45000.
        ConnectionTimeout = 45;
    }

    /// <summary>
    /// The three predicates are tested one after another, not as else-if, and when none is true no
    /// backend runs. The other dispatchers below follow the same pattern.
    /// </summary>
    protected override void UpdateIO()
    {
        if (Type.IsV5())
        {
            FixedUpdateV5();
        }
        if (Type.IsDorrerix())
        {
            FixedUpdateDorrerix();
        }
        if (Type.IsAdvanced())
        {
            FixedUpdateS7PLCSimAdvancedV3();
        }
    }

    protected override void DoReadWriteOperations()
    {
        if (Type.IsV5())
        {
            DoReadWriteOperationsV5();
        }
        if (Type.IsDorrerix())
        {
            DoReadWriteOperationsDorrerix();
        }
        if (Type.IsAdvanced())
        {
            DoReadWriteOperationsS7PLCSimAdvancedV3();
        }
    }

    protected override void StartConnection()
    {
        if (Type.IsV5())
        {
            StartConnectionV5();
        }
        if (Type.IsDorrerix())
        {
            StartConnectionDorrerix();
        }
        if (Type.IsAdvanced())
        {
            StartConnectionS7PLCSimAdvancedV3();
        }
    }

    protected override void StopConnection()
    {
        if (Type.IsV5())
        {
            StopConnectionV5();
        }
        if (Type.IsDorrerix())
        {
            StopConnectionDorrerix();
        }
        if (Type.IsAdvanced())
        {
            StopConnectionS7PLCSimAdvancedV3();
        }
    }

    protected override void WriteDefaultBitValues(int cachedOffset)
    {
        if (Type.IsV5())
        {
            WriteDefaultBitValuesV5(cachedOffset);
        }
        if (Type.IsDorrerix())
        {
            WriteDefaultBitValuesDorrerix(cachedOffset);
        }
        if (Type.IsAdvanced())
        {
            WriteDefaultValuesS7PLCSimAdvancedV3(cachedOffset);
        }
    }

    /// <summary>
    /// No Advanced branch: WriteDefaultValuesS7PLCSimAdvancedV3, reached through
    /// WriteDefaultBitValues, already sends zeroed arrays for both bits and numerics.
    /// </summary>
    protected override void WriteDefaultNumericValues(int cachedOffset)
    {
        if (Type.IsV5())
        {
            WriteDefaultNumericValuesV5(cachedOffset);
        }
        if (Type.IsDorrerix())
        {
            WriteDefaultNumericValuesDorrerix(cachedOffset);
        }
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        base.ToCommandLines(sb);
        // With proxyName "A" and Type S71200 this appends "drivers.A.plc_type = 4", the enum's
        // numeric value.
        sb.AppendLine(string.Format("drivers.{0}.plc_type = {1}", proxyName, ((int)Type).ToString()));
        sb.AppendLine(string.Format("drivers.{0}.connection_timeout = {1}", proxyName, (int)ConnectionTimeout));
    }
    
    #region properties
    public PLCType Type
    {
        get { return _type; }
        // StopConnection dispatches on Type, so it runs before _type changes in order to stop the
        // backend that is open now. Assigning first would call the new type's stop method instead.
        // Setting the same value does nothing.
        set
        {
            if (_type != value)
            {
                StopConnection();
                _type = value;
                ReloadReconnectTime();
            }
        }
    }

    #endregion

    /// <summary>
    /// COM object for the V5 backend; FixedUpdateV5 treats non-null as connected.
    /// </summary>
    S7ProSim _ps5;

    protected void FixedUpdateV5()
    {
        Connected = _ps5 != null;
        base.UpdateIO();
    }

    /// <summary>
    /// One cycle: flush pending default input writes, read output bits, write input bits, read
    /// output numerics, write input numerics, then poll the controller state now and then. Any
    /// exception in either block shows a message, stops the connection and sets HasError.
    /// </summary>
    protected void DoReadWriteOperationsV5()
    {
        try
        {
            if (_ps5 != null)
            {
                // NOTE: Check if information arrived by checking Input lock
                if (cachedBitInputOffset > -1)
                {
                    // NOTE: Default boolean input write, should work this time
                    WriteDefaultBitValuesV5(cachedBitInputOffset);
                    // Reset to -1 so the pending default write runs once; -1 means nothing is
                    // pending.
                    cachedBitInputOffset = -1;
                }

                if (cachedNumericInputOffset > -1)
                {
                    // NOTE: Default numeric input write, should work this time
                    WriteDefaultNumericValuesV5(cachedNumericInputOffset);
                    cachedNumericInputOffset = -1;
                }

                // read out bits
                for (int i = 0; i < BitOutputCount; i++)
                {
                    // Bit i maps to byte i/8, bit i%8 past the offset: with BitOutputOffset 0,
                    // i=11 reads byte 1, bit 3.
                    int byteRead = (i / 8);
                    int bitRead = (i % 8);

                    // outputValue goes to the COM call by ref; seeding it with false before each
                    // call gives it the bool type the cast below unboxes.
                    outputValue = false;
                    _ps5.ReadOutputPoint(byteRead + BitOutputOffset, bitRead, PointDataTypeConstants.S7BitPoint, ref outputValue);
                    ToReadBitValues[i] = (bool)outputValue;
                }

                // write bits
                for (int i = 0; i < BitInputCount; i++)
                {
                    int byteWrite = (i / 8);
                    int bitWrite = (i % 8);

                    inputValue = ToWriteBitValues[i];
                    _ps5.WriteInputPoint(byteWrite + BitInputOffset, bitWrite, ref inputValue);
                }

                // read out bytes
                for (int i = 0; i < NumericOutputCount; i++)
                {
                    // Values sit 2 bytes apart in word mode and 4 otherwise: with
                    // NumericOutputOffset 100 and dwords, i=2 reads at byte 108.
                    if (UseWords)
                    {
                        outputValue = new short();
                        _ps5.ReadOutputPoint((NumericOutputOffset + i * 2), 0, PointDataTypeConstants.S7WordPoint, ref outputValue);
                        toReadDwordData[i] = Convert.ToInt32(outputValue);
                    }
                    else
                    {
                        outputValue = new int();
                        _ps5.ReadOutputPoint((NumericOutputOffset + i * 4), 0, PointDataTypeConstants.S7DWordPoint, ref outputValue);
                        toReadDwordData[i] = Convert.ToInt32(outputValue);

                    }
                }

                // write bytes
                for (int i = 0; i < NumericInputCount; i++)
                {
                    if (UseWords)
                    {
                        // The cast to short keeps only the low 16 bits: 70000 is written as 4464.
                        inputValue = (short)toWriteDwordData[i];
                        _ps5.WriteInputPoint((NumericInputOffset + i * 2), 0, ref inputValue);
                    }
                    else
                    {
                        inputValue = toWriteDwordData[i];
                        _ps5.WriteInputPoint((NumericInputOffset + i * 4), 0, ref inputValue);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (_ps5 == null)
            {
                ShowMessage(Localization.Get("$DW_DRIVER_Message_LostConnectionWithS7PLCSIM"));
            }
            else
            {
                ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToReadWrite", ex.Message));
            }
            StopConnection();
            HasError = true;
        }

        try
        {
            // The state poll runs once the summed cycle durations exceed reconnectTime. With
            // cycles of 50 and reconnectTime 1000 it runs on the 21st cycle (1050), and then the
            // sum restarts at 0.
            checkConnectionElapsedTime += bgDoWorkLastCycleDuration;
            if (checkConnectionElapsedTime > reconnectTime)
            {
                if (CheckConnectionV5() == false)
                {
                    ShowMessage(Localization.Get("$DW_DRIVER_Message_LostConnectionWithS7PLCSIM"));
                    StopConnection();
                    HasError = true;
                }
                checkConnectionElapsedTime = 0;
            }
        }
        catch (Exception ex)
        {
            ShowMessage(Localization.Format("$DW_DRIVER_Message_LostConnection", ex.Message));
            StopConnection();
            HasError = true;
        }

    }

    int checkConnectionElapsedTime;

    /// <summary>
    /// Creates and connects a fresh S7ProSim, then confirms it with a state check. Every failure
    /// path shows the connect message once (guarded by cannotConnectMessageSent), sets HasError and
    /// stops without writing defaults.
    /// </summary>
    protected void StartConnectionV5()
    {
        IsConnecting = true;
        try
        {
            _ps5 = new S7ProSimClass();
            _ps5.Connect();
            _ps5.SetScanMode(ScanModeConstants.SyncWhenSetOrGet);

            if (!CheckConnectionV5())
            {
                if (cannotConnectMessageSent == false)
                {
                    ShowMessage(Localization.Get("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM5"));
                    cannotConnectMessageSent = true;
                }
                HasError = true;
                IsConnecting = false;
                StopConnectionV5(false);
            }
        }
        catch (COMException)
        {
            if (cannotConnectMessageSent == false)
            {
                ShowMessage(Localization.Get("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM5"));
                cannotConnectMessageSent = true;
            }
            HasError = true;
            IsConnecting = false;
            StopConnectionV5(false);
        }
        catch (Exception ex)
        {
            if (cannotConnectMessageSent == false)
            {
                ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToConnect", ex.Message));
                cannotConnectMessageSent = true;
            }
            HasError = true;
            IsConnecting = false;
            StopConnectionV5(false);
        }
        IsConnecting = false;
    }

    /// <summary>
    /// base.StopConnection runs even when _ps5 is null. Failure paths pass writeDefault false, so
    /// nothing is written over a connection that did not come up.
    /// </summary>
    protected void StopConnectionV5(bool writeDefault = true)
    {
        base.StopConnection();

        if (_ps5 == null) return;

        try
        {

            if (writeDefault)
            {
                WriteDefaultBitValuesV5(BitInputOffset);
                WriteDefaultNumericValuesV5(NumericInputOffset);
            }

            // Disconnect is called only when the state check succeeds. The normal path and the
            // exception path both drop the object and clear Connected.
            if (CheckConnectionV5())
                _ps5.Disconnect();

            _ps5 = null;
            Connected = false;
        }
        catch (Exception ex)
        {
            LogMessage("failed to disconnect: " + ex.Message);
            _ps5 = null;
            Connected = false;
        }
    }

    /// <summary>
    /// Writes false to each of the BitInputCount input bits from cachedOffset, with the cycle's
    /// byte/bit mapping. On error it stops with writeDefault false, which keeps StopConnectionV5
    /// from calling back into this method.
    /// </summary>
    protected void WriteDefaultBitValuesV5(int cachedOffset)
    {
        try
        {
            if (Connected)
            {
                for (int i = 0; i < BitInputCount; i++)
                {
                    int byteWrite = (i / 8);
                    int bitWrite = (i % 8);

                    inputValue = false;
                    _ps5.WriteInputPoint(byteWrite + cachedOffset, bitWrite, ref inputValue);
                }
            }
        }
        catch (Exception ex)
        {
            LogMessage("failed to read/write: " + ex.Message);
            StopConnectionV5(false);
            return;
        }
    }

    /// <summary>
    /// Writes 0 to NumericInputCount inputs spaced 4 bytes apart from cachedOffset, and only while
    /// Connected.
    /// </summary>
    protected void WriteDefaultNumericValuesV5(int cachedOffset)
    {
        try
        {
            if (Connected)
            {

                for (int i = 0; i < NumericInputCount; i++)
                {
                    inputValue = 0;
                    _ps5.WriteInputPoint(cachedOffset + i * 4, 0, ref inputValue);
                }
            }
        }
        catch (Exception ex)
        {
            LogMessage("failed to read/write: " + ex.Message);
            StopConnectionV5(false);
            return;
        }
    }

    /// <summary>
    /// Any exception from GetState, including a null _ps5, counts as not connected. Otherwise only
    /// RUN, RUN_P and STOP count as connected.
    /// </summary>
    private bool CheckConnectionV5()
    {
        string status = string.Empty;
        try
        {
            status = _ps5.GetState();
        }
        catch (Exception)
        {
            return false;
        }
        return status == "RUN" || status == "RUN_P" || status == "STOP";
    }

    #region DORRERIX

    /// <summary>
    /// Created once with the driver and reused for every connect and disconnect; its IsConnected is
    /// where Connected comes from for this backend.
    /// </summary>
    readonly PlcSimConnector _psDorrerix = new PlcSimConnector();

    /// <summary>
    /// Time.time of the next host process check; starting at 0 makes the first check run on the
    /// first connected update.
    /// </summary>
    private float _timeForNextProcessCheck;
    private const float ProcessCheckPeriod = 5f;

    protected void FixedUpdateDorrerix()
    {
        // Checks only while Connected, so after the process vanishes and the connection stops,
        // checking waits for the next connect.
        if (Connected && Time.time > _timeForNextProcessCheck)
        {
            // The process name depends on the type: S71500 uses the 64-bit VplcHost and the others
            // use the 32-bit host. This name must match the one used in StartConnectionDorrerix.
            if (ProcessUtils.GetPidsByName(_type == PLCType.S71500 ? "Siemens.Simatic.PlcSim.VplcHost64.exe" : "Siemens.Simatic.PlcSim.VplcHost.exe").Length == 0)
            {
                StopConnectionDorrerix();
            }
            else
            {
                _timeForNextProcessCheck = Time.time + ProcessCheckPeriod;
            }
        }

        Connected = _psDorrerix.IsConnected;
        base.UpdateIO();
    }

    /// <summary>
    /// Returns at once unless connected. Each of the four transfers checks its own result; a
    /// failure shows a message, stops with default writes and sets HasError, and the remaining
    /// transfers still run.
    /// </summary>
    protected void DoReadWriteOperationsDorrerix()
    {
        if (!_psDorrerix.IsConnected)
        {
            return;
        }

        // NOTE: Check if information arrived by checking Input lock
        if (cachedBitInputOffset > -1)
        {
            // NOTE: Default boolean input write, should work this time
            WriteDefaultBitValues(cachedBitInputOffset);
            cachedBitInputOffset = -1;
        }

        if (cachedNumericInputOffset > -1)
        {
            // NOTE: Default numeric input write, should work this time
            WriteDefaultNumericValues(cachedNumericInputOffset);
            cachedNumericInputOffset = -1;
        }

        byte[] buffer;
        int bufferSize;
        // Bytes per numeric value: 2 in word mode, 4 otherwise.
        int dataSize = UseWords ? 2 : 4;
        ConnectorResult result = ConnectorResult.Ok;

        // READ BIT
        bufferSize = BitOutputCount / 8;
        if ((BitOutputCount % 8) != 0)
            bufferSize++;
        result = _psDorrerix.ReadOutputBytes(BitOutputOffset, bufferSize, out buffer);
        CheckReadWriteResultDorrerix(result);
        if (result == ConnectorResult.Ok)
        {
            try
            {
                // BitArray built from bytes orders bits least significant first in each byte, so
                // ba[i] is byte i/8, bit i%8, as in the V5 mapping.
                BitArray ba = new BitArray(buffer);
                for (int i = 0; i < BitOutputCount; i++)
                    toReadBitValues[i] = ba[i];
            }
            catch (Exception ex)
            {
                LogMessage("failed to convert read boolean: " + ex.Message);
            }
        }

        // WRITE BIT
        bufferSize = BitInputCount / 8;
        if ((BitInputCount % 8) != 0)
            bufferSize++;
        buffer = new byte[bufferSize];
        try
        {
            // CopyTo packs the bools back into bytes in the same least-significant-first order. If
            // it throws, the message is logged and the write below still sends the buffer.
            new BitArray(toWriteBitValues).CopyTo(buffer, 0);
        }
        catch (Exception ex)
        {
            LogMessage("failed to convert write boolean: " + ex.Message);
        }
        result = _psDorrerix.WriteInputBytes(BitInputOffset, bufferSize, buffer);
        CheckReadWriteResultDorrerix(result);

        // READ NUMERIC
        bufferSize = NumericOutputCount * dataSize;
        // With 3 dwords this reads 12 bytes from NumericOutputOffset; in word mode, 6.
        result = _psDorrerix.ReadOutputBytes(NumericOutputOffset, bufferSize, out buffer);
        CheckReadWriteResultDorrerix(result);
        if (result == ConnectorResult.Ok)
        {
            try
            {
                S7BufferToInts(buffer, toReadDwordData, NumericOutputCount);
            }
            catch (Exception ex)
            {
                LogMessage("failed to convert read numeric: " + ex.Message);
            }
        }

        // WRITE NUMERIC
        bufferSize = NumericInputCount * dataSize;
        buffer = new byte[bufferSize];
        try
        {
            IntsToS7Buffer(toWriteDwordData, buffer, NumericInputCount);
        }
        catch (Exception ex)
        {
            LogMessage("failed to convert write numeric: " + ex.Message);
        }
        result = _psDorrerix.WriteInputBytes(NumericInputOffset, bufferSize, buffer);
        CheckReadWriteResultDorrerix(result);
    }

    /// <summary>
    /// Maps Type to the connector's PlcSimType and requires exactly one matching host process, then
    /// connects to that process id. Any other type throws and is only logged. Failures show one
    /// message (guarded by cannotConnectMessageSent), set HasError and stop without writing
    /// defaults.
    /// </summary>
    protected void StartConnectionDorrerix()
    {
        try
        {
            IsConnecting = true;
            ConnectorResult result = ConnectorResult.Ok;
            var dorrerixType = _type switch
            {
                PLCType.S71200_V_14_19 => PlcSimType.S71200,
                PLCType.S71200 => PlcSimType.S71200,
                PLCType.S71200_G2 => PlcSimType.S71200G2,
                PLCType.S71500_V_14_19 => PlcSimType.S71500,
                PLCType.S71500 => PlcSimType.S71500,
                _ => throw new Exception("unknown plc type")
            };
            // True for S71200, S71200_G2 and S71500; false for the two _V_14_19 types.
            bool isVplc2 = _type is PLCType.S71200 or PLCType.S71200_G2 or PLCType.S71500;
            int[] vplcPids = ProcessUtils.GetPidsByName(_type == PLCType.S71500 ? "Siemens.Simatic.PlcSim.VplcHost64.exe" : "Siemens.Simatic.PlcSim.VplcHost.exe");
            if (vplcPids.Length == 0)
            {
                result = ConnectorResult.PlcSimNotStarted;
            }
            else if (vplcPids.Length > 1)
            {
                result = ConnectorResult.MoreThanOneInstanceRunning;
            }
            else
            {
                // ConnectionTimeout is scaled by 1000 as uint, so the value 45 set in Awake is
                // passed as 45000.
                result = _psDorrerix.Connect(vplcPids[0], dorrerixType, isVplc2, 1000u * ConnectionTimeout);
            }
            if (result != ConnectorResult.Ok)
            {
                if (cannotConnectMessageSent == false)
                {
                    ShowMessage(GetErrorMessageDorrerix(result));
                    cannotConnectMessageSent = true;
                }
                HasError = true;
                IsConnecting = false;
                StopConnectionDorrerix(false);
            }

            // Checked apart from result, so a connector that returned Ok but is not connected is
            // also stopped.
            if (!_psDorrerix.IsConnected)
            {
                StopConnectionDorrerix(false);
            }

            Connected = _psDorrerix.IsConnected;

        }
        catch (Exception ex)
        {
            LogMessage("failed to connect: " + ex.Message);

        }
        IsConnecting = false;
    }

    /// <summary>
    /// base.StopConnection runs even when nothing is connected. Defaults are written before
    /// Disconnect while the connection is still open. If an exception is thrown, it is logged and
    /// Connected keeps its value.
    /// </summary>
    protected void StopConnectionDorrerix(bool writeDefault = true)
    {
        base.StopConnection();

        if (!_psDorrerix.IsConnected) return;

        try
        {
            if (writeDefault)
            {
                WriteDefaultBitValuesDorrerix(BitInputOffset);
                WriteDefaultNumericValuesDorrerix(NumericInputOffset);
            }
            _psDorrerix.Disconnect();
            Connected = false;
        }
        catch (Exception ex)
        {
            LogMessage("failed to disconnect: " + ex.Message);
        }
    }

    /// <summary>
    /// Sends a zero buffer of BitInputCount/8 bytes rounded up, clearing every input bit from
    /// cachedOffset: 12 bits send 2 zero bytes.
    /// </summary>
    protected void WriteDefaultBitValuesDorrerix(int cachedOffset)
    {
        if (Connected == false) return;

        int size = BitInputCount / 8;
        if ((BitInputCount % 8) != 0)
            size++;
        byte[] buffer = new byte[size];
        ConnectorResult result = _psDorrerix.WriteInputBytes(cachedOffset, size, buffer);
        if (result == ConnectorResult.Ok)
            return;

        ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToReadWrite", GetErrorMessageDorrerix(result)));
        StopConnectionDorrerix(false);
        HasError = true;
    }

    /// <summary>
    /// Encodes toWriteDwordData as NumericInputCount big-endian values and writes them from
    /// cachedOffset. A conversion error is logged and the buffer is sent as it stands.
    /// </summary>
    protected void WriteDefaultNumericValuesDorrerix(int cachedOffset)
    {
        if (Connected == false) return;

        int dataSize = UseWords ? 2 : 4;
        int size = NumericInputCount * dataSize;
        byte[] buffer = new byte[size];

        try
        {
            IntsToS7Buffer(toWriteDwordData, buffer, NumericInputCount);
        }
        catch (Exception ex)
        {
            LogMessage("failed to convert to write default numeric: " + ex.Message);
        }

        ConnectorResult result = _psDorrerix.WriteInputBytes(cachedOffset, size, buffer);
        if (result == ConnectorResult.Ok)
            return;

        ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToReadWrite", GetErrorMessageDorrerix(result)));
        StopConnectionDorrerix(false);
        HasError = true;
    }

    /// <summary>
    /// Ok and any result not listed map to an empty string, so the shown message then has no
    /// detail.
    /// </summary>
    string GetErrorMessageDorrerix(ConnectorResult result)
    {
        switch (result)
        {
            case ConnectorResult.Ok: return string.Empty;
            case ConnectorResult.PlcSimNotStarted: return Localization.Get("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM_DORRERIX_NotStarted");
            case ConnectorResult.MoreThanOneInstanceRunning: return Localization.Get("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM_DORRERIX_TooMany");
            case ConnectorResult.DontFindInput:
            case ConnectorResult.DontFindOutput:
            case ConnectorResult.DontFindInputAndOutput: return Localization.Get("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM_DORRERIX_CantFindIO");
            case ConnectorResult.NotConnected: return "Not Connected.";
            case ConnectorResult.AllocBufferError: return "Memory problem.";
            case ConnectorResult.MaxEaAddressError: return "Invalid address.";
            case ConnectorResult.PlcSimAccessError: return "File dorrerix.systemio.info not found.";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Ok is ignored. Any other result shows the mapped message, stops with default writes and sets
    /// HasError.
    /// </summary>
    void CheckReadWriteResultDorrerix(ConnectorResult result)
    {
        if (result == ConnectorResult.Ok)
            return;

        ShowMessage(Localization.Format("$DW_DRIVER_Message_FailedToReadWrite", GetErrorMessageDorrerix(result)));
        StopConnectionDorrerix();
        HasError = true;
    }

    /// <summary>
    /// Decodes big-endian controller values into ints. On little-endian machines it reverses the
    /// whole buffer in place, which flips both byte order and value order, so values are read from
    /// the front and stored from the back. Dwords 00 00 00 01 00 00 00 02 reverse to 02 00 00 00 01
    /// 00 00 00: i=0 reads 2 into values[1], and i=1 reads 1 into values[0].
    /// </summary>
    private void S7BufferToInts(byte[] buffer, int[] values, int count)
    {
        int dataSize = UseWords ? 2 : 4;
        // ToInt16 keeps the sign: FF FF becomes -1, not 65535.
        Func<byte[], int, int> converter = UseWords ? (b, i) => BitConverter.ToInt16(b, i) : BitConverter.ToInt32;
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(buffer);
            for (int i = 0; i < count; i++)
                values[count - 1 - i] = converter(buffer, i * dataSize);
        }
        else
        {
            for (int i = 0; i < count; i++)
                values[i] = converter(buffer, i * dataSize);
        }
    }

    /// <summary>
    /// Encodes each value big-endian into consecutive dataSize-byte slots. In word mode,
    /// GetBytes((short)258) is 02 01 on little-endian; reversed to 01 02, it is copied to bytes 2i
    /// and 2i+1.
    /// </summary>
    private void IntsToS7Buffer(int[] values, byte[] buffer, int count)
    {
        int dataSize = UseWords ? 2 : 4;
        Func<int, byte[]> converter = UseWords ? i => BitConverter.GetBytes((short)i): BitConverter.GetBytes;
        if (BitConverter.IsLittleEndian)
        {
            for (int i = 0; i < NumericInputCount; i++)
            {
                byte[] dataBytes = converter(values[i]);
                Array.Reverse(dataBytes);
                Buffer.BlockCopy(dataBytes, 0, buffer, i * dataSize, dataSize);
            }
        }
        else
        {
            for (int i = 0; i < NumericInputCount; i++)
                Buffer.BlockCopy(converter(values[i]), 0, buffer, i * dataSize, dataSize);
        }

    }

    #endregion

    #region S7-PLCSIM Advanced

    /// <summary>
    /// Upper byte-address bounds that MaxAddress picks between for the point-io clamps: the first
    /// for other types, the second for the PlcSimConnector types.
    /// </summary>
    private const int MaxAddressS7 = 16384;
    private const int MaxAddressPlusConnector = 64;

    /// <summary>
    /// Client for the Advanced backend, set to null after every stop or failure.
    /// FixedUpdateS7PLCSimAdvancedV3 counts it as connected only when non-null and connected.
    /// </summary>
    S7PLCSIMAdvancedClientV3 _advClient3;

    protected void FixedUpdateS7PLCSimAdvancedV3()
    {
        Connected = _advClient3 != null && _advClient3.Connected;
        base.UpdateIO();
    }

    protected void DoReadWriteOperationsS7PLCSimAdvancedV3()
    {
        // The cycle is skipped when there is no client or the client is not connected.
        if (_advClient3 == null || _advClient3.Connected == false)
        {
            return;
        }

        try
        {
            bool[] readBits;
            int[] readNumerics;

            // One call both sends the write arrays and returns the controller outputs for the
            // given offsets and counts.
            _advClient3.ReadWrite(
                UseWords,

                BitInputOffset,
                BitOutputOffset,
                BitOutputCount,

                NumericInputOffset,
                NumericOutputOffset,
                NumericOutputCount,

                toWriteBitValues,
                toWriteDwordData,

                out readBits,
                out readNumerics
            );

            // Copy read bits
            {
                // Copying only the shorter length keeps a null or differently sized result from
                // overrunning toReadBitValues.
                int minLen = Mathf.Min(readBits != null ? readBits.Length : 0,
                                       toReadBitValues != null ? toReadBitValues.Length : 0);
                for (int i = 0; i < minLen; i++)
                    toReadBitValues[i] = readBits[i];
            }

            // Copy read numerics
            {
                int minLen = Mathf.Min(readNumerics != null ? readNumerics.Length : 0,
                                       toReadDwordData != null ? toReadDwordData.Length : 0);
                for (int i = 0; i < minLen; i++)
                    toReadDwordData[i] = readNumerics[i];
            }
        }
        catch (Exception ex)
        {
            // On failure the client is disconnected best-effort, its processes ended with
            // TerminateAll and the field nulled, so later cycles return early until a new start.
            HasError = true;
            Connected = false;
            try
            {
                _advClient3.Disconnect();
            }
            catch
            {/*do nothing, has error already*/ }

            _advClient3.TerminateAll();
            _advClient3 = null;

            ShowMessage(ex.Message);
            LogMessage("failed to read/write: " + ex.Message);
        }
    }

    protected void StartConnectionS7PLCSimAdvancedV3()
    {
        IsConnecting = true;
        Connected = false;
        HasError = false;

        try
        {
            // A client still connected from earlier is disconnected before a new one replaces it.
            if (_advClient3 != null && _advClient3.Connected)
            {
                _advClient3.Disconnect();
            }

            string driverPath = $"{_app.ExternalDriversPath}/S7PLCSIMAdvanced/";
            string fileName = _os64 ? "s7plcsim-advanced64" : "s7plcsim-advanced86";
            _advClient3 = new S7PLCSIMAdvancedClientV3(driverPath, fileName);
            _advClient3.Connect(InstanceName);
            Connected = true;
        }
        catch (Exception ex)
        {
            try
            {
                // If construction threw, _advClient3 still holds the earlier client or null. Any
                // exception from Disconnect is swallowed, and ?. guards TerminateAll.
                _advClient3.Disconnect();
            }
            catch
            {/*do nothing, has error already*/ }

            _advClient3?.TerminateAll();
            _advClient3 = null;

            HasError = true;
            if (cannotConnectMessageSent == false)
            {
                ShowMessage(ex.Message);
                LogMessage("failed to connect: " + ex.Message);
                cannotConnectMessageSent = true;
            }
        }
        IsConnecting = false;
    }

    /// <summary>
    /// Calls TerminateAll even when Disconnect failed, then nulls the client so
    /// FixedUpdateS7PLCSimAdvancedV3 reports not connected.
    /// </summary>
    protected void StopConnectionS7PLCSimAdvancedV3(bool writeDefault = true)
    {
        base.StopConnection();

        if (_advClient3 == null) return;

        try
        {
            _advClient3.Disconnect();
        }
        catch (Exception ex)
        {
            LogMessage("failed to disconnect: " + ex.Message);
        }

        _advClient3.TerminateAll();
        _advClient3 = null;

        Connected = false;
    }

    /// <summary>
    /// Sends all-false bits and all-zero numerics, sized to the write arrays, in one ReadWrite call
    /// and ignores what comes back. It then clears the local read arrays so the simulation also
    /// sees zeros. A failure tears the client down as the cycle does.
    /// </summary>
    protected void WriteDefaultValuesS7PLCSimAdvancedV3(int cachedOffset)
    {
        if (Connected == false)
            return;

        try
        {

            bool[] tmpWriteBits = new bool[toWriteBitValues.Length];
            int[] tmpWriteInt = new int[toWriteDwordData.Length];

            _advClient3.ReadWrite(
                UseWords,

                BitInputOffset,
                BitOutputOffset,
                BitInputCount,

                NumericInputOffset,
                NumericOutputOffset,
                NumericInputCount,

                tmpWriteBits,
                tmpWriteInt,

                out bool[] readBits,
                out int[] readInts
            );

            // Clear toReadBitValues
            {
                int len = toReadBitValues != null ? toReadBitValues.Length : 0;
                for (int i = 0; i < len; i++)
                    toReadBitValues[i] = false;
            }

            // Clear toReadDwordData
            {
                int len = toReadDwordData != null ? toReadDwordData.Length : 0;
                for (int i = 0; i < len; i++)
                    toReadDwordData[i] = 0;
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            Connected = false;
            try
            {
                _advClient3.Disconnect();
            }
            catch
            {/*do nothing, has error already*/ }

            _advClient3.TerminateAll();
            _advClient3 = null;

            ShowMessage(ex.Message);
            LogMessage("failed to connect: " + ex.Message);
        }
    }
    #endregion

    #region point io

    /// <summary>
    /// Offsets return to the defaults of the current Type: bits at 0, numerics at 30 for the
    /// PlcSimConnector types and 100 otherwise.
    /// </summary>
    public override void ResetPointIOOffset()
    {
        base.ResetPointIOOffset();

        BitInputOffset = DefaultDIOffset;
        BitOutputOffset = DefaultDOOffset;
        NumericInputOffset = DefaultAIOffset;
        NumericOutputOffset = DefaultAOOffset;
    }

    /// <summary>
    /// The largest count is the bits left between the offset and MaxAddress, capped by
    /// maxBitInputCount but never below minBitInputCount. With MaxAddress 64 and offset 60,
    /// (64-60)*8 = 32 bits fit.
    /// </summary>
    public override int ClampBitInputCount(int value)
    {
        int max = Mathf.Max(minBitInputCount, Mathf.Min(maxBitInputCount, (MaxAddress - BitInputOffset) * 8));
        return Mathf.Clamp(value, minBitInputCount, max);
    }

    public override int ClampBitOutputCount(int value)
    {
        int max = Mathf.Max(minBitOutputCount, Mathf.Min(maxBitOutputCount, (MaxAddress - BitOutputOffset) * 8));
        return Mathf.Clamp(value, minBitOutputCount, max);
    }

    /// <summary>
    /// Space is divided by the value size: with MaxAddress 64, offset 30 and dwords, (64-30)/4 = 8
    /// values fit, as integer division drops the 2 spare bytes.
    /// </summary>
    public override int ClampNumericInputCount(int value)
    {
        int numericPacketSize = UseWords ? 2 : 4;
        int max = Mathf.Max(minNumericInputCount, Mathf.Min(maxNumericInputCount, (MaxAddress - NumericInputOffset) / numericPacketSize));
        return Mathf.Clamp(value, minNumericInputCount, max);
    }

    public override int ClampNumericOutputCount(int value)
    {
        int numericPacketSize = UseWords ? 2 : 4;
        int max = Mathf.Max(minNumericOutputCount, Mathf.Min(maxNumericOutputCount, (MaxAddress - NumericOutputOffset) / numericPacketSize));
        return Mathf.Clamp(value, minNumericOutputCount, max);
    }

    /// <summary>
    /// With BitInputCount 100, 100/8 = 12 bytes are reserved, so under MaxAddress 16384 the offset
    /// may reach 16372.
    /// </summary>
    public override int ClampBitInputOffset(int value)
    {
        int max = Mathf.Max(0, MaxAddress - BitInputCount / 8);
        return Mathf.Clamp(value, 0, max);
    }

    public override int ClampBitOutputOffset(int value)
    {
        int max = Mathf.Max(0, MaxAddress - BitOutputCount / 8);
        return Mathf.Clamp(value, 0, max);
    }

    /// <summary>
    /// With words and 10 inputs, 20 bytes are reserved, so under MaxAddress 64 the offset may reach
    /// 44. Count and offset clamps each read the other's current value.
    /// </summary>
    public override int ClampNumericInputOffset(int value)
    {
        int numericPacketSize = UseWords ? 2 : 4;
        int max = Mathf.Max(0, MaxAddress - NumericInputCount * numericPacketSize);
        return Mathf.Clamp(value, 0, max);
    }

    public override int ClampNumericOutputOffset(int value)
    {
        int numericPacketSize = UseWords ? 2 : 4;
        int max = Mathf.Max(0, MaxAddress - NumericOutputCount * numericPacketSize);
        return Mathf.Clamp(value, 0, max);
    }

    /// <summary>
    /// True for the types Type.IsDorrerix accepts; it switches MaxAddress and the numeric default
    /// offsets.
    /// </summary>
    bool IsUsingPlusConnector => Type.IsDorrerix();

    int MaxAddress => IsUsingPlusConnector ? MaxAddressPlusConnector : MaxAddressS7;

    public int DefaultDIOffset => 0;

    public int DefaultDOOffset => 0;

    public int DefaultAIOffset => IsUsingPlusConnector ? 30 : 100;

    public int DefaultAOOffset => IsUsingPlusConnector ? 30 : 100;

    #endregion

    #region DorrerixPlcSim

    /// <summary>
    /// Stored as uint; ToCommandLines writes it as int, and StartConnectionDorrerix multiplies it
    /// by 1000.
    /// </summary>
    public uint ConnectionTimeout { get; set; }

    #endregion
}
