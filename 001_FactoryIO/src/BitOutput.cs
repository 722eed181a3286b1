using EngineIO;

/// <summary>
/// A point with a bit that the controller sets and a part reads (an actuator).
/// </summary>
public class BitOutput : BitIO
{
    public BitOutput() : this(null)
    {
    }

    public BitOutput(string defaultName) : base(defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Output;

    protected override string SerializationID => "BinaryOutput";
}
