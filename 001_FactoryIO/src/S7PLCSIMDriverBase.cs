/*
 * Links the simulation's bit and numeric points to a Siemens S7 PLCSIM client driver and moves
 * values between them on each progress report of the background worker. Bits are copied one to
 * one, with null points written as false. Numeric points use one of two encodings, chosen by
 * UseWords: 16-bit words, where floats are scaled with their min/max range, or 32-bit dwords,
 * where floats pass through the DriverUtils bitwise converters. The dword buffers are kept sized
 * to the numeric counts by CheckForResizes and ResetToReadWriteData. Removing the driver zeroes
 * outputs and writes defaults through subclass hooks. Serialization stores UseWords and
 * InstanceName and shifts numeric offsets for saves older than 1.3.0.
 */
using DWORD = System.Int32;
using BOOL = System.Boolean;

using System.Text;
using System;
using UnityEngine;
using System.ComponentModel;

public abstract class S7PLCSIMDriverBase : BgWorkerServerClientDriver
{
    protected object inputValue;
    protected object outputValue;
    /// <summary>
    /// Raw 32-bit values exchanged with the PLC, one per numeric point. They are mirrored into
    /// ToReadNumericValues and ToWriteNumericValues on each progress report.
    /// </summary>
    protected int[] toReadDwordData;
    protected int[] toWriteDwordData;

    protected string proxyName;
    /// <summary>
    /// Subclasses write zeroed defaults starting at the given offset. RemoveDriver calls them with
    /// the current input offsets.
    /// </summary>
    protected abstract void WriteDefaultBitValues(int cachedOffset);
    protected abstract void WriteDefaultNumericValues(int cachedOffset);

    public bool UseWords { get; set; }
    public string InstanceName { get; set; }
    public override string DriverName { get { return "SiemensS7PLCSIM"; } }
    public override bool IsServer { get { return false; } }

    /// <summary>
    /// Added to the saved numeric offsets of projects older than 1.3.0. A saved offset of 0 becomes
    /// 100.
    /// </summary>
    const int LegacyDwordOffset = 100;

    protected override void Awake()
    {
        base.Awake();
        proxyName = "siemens_s7plcsim";
        InstanceName = "factoryio";
    }

    protected override bool CheckLicenseUnlocked()
    {
        return _license.SiemensS7PLCSIMUnlocked;
    }

    FloatIO castedFloatIO;
    IntIO castedIntIO;
    /// <summary>
    /// Runs on the thread that handles worker progress. Each loop uses the same index into a
    /// PointIO array and its To* buffer, so the buffers must be at least as long as the PointIO
    /// arrays. castedFloatIO and castedIntIO are shared scratch fields.
    /// </summary>
    protected override void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        for (int i = 0; i < BitInputArray.Length; i++)
        {
            ToWriteBitValues[i] = BitInputArray[i] != null ? BitInputArray[i].Value : false;
        }
        for (int i = 0; i < BitOutputArray.Length; i++)
        {
            if (BitOutputArray[i] != null)
                BitOutputArray[i].Value = ToReadBitValues[i];
        }
        for (int i=0; i < NumericInputArray.Length; i++)
        {
            if (NumericInputArray[i] != null)
            {
                // In word mode the value is narrowed to 16 bits. An int of 40000 cast to Int16
                // wraps to -25536 in the default unchecked context, and that value is stored in
                // the dword slot.
                if (UseWords)
                {
                    switch (NumericInputArray[i].Type)
                    {
                        case PointIO.DataType.Float:
                            castedFloatIO = (FloatIO)NumericInputArray[i];
                            toWriteDwordData[i] = DriverUtils.StandardizeAnalogValue(castedFloatIO.Value, castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric);
                            break;
                        case PointIO.DataType.Int:
                            castedIntIO = (IntIO)NumericInputArray[i];
                            toWriteDwordData[i] = (Int16)castedIntIO.Value;
                            break;
                    }
                }
                else
                {
                    switch (NumericInputArray[i].Type)
                    {
                        case PointIO.DataType.Float:
                            castedFloatIO = (FloatIO)NumericInputArray[i];
                            toWriteDwordData[i] = DriverUtils.FloatToIntBitWise(castedFloatIO.Value);
                            break;
                        case PointIO.DataType.Int:
                            castedIntIO = (IntIO)NumericInputArray[i];
                            toWriteDwordData[i] = castedIntIO.Value;
                            break;
                    }
                }
                
            }
            else
            {
                // A numeric input slot with no point attached sends 0, so nothing stale is left
                // from an earlier assignment.
                toWriteDwordData[i] = 0;
            }
            // The encoded value, not the point's own value, is mirrored into ToWriteNumericValues.
            ToWriteNumericValues[i] = toWriteDwordData[i];
        }
        for (int i = 0; i < NumericOutputArray.Length; i++)
        {
            // ToReadNumericValues gets the raw received dword even when no point is attached.
            ToReadNumericValues[i] = toReadDwordData[i];
            if (NumericOutputArray[i] != null)
            {
                if (UseWords)
                {
                    switch (NumericOutputArray[i].Type)
                    {
                        case PointIO.DataType.Float:
                            castedFloatIO = (FloatIO)NumericOutputArray[i];
                            // Only the low 16 bits of the received dword are used, reinterpreted
                            // as signed, before the value is scaled back into the point's min/max
                            // range.
                            castedFloatIO.Value = DriverUtils.DestandardizeAnalogValue((Int16)toReadDwordData[i], castedFloatIO.MinValue, castedFloatIO.MaxValue, castedFloatIO.IsSymmetric);
                            break;
                        case PointIO.DataType.Int:
                            castedIntIO = (IntIO)NumericOutputArray[i];
                            castedIntIO.Value = (Int16)toReadDwordData[i];
                            break;
                    }
                }
                else
                {
                    switch (NumericOutputArray[i].Type)
                    {
                        case PointIO.DataType.Float:
                            castedFloatIO = (FloatIO)NumericOutputArray[i];
                            castedFloatIO.Value = DriverUtils.IntToFloatBitWise(toReadDwordData[i]);
                            break;
                        case PointIO.DataType.Int:
                            castedIntIO = (IntIO)NumericOutputArray[i];
                            castedIntIO.Value = toReadDwordData[i];
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forces every output point to false or 0. It then tries to write default values at the
    /// current input offsets. A failure there is only logged, so base.RemoveDriver still runs.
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
            Debug.Log(string.Format("({0}) failed to read/write: {1}", Localization.Get("$DW_DRIVER_" + DriverName), e.Message));
        }
        base.RemoveDriver();
    }

    protected override void DoSerialization(System.Xml.XmlWriter writer)
    {
        base.DoSerialization(writer);

        writer.WriteStartElement("Properties");
        writer.WriteAttributeString("UseWords", UseWords.ToString());
        writer.WriteAttributeString("InstanceName", InstanceName);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Saves written in the SiemensS7PLCSIMV5 layout are read from that child node. Any other
    /// layout falls back to the base reader with the root node.
    /// </summary>
    public override void Deserialize(System.Xml.XmlNode rootNode, Version version)
    {
        System.Xml.XmlNode node = rootNode.SelectSingleNode("SiemensS7PLCSIMV5");
        if (node == null)
        {
            base.Deserialize(rootNode, version);
        }
        else
        {
            DoDeserialization(node, version);
        }
    }

    protected override void DoDeserialization(System.Xml.XmlNode node, Version version)
    {
        System.Xml.XmlNode properties = node.SelectSingleNode("Properties");
        if (properties != null)
        {
            // bool.Parse requires the UseWords attribute whenever Properties exists. A missing
            // InstanceName falls back to "factoryio".
            UseWords = bool.Parse(properties.Attributes["UseWords"].Value);
            InstanceName = properties.Attributes["InstanceName"]?.Value ?? "factoryio";
        }
        base.DoDeserialization(node, version);
        // The legacy shift runs after the base, which reads the same offsets from Properties.
        if (properties != null && version < new Version(1, 3, 0))
        {
            NumericInputOffset = int.Parse(properties.Attributes["NumericInputOffset"].Value) + LegacyDwordOffset;
            NumericOutputOffset = int.Parse(properties.Attributes["NumericOutputOffset"].Value) + LegacyDwordOffset;
        }
    }

    /// <summary>
    /// The bit and numeric buffers are resized, but the dword buffers are replaced with new
    /// zero-filled arrays. The resize flags are then cleared so the work is not repeated.
    /// </summary>
    protected override void CheckForResizes()
    {
        if (bitInputResized)
            ToWriteBitValues = DriverUtils.ResizeArray(ToWriteBitValues, BitInputCount);
        if (bitOutputResized)
            ToReadBitValues = DriverUtils.ResizeArray(ToReadBitValues, BitOutputCount);
        if (numericInputResized)
        {
            ToWriteNumericValues = DriverUtils.ResizeArray(ToWriteNumericValues, NumericInputCount);
            toWriteDwordData = new int[NumericInputCount];
        }
        if (numericOutputResized)
        {
            ToReadNumericValues = DriverUtils.ResizeArray(ToReadNumericValues, NumericOutputCount);
            toReadDwordData = new int[NumericOutputCount];
        }
        ResetResizedBools();
    }

    protected override void ResetToReadWriteData()
    {
        base.ResetToReadWriteData();
        toWriteDwordData = new int[NumericInputCount];
        toReadDwordData = new int[NumericOutputCount];
    }

    /// <summary>
    /// Allows up to 256 bits and 64 numeric values in each direction.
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
    }

    public override void ResetPointIOCount()
    {
        base.ResetPointIOCount();
        BitInputCount = 16;
        BitOutputCount = 16;
        NumericInputCount = 8;
        NumericOutputCount = 8;
    }

    /// <summary>
    /// Emits only the auto_connect setting, for example "drivers.siemens_s7plcsim.auto_connect =
    /// True".
    /// </summary>
    public override void ToCommandLines(StringBuilder sb)
    {
        sb.AppendLine(string.Format("drivers.{0}.auto_connect = {1}", proxyName, AutoConnect.ToString()));
    }
}
