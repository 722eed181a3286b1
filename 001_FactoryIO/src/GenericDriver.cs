/*
 * Base driver that keeps eight IO kinds: bit, float, int and numeric, each as input and output.
 * Each kind has a count, an offset, a row of linked PointIO objects and a value buffer, with
 * inputs paired to ToWrite buffers and outputs to ToRead buffers. Count setters clamp to per-kind
 * limits and, only on a real change, call a hook that resizes row and buffer together and raises a
 * resized flag. Offset setters clamp and pass the replaced offset to a hook. Awake sets up empty
 * rows and limits before resetting properties. XML serialization stores counts, offsets and each
 * linked point's key.
 */
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Base class for any driver that will be created.
/// Implement the driver with a one of 2 types of communications.
/// Request/Response: When it is desirable that the IOs are handled as requested with the data
/// update from the code execution.
/// Constant Reading/Writing: When it is desirable that the IOs are handled as the data is known by
/// the driver reading and writing threads.
/// </summary>
public abstract class GenericDriver : DriverBase
{
    /// <summary>
    /// Internal values used to buffer the current driver IO count.
    /// </summary>
    protected bool tryToConnect;
    protected bool tryToDisconnect;
    protected int bitInputCount;
    protected int bitOutputCount;
    protected int floatInputCount;
    protected int floatOutputCount;
    protected int intInputCount;
    protected int intOutputCount;
    protected int numericInputCount;
    protected int numericOutputCount;
    /// <summary>
    /// Limits to avoid absurd ammounts of data from being reserved.
    /// </summary>
    protected int minBitInputCount;
    /// <summary>
    /// All min and max limits start at 0 and nothing here changes them. Unless
    /// ConfigPointIOCountLimits is overridden to set them, every count clamps to 0.
    /// </summary>
    protected int maxBitInputCount;
    protected int minBitOutputCount;
    protected int maxBitOutputCount;
    protected int minFloatInputCount;
    protected int maxFloatInputCount;
    protected int minFloatOutputCount;
    protected int maxFloatOutputCount;
    protected int minIntInputCount;
    protected int maxIntInputCount;
    protected int minIntOutputCount;
    protected int maxIntOutputCount;
    protected int minNumericInputCount;
    protected int maxNumericInputCount;
    protected int minNumericOutputCount;
    protected int maxNumericOutputCount;
    /// <summary>
    /// Internal values used to buffer the current driver IO offset.
    /// </summary>
    protected int bitInputOffset;
    protected int bitOutputOffset;
    protected int floatInputOffset;
    protected int floatOutputOffset;
    protected int intInputOffset;
    protected int intOutputOffset;
    protected int numericInputOffset;
    protected int numericOutputOffset;
    /// <summary>
    /// Values to know if the the soruce(driver IO count) was changed so other processes
    /// can adapt(resized buffers) togheter.
    /// </summary>
    protected bool dontResizeToReadWriteValues;
    /// <summary>
    /// Each flag is raised by its CountChanged hook and cleared only by ResetResizedBools.
    /// dontResizeToReadWriteValues, above, stops those hooks from resizing the value buffers, while
    /// the point rows are still resized.
    /// </summary>
    protected bool bitInputResized;
    protected bool bitOutputResized;
    protected bool floatInputResized;
    protected bool floatOutputResized;
    protected bool intInputResized;
    protected bool intOutputResized;
    protected bool numericInputResized;
    protected bool numericOutputResized;

    /// <summary>
    /// An input kind's values sit in a toWrite array and an output kind's in a toRead array.
    /// ResetToReadWriteData and the CountChanged hooks size each one with the matching count.
    /// </summary>
    protected bool[] toWriteBitValues;
    protected bool[] toReadBitValues;
    protected float[] toWriteFloatValues;
    protected float[] toReadFloatValues;
    protected int[] toWriteIntValues;
    protected int[] toReadIntValues;
    protected float[] toWriteNumericValues;
    protected float[] toReadNumericValues;

    /// <summary>
    /// The current driver IO arrays with their link to the IO manager.
    /// </summary>
    public BitIO[] BitInputArray { get; protected set; }
    public BitIO[] BitOutputArray { get; protected set; }
    public FloatIO[] FloatInputArray { get; protected set; }
    public FloatIO[] FloatOutputArray { get; protected set; }
    public IntIO[] IntInputArray { get; protected set; }
    public IntIO[] IntOutputArray { get; protected set; }
    public PointIO[] NumericInputArray { get; protected set; }
    public PointIO[] NumericOutputArray { get; protected set; }
    /// <summary>
    /// The current driver IO values, where the input and input offset are indexed from 0 on the write data
    /// and an array of zero length read data(GenericDriver.Awake). Output and output data is read
    /// on a mirrored way, where it starts at the output offset index on the read data and an array of zero
    /// length write data(GenericDriver.Awake). It is up to the child class to properly resize data arrays
    /// and provide proper indexing and thread responsability(or deal with the lack of it).
    /// </summary>
    public bool[] ToWriteBitValues
    {
        // The getter returns the live array, not a copy. A count change or ResetToReadWriteData
        // replaces it with a new array, so a reference held across such a change no longer tracks
        // the driver.
        get => toWriteBitValues;
        protected set => toWriteBitValues = value;
    }
    public bool[] ToReadBitValues
    {
        get => toReadBitValues;
        protected set => toReadBitValues = value;
    }
    public float[] ToWriteFloatValues
    {
        get => toWriteFloatValues;
        protected set => toWriteFloatValues = value;
    }
    public float[] ToReadFloatValues
    {
        get => toReadFloatValues;
        protected set => toReadFloatValues = value;
    }
    public int[] ToWriteIntValues
    {
        get => toWriteIntValues;
        protected set => toWriteIntValues = value;
    }
    public int[] ToReadIntValues
    {
        get => toReadIntValues;
        protected set => toReadIntValues = value;
    }
    public float[] ToWriteNumericValues
    {
        get => toWriteNumericValues;
        protected set => toWriteNumericValues = value;
    }
    public float[] ToReadNumericValues
    {
        get => toReadNumericValues;
        protected set => toReadNumericValues = value;
    }
    /// <summary>
    /// The pointIOCounts contain the value of currently allocated driver IOs data.
    /// On the setter it will clamp(default behaviour, may be overriden) the values
    /// for the minimum/maximum possible allocation(child class may chose the limits) and resize the IO arrays.
    /// Default value on the inherited driver.
    /// </summary>
    public virtual int BitInputCount
    {
        get => bitInputCount;
        set
        {
            // Clamping comes before the equality test, so an out-of-range value that clamps to the
            // current count is a no-op. Example: with max 16 and count 16, setting 20 clamps to 16
            // and no hook runs.
            value = ClampBitInputCount(value);
            if (bitInputCount == value)
                return;
            
            // The field is stored before the hook runs because BitInputCountChanged reads the new
            // size through the property.
            bitInputCount = value;
            BitInputCountChanged();
        }
    }

    public virtual int BitOutputCount
    {
        get => bitOutputCount;
        set
        {
            value = ClampBitOutputCount(value);
            if (bitOutputCount == value)
                return;
            
            bitOutputCount = value;
            BitOutputCountChanged();
        }
    }

    public virtual int FloatInputCount
    {
        get => floatInputCount;
        set
        {
            value = ClampFloatInputCount(value);
            if (floatInputCount == value)
                return;

            floatInputCount = value;
            FloatInputCountChanged();
        }
    }

    public virtual int FloatOutputCount
    {
        get => floatOutputCount;
        set
        {
            value = ClampFloatOutputCount(value);
            if (floatOutputCount == value)
                return;

            floatOutputCount = value;
            FloatOutputCountChanged();
        }
    }

    public virtual int IntInputCount
    {
        get => intInputCount;
        set
        {
            value = ClampIntInputCount(value);
            if (intInputCount == value)
                return;
            
            intInputCount = value;
            IntInputCountChanged();
        }
    }

    public virtual int IntOutputCount
    {
        get => intOutputCount;
        set
        {
            value = ClampIntOutputCount(value);
            if (intOutputCount == value)
                return;
            
            intOutputCount = value;
            IntOutputCountChanged();
        }
    }

    public virtual int NumericInputCount
    {
        get => numericInputCount;
        set
        {
            value = ClampNumericInputCount(value);
            if (numericInputCount == value)
                return;
            
            numericInputCount = value;
            NumericInputCountChanged();
        }
    }

    public virtual int NumericOutputCount
    {
        get => numericOutputCount;
        set
        {
            value = ClampNumericOutputCount(value);
            if (numericOutputCount == value)
                return;

            numericOutputCount = value;
            NumericOutputCountChanged();
        }
    }
    /// <summary>
    /// The pointIOOffsets contain the inexation displacement of each specific IO
    /// type by the driver(ie: Output offset at 10 will have 10 input values being skipped
    /// by the driver and start driver.DriverOutputs[0] as the first of the offseted outputs).
    /// </summary>
    public virtual int BitInputOffset
    {
        get => bitInputOffset;
        set
        {
            value = ClampBitInputOffset(value);
            if (value == bitInputOffset)
                return;

            // The old offset is kept so the hook receives it, while the field already holds the
            // new one when the hook runs.
            int prevValue = bitInputOffset;
            bitInputOffset = value;
            BitInputOffsetChanged(prevValue);
        }
    }

    public virtual int BitOutputOffset
    {
        get => bitOutputOffset;
        set
        {
            value = ClampBitOutputOffset(value);
            if (value == bitOutputOffset)
                return;

            int prevValue = bitOutputOffset;
            bitOutputOffset = value;
            BitOutputOffsetChanged(prevValue);
        }
    }

    public virtual int FloatInputOffset
    {
        get => floatInputOffset;
        set
        {
            value = ClampFloatInputOffset(value);
            if (value == floatInputOffset)
                return;

            int prevValue = floatInputOffset;
            floatInputOffset = value;
            FloatInputOffsetChanged(prevValue);
        }
    }

    public virtual int FloatOutputOffset
    {
        get => floatOutputOffset;
        set
        {
            value = ClampFloatOutputOffset(value);
            if (value == floatOutputOffset)
                return;

            int prevValue = floatOutputOffset;
            floatOutputOffset = value;
            FloatOutputOffsetChanged(prevValue);
        }
    }

    public virtual int IntInputOffset
    {
        get => intInputOffset;
        set
        {
            value = ClampIntInputOffset(value);
            if (value == intInputOffset)
                return;

            int prevValue = intInputOffset;
            intInputOffset = value;
            IntInputOffsetChanged(prevValue);
        }
    }

    public virtual int IntOutputOffset
    {
        get => intOutputOffset;
        set
        {
            value = ClampIntOutputOffset(value);
            if (value == intOutputOffset)
                return;

            int prevValue = intOutputOffset;
            intOutputOffset = value;
            IntOutputOffsetChanged(prevValue);
        }
    }

    public virtual int NumericInputOffset
    {
        get => numericInputOffset;
        set
        {
            value = ClampNumericInputOffset(value);
            if (value == numericInputOffset)
                return;

            int prevValue = numericInputOffset;
            numericInputOffset = value;
            NumericInputOffsetChanged(prevValue);
        }
    }

    public virtual int NumericOutputOffset
    {
        get => numericOutputOffset;
        set
        {
            value = ClampNumericOutputOffset(value);
            if (value == numericOutputOffset)
                return;

            int prevValue = numericOutputOffset;
            numericOutputOffset = value;
            NumericOutputOffsetChanged(prevValue);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // The point rows start empty so that ResizeArray in the CountChanged hooks and the loops
        // in Clear always have an array to work on.
        BitInputArray = Array.Empty<BitIO>();
        BitOutputArray = Array.Empty<BitIO>();
        FloatInputArray = Array.Empty<FloatIO>();
        FloatOutputArray = Array.Empty<FloatIO>();
        IntInputArray = Array.Empty<IntIO>();
        IntOutputArray = Array.Empty<IntIO>();
        NumericInputArray = Array.Empty<PointIO>();
        NumericOutputArray = Array.Empty<PointIO>();

        // Buffers are rebuilt from the current counts, replacing whatever arrays the fields held.
        ResetToReadWriteData();

        // Limits are set before ResetProperties so the count clamping there uses the driver's own
        // bounds instead of the default zeros.
        ConfigPointIOCountLimits();

        // AutoConnect is switched off here, after the base Awake has run.
        AutoConnect = false;

        // Clear resets and unlinks any points in the rows. ResetProperties then brings counts and
        // offsets back through the setters and their hooks.
        Clear();
        ResetProperties();
    }

    public virtual void Connect()
    {
        // Only raises a flag, as Disconnect does for its own. Nothing in this class reads either
        // flag, and ResetProperties clears both.
        tryToConnect = true;
    }

    public virtual void Disconnect()
    {
        tryToDisconnect = true;
    }

    private void ChangePoint(int driverIndex, PointIO[] arr, PointIO point)
    {
        // An index outside the row is ignored without error.
        if (driverIndex < 0 || driverIndex > arr.Length - 1)
            return;

        // The outgoing point is reset only when no other slot of this same row still holds it, so
        // a point shared by two slots keeps its value. Example: in row [A, B, A], replacing index
        // 0 with C finds A at index 2, so there is no reset and the row becomes [C, B, A]. Putting
        // the same point back into its own slot resets it, since only other slots are searched.
        if(arr[driverIndex] != null)
        {
            bool reset = false;
            for (int i = 0; i < arr.Length; i++)
            {
                if (driverIndex == i)
                    continue;

                if(arr[driverIndex] == arr[i])
                {
                    reset = true;
                    break;
                }
            }
            if(!reset)
                arr[driverIndex].ValueReset();
        }
        // The new point, which may be null to unlink, is stored without checking its kind or the
        // other rows.
        arr[driverIndex] = point;
    }

    public void ChangeBitInput(int driverIndex, BitIO bitInput)
    {
        ChangePoint(driverIndex, BitInputArray, bitInput);
    }

    public void ChangeBitOutput(int driverIndex, BitIO bitOutput)
    {
        ChangePoint(driverIndex, BitOutputArray, bitOutput);
    }

    public void ChangeFloatInput(int driverIndex, FloatIO floatInput)
    {
        ChangePoint(driverIndex, FloatInputArray, floatInput);
    }

    public void ChangeFloatOutput(int driverIndex, FloatIO floatOutput)
    {
        ChangePoint(driverIndex, FloatOutputArray, floatOutput);
    }

    public void ChangeIntInput(int driverIndex, IntIO intInput)
    {
        ChangePoint(driverIndex, IntInputArray, intInput);
    }

    public void ChangeIntOutput(int driverIndex, IntIO intOutput)
    {
        ChangePoint(driverIndex, IntOutputArray, intOutput);
    }

    public void ChangeNumericInput(int driverIndex, PointIO numericInput)
    {
        ChangePoint(driverIndex, NumericInputArray, numericInput);
    }

    public void ChangeNumericOutput(int driverIndex, PointIO numericOutput)
    {
        ChangePoint(driverIndex, NumericOutputArray, numericOutput);
    }

    /// <summary>
    /// Clears the Driver To Write, To Read values and all the IOs
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        void ResetValues(PointIO[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                // Each linked point is reset and unlinked, but the rows keep their lengths, so
                // counts and buffers are left as they are.
                points[i]?.ValueReset();
                points[i] = null;
            }
        }
        
        ResetValues(BitInputArray);
        ResetValues(BitOutputArray);
        ResetValues(FloatInputArray);
        ResetValues(FloatOutputArray);
        ResetValues(IntInputArray);
        ResetValues(IntOutputArray);
        ResetValues(NumericInputArray);
        ResetValues(NumericOutputArray);
    }

    public override void ResetProperties()
    {
        base.ResetProperties();

        // Connect and Disconnect requests still pending are dropped.
        tryToConnect = false;
        tryToDisconnect = false;

        // Zeroing goes through the setters, so each kind whose clamped value differs from its
        // count gets its CountChanged hook. Example: with minimum 8 and count 16, setting 0 clamps
        // to 8, resizing the row to 8.
        BitInputCount = 0;
        BitOutputCount = 0;
        FloatInputCount = 0;
        FloatOutputCount = 0;
        IntInputCount = 0;
        IntOutputCount = 0;
        NumericInputCount = 0;
        NumericOutputCount = 0;
        // These two hooks let a subclass apply its own defaults; offsets are reset before counts.
        ResetPointIOOffset();
        ResetPointIOCount();

        // The validation passes re-clamp whatever the hooks left, offsets first and then counts.
        ValidatePointIOOffsets();
        ValidatePointIOCounts();
    }

    /// <summary>
    /// mock abstract init for IO count mpde, sets the limits for each IO point count.
    /// Default value on the inherited driver.
    /// GenericDriver limits are all 0 for min and 0 for max.
    /// </summary>
    protected virtual void ConfigPointIOCountLimits() { }
    /// <summary>
    /// Re-applies the current clamp to each count, which matters after the limits or an overridden
    /// clamp change. Setters do nothing for counts already in range.
    /// </summary>
    protected void ValidatePointIOCounts()
    {
        // Trigger the standard clamping and array resizing
        BitInputCount = ClampBitInputCount(BitInputCount);
        BitOutputCount = ClampBitOutputCount(BitOutputCount);
        FloatInputCount = ClampFloatInputCount(FloatInputCount);
        FloatOutputCount = ClampFloatOutputCount(FloatOutputCount);
        IntInputCount = ClampIntInputCount(IntInputCount);
        IntOutputCount = ClampIntOutputCount(IntOutputCount);
        NumericInputCount = ClampNumericInputCount(NumericInputCount);
        NumericOutputCount = ClampNumericOutputCount(NumericOutputCount);
    }

    /// <summary>
    /// mock abstract init for IO count mode, triggered when an IO count reset is requested.
    /// Default value on the inherited driver.
    /// GenericDriver limits are all 0 for min and 0 for max.
    /// </summary>
    public virtual void ResetPointIOCount() { }
    /// <summary>
    /// Same pass for offsets. The default offset clamps return their input, so this only has an
    /// effect when a subclass overrides them.
    /// </summary>
    protected void ValidatePointIOOffsets()
    {
        // Trigger the standard clamping and array resizing
        BitInputOffset = ClampBitInputOffset(BitInputOffset);
        BitOutputOffset = ClampBitOutputOffset(BitOutputOffset);
        FloatInputOffset = ClampFloatInputOffset(FloatInputOffset);
        FloatOutputOffset = ClampFloatOutputOffset(FloatOutputOffset);
        IntInputOffset = ClampIntInputOffset(IntInputOffset);
        IntOutputOffset = ClampIntOutputOffset(IntOutputOffset);
        NumericInputOffset = ClampNumericInputOffset(NumericInputOffset);
        NumericOutputOffset = ClampNumericOutputOffset(NumericOutputOffset);
    }

    /// <summary>
    /// mock abstract init for IO offset mode, triggered when an IO offset reset is requested.
    /// Default value on the inherited driver.
    /// GenericDriver limits are all 0 for min and 0 for max.
    /// </summary>
    public virtual void ResetPointIOOffset() { }

    protected override void OnIONamesChanged()
    {
        // A point whose Key no longer resolves through DriverManager.Instance.GetPointIO is
        // unlinked through ChangePoint, which resets it unless another slot of the same row holds
        // it.
        void CheckRemovals(PointIO[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                // When one stale point sits in two slots of a row, the first unlinking finds the
                // duplicate and skips the reset. The second then finds no other copy and resets
                // it.
                if (points[i] != null && DriverManager.Instance.GetPointIO(points[i].Key) == null)
                    ChangePoint(i, points, null);
            }
        }

        CheckRemovals(BitInputArray);
        CheckRemovals(BitOutputArray);
        CheckRemovals(FloatInputArray);
        CheckRemovals(FloatOutputArray);
        CheckRemovals(IntInputArray);
        CheckRemovals(IntOutputArray);
        CheckRemovals(NumericInputArray);
        CheckRemovals(NumericOutputArray);
    }
    /// <summary>
    /// New arrays replace the old ones, so all buffered values are lost. Input counts size the
    /// ToWrite buffers and output counts the ToRead buffers.
    /// </summary>
    protected virtual void ResetToReadWriteData()
    {
        ToWriteBitValues = new bool[BitInputCount];
        ToReadBitValues = new bool[BitOutputCount];
        ToWriteFloatValues = new float[FloatInputCount];
        ToReadFloatValues = new float[FloatOutputCount];
        ToWriteIntValues = new int[IntInputCount];
        ToReadIntValues = new int[IntOutputCount];
        ToWriteNumericValues = new float[NumericInputCount];
        ToReadNumericValues = new float[NumericOutputCount];
    }

    /// <summary>
    /// Counts and offsets are written first, as attributes of two elements, followed by one element
    /// per linked point.
    /// </summary>
    protected override void DoSerialization(XmlWriter writer)
    {
        void WritePoints(XmlWriter w, string name, PointIO[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] != null)
                {
                    // Element names join the kind and the slot index, for example BitInput3. Empty
                    // slots are skipped, so a linked point comes back into the same slot even when
                    // earlier slots are empty.
                    w.WriteStartElement(string.Format("{0}{1}", name, i));
                    w.WriteAttributeString("PointIOKey", points[i].Key.ToString());
                    w.WriteEndElement();
                }
            }
        }
        
        writer.WriteStartElement("PointIOCount");
        writer.WriteAttributeString("BitInputCount", BitInputCount.ToString());
        writer.WriteAttributeString("BitOutputCount", BitOutputCount.ToString());
        writer.WriteAttributeString("FloatInputCount", FloatInputCount.ToString());
        writer.WriteAttributeString("FloatOutputCount", FloatOutputCount.ToString());
        writer.WriteAttributeString("IntInputCount", IntInputCount.ToString());
        writer.WriteAttributeString("IntOutputCount", IntOutputCount.ToString());
        writer.WriteAttributeString("NumericInputCount", NumericInputCount.ToString());
        writer.WriteAttributeString("NumericOutputCount", NumericOutputCount.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement("PointIOOffset");
        writer.WriteAttributeString("BitInputOffset", BitInputOffset.ToString());
        writer.WriteAttributeString("BitOutputOffset", BitOutputOffset.ToString());
        writer.WriteAttributeString("FloatInputOffset", FloatInputOffset.ToString());
        writer.WriteAttributeString("FloatOutputOffset", FloatOutputOffset.ToString());
        writer.WriteAttributeString("IntInputOffset", IntInputOffset.ToString());
        writer.WriteAttributeString("IntOutputOffset", IntOutputOffset.ToString());
        writer.WriteAttributeString("NumericInputOffset", NumericInputOffset.ToString());
        writer.WriteAttributeString("NumericOutputOffset", NumericOutputOffset.ToString());
        writer.WriteEndElement();

        WritePoints(writer, "BitInput", BitInputArray);
        WritePoints(writer, "BitOutput", BitOutputArray);
        WritePoints(writer, "FloatInput", FloatInputArray);
        WritePoints(writer, "FloatOutput", FloatOutputArray);
        WritePoints(writer, "IntInput", IntInputArray);
        WritePoints(writer, "IntOutput", IntOutputArray);
        WritePoints(writer, "NumericInput", NumericInputArray);
        WritePoints(writer, "NumericOutput", NumericOutputArray);
    }

    protected override void DoDeserialization(XmlNode node, Version version)
    {
        void ReadPoints(XmlNode n, string name, PointIO[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                // SelectSingleNode looks for a direct child with exactly the name that WritePoints
                // produced for this slot.
                XmlNode iNode = n.SelectSingleNode(string.Format("{0}{1}", name, i));
                if (iNode != null)
                {
                    // A key that is not a valid Guid string makes the constructor throw. Otherwise
                    // the slot receives whatever GetPointIO returns for the key.
                    Guid key = new Guid(iNode.Attributes["PointIOKey"].Value);
                    ChangePoint(i, points, DriverManager.Instance.GetPointIO(key));
                }
            }
        }

        // If neither element exists, offsets keep their current values.
        XmlNode propertiesNode = node.SelectSingleNode("PointIOOffset");
        if(propertiesNode == null) // Fallback for the original version of the project
            propertiesNode = node.SelectSingleNode("Properties");

        // Counts drop to 0, or to their minimum, first. Shrinking through ResizeArray discards
        // existing links by truncation rather than through ChangePoint, so ValueReset is not
        // called on them; with a nonzero minimum the first entries are kept.
        BitInputCount = 0;
        BitOutputCount = 0;
        FloatInputCount = 0;
        FloatOutputCount = 0;
        IntInputCount = 0;
        IntOutputCount = 0;
        NumericInputCount = 0;
        NumericOutputCount = 0;
        if (propertiesNode != null)
        {
            // A missing offset attribute falls back to "0"; text that is not an integer makes
            // int.Parse throw.
            BitInputOffset = int.Parse(propertiesNode.Attributes["BitInputOffset"]?.Value ?? "0");
            BitOutputOffset = int.Parse(propertiesNode.Attributes["BitOutputOffset"]?.Value ?? "0");
            FloatInputOffset = int.Parse(propertiesNode.Attributes["FloatInputOffset"]?.Value ?? "0");
            FloatOutputOffset = int.Parse(propertiesNode.Attributes["FloatOutputOffset"]?.Value ?? "0");
            IntInputOffset = int.Parse(propertiesNode.Attributes["IntInputOffset"]?.Value ?? "0");
            IntOutputOffset = int.Parse(propertiesNode.Attributes["IntOutputOffset"]?.Value ?? "0");
            NumericInputOffset = int.Parse(propertiesNode.Attributes["NumericInputOffset"]?.Value ?? "0");
            NumericOutputOffset = int.Parse(propertiesNode.Attributes["NumericOutputOffset"]?.Value ?? "0");
        }

        XmlNode pointCountsNode = node.SelectSingleNode("PointIOCount");
        if (pointCountsNode != null)
        {
            // Unlike the offsets, count attributes have no fallback: the indexer returns null for
            // a missing attribute, and reading Value then throws. Each parsed count still passes
            // through its setter's clamp, which resizes the rows.
            BitInputCount = int.Parse(pointCountsNode.Attributes["BitInputCount"].Value);
            BitOutputCount = int.Parse(pointCountsNode.Attributes["BitOutputCount"].Value);
            FloatInputCount = int.Parse(pointCountsNode.Attributes["FloatInputCount"].Value);
            FloatOutputCount = int.Parse(pointCountsNode.Attributes["FloatOutputCount"].Value);
            IntInputCount = int.Parse(pointCountsNode.Attributes["IntInputCount"].Value);
            IntOutputCount = int.Parse(pointCountsNode.Attributes["IntOutputCount"].Value);
            NumericInputCount = int.Parse(pointCountsNode.Attributes["NumericInputCount"].Value);
            NumericOutputCount = int.Parse(pointCountsNode.Attributes["NumericOutputCount"].Value);
        }
        else // Fallback for the original version of the project
        {
            // Without a count element, the subclass hook decides the counts.
            ResetPointIOCount();
        }

        // Only indices below the restored counts are looked up, so saved entries beyond a row's
        // length are ignored.
        ReadPoints(node, "BitInput", BitInputArray);
        ReadPoints(node, "BitOutput", BitOutputArray);
        ReadPoints(node, "FloatInput", FloatInputArray);
        ReadPoints(node, "FloatOutput", FloatOutputArray);
        ReadPoints(node, "IntInput", IntInputArray);
        ReadPoints(node, "IntOutput", IntOutputArray);
        ReadPoints(node, "NumericInput", NumericInputArray);
        ReadPoints(node, "NumericOutput", NumericOutputArray);
    }

    /// <summary>
    /// Offset hooks do nothing here; subclasses override them and receive the offset that was
    /// replaced.
    /// </summary>
    protected virtual void BitInputOffsetChanged(int prevValue) { }
    protected virtual void BitOutputOffsetChanged(int prevValue) { }
    protected virtual void FloatInputOffsetChanged(int prevValue) { }
    protected virtual void FloatOutputOffsetChanged(int prevValue) { }
    protected virtual void IntInputOffsetChanged(int prevValue) { }
    protected virtual void IntOutputOffsetChanged(int prevValue) { }
    protected virtual void NumericInputOffsetChanged(int prevValue) { }
    protected virtual void NumericOutputOffsetChanged(int prevValue) { }

    /// <summary>
    /// Point row and value buffer get the same new length, trimmed from the end or padded with null
    /// and default values. Example: going from count 4 to 2 turns [A, B, C, D] into [A, B] and [t,
    /// f, t, t] into [t, f], and the dropped points are not reset. The buffer is passed by ref so
    /// the field itself is replaced.
    /// </summary>
    private P[] ResizePointIOArrays<P, T>(P[] points, ref T[] values, int count)
    {
        points = DriverUtils.ResizeArray<P>(points, count);
        // This class never sets dontResizeToReadWriteValues, so by default both arrays follow the
        // count.
        if (!dontResizeToReadWriteValues)
        {
            values = DriverUtils.ResizeArray<T>(values, count);
        }
        return points;
    }

    protected virtual void BitInputCountChanged()
    {
        BitInputArray = ResizePointIOArrays<BitIO, bool>(BitInputArray, ref toWriteBitValues, BitInputCount);
        bitInputResized = true;
    }

    protected virtual void BitOutputCountChanged()
    {
        BitOutputArray = ResizePointIOArrays<BitIO, bool>(BitOutputArray, ref toReadBitValues, BitOutputCount);
        bitOutputResized = true;
    }

    protected virtual void FloatInputCountChanged()
    {
        FloatInputArray = ResizePointIOArrays<FloatIO, float>(FloatInputArray, ref toWriteFloatValues, FloatInputCount);
        floatInputResized = true;
    }

    protected virtual void FloatOutputCountChanged()
    {
        FloatOutputArray = ResizePointIOArrays<FloatIO, float>(FloatOutputArray, ref toReadFloatValues, FloatOutputCount);
        floatOutputResized = true;
    }

    protected virtual void IntInputCountChanged()
    {
        IntInputArray = ResizePointIOArrays<IntIO, int>(IntInputArray, ref toWriteIntValues, IntInputCount);
        intInputResized = true;
    }

    protected virtual void IntOutputCountChanged()
    {
        IntOutputArray = ResizePointIOArrays<IntIO, int>(IntOutputArray, ref toReadIntValues, IntOutputCount);
        intOutputResized = true;
    }

    protected virtual void NumericInputCountChanged()
    {
        // Numeric kinds use plain PointIO elements with float buffers.
        NumericInputArray = ResizePointIOArrays<PointIO, float>(NumericInputArray, ref toWriteNumericValues, NumericInputCount);
        numericInputResized = true;
    }

    protected virtual void NumericOutputCountChanged()
    {
        NumericOutputArray = ResizePointIOArrays<PointIO, float>(NumericOutputArray, ref toReadNumericValues, NumericOutputCount);
        numericOutputResized = true;
    }

    /// <summary>
    /// Example: with limits 0 and 64, a request of 100 becomes 64 and -5 becomes 0; with the
    /// default limits every value becomes 0.
    /// </summary>
    public virtual int ClampBitInputCount(int value)
    {
        return Mathf.Clamp(value, minBitInputCount, maxBitInputCount);
    }

    public virtual int ClampBitOutputCount(int value)
    {
        return Mathf.Clamp(value, minBitOutputCount, maxBitOutputCount);
    }

    public virtual int ClampFloatInputCount(int value)
    {
        return Mathf.Clamp(value, minFloatInputCount, maxFloatInputCount);
    }

    public virtual int ClampFloatOutputCount(int value)
    {
        return Mathf.Clamp(value, minFloatOutputCount, maxFloatOutputCount);
    }

    public virtual int ClampIntInputCount(int value)
    {
        return Mathf.Clamp(value, minIntInputCount, maxIntInputCount);
    }

    public virtual int ClampIntOutputCount(int value)
    {
        return Mathf.Clamp(value, minIntOutputCount, maxIntOutputCount);
    }

    public virtual int ClampNumericInputCount(int value)
    {
        return Mathf.Clamp(value, minNumericInputCount, maxNumericInputCount);
    }

    public virtual int ClampNumericOutputCount(int value)
    {
        return Mathf.Clamp(value, minNumericOutputCount, maxNumericOutputCount);
    }


    /// <summary>
    /// Offset clamps return the value unchanged, negative values included, unless a subclass
    /// overrides them.
    /// </summary>
    public virtual int ClampBitInputOffset(int value)
    {
        return value;
    }

    public virtual int ClampBitOutputOffset(int value)
    {
        return value;
    }

    public virtual int ClampFloatInputOffset(int value)
    {
        return value;
    }

    public virtual int ClampFloatOutputOffset(int value)
    {
        return value;
    }

    public virtual int ClampIntInputOffset(int value)
    {
        return value;
    }

    public virtual int ClampIntOutputOffset(int value)
    {
        return value;
    }

    public virtual int ClampNumericInputOffset(int value)
    {
        return value;
    }

    public virtual int ClampNumericOutputOffset(int value)
    {
        return value;
    }

    /// <summary>
    /// Clears every resized flag. Nothing in this class calls it, so the flags stay raised until a
    /// subclass does.
    /// </summary>
    protected virtual void ResetResizedBools()
    {
        bitInputResized = false;
        bitOutputResized = false;
        floatInputResized = false;
        floatOutputResized = false;
        intInputResized = false;
        intOutputResized = false;
        numericInputResized = false;
        numericOutputResized = false;
    }
}
