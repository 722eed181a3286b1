using EngineIO;

/// <summary>
/// A point with an analogue value that the controller sets and a part reads (an actuator); 0 to 10 V unless given.
/// </summary>
public class FloatOutput : FloatIO
{
    public FloatOutput() : this(0f, 10f, null)
    {
    }

    public FloatOutput(float minValue, float maxValue, string defaultName) : base(minValue, maxValue, defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Output;

    protected override string SerializationID => "AnalogueOutput";

    /// <summary>
    /// The value mapped from the point's range onto lower..upper; 5 of 0-10 V gives the midpoint.
    /// </summary>
    public float DeNormalizedValue(float lower, float upper)
    {
        return DriverUtils.LinearizedValue(Value, MinValue, MaxValue, lower, upper);
    }
}
