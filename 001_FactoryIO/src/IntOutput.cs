using EngineIO;

/// <summary>
/// A point with a whole number that the controller sets and a part reads.
/// </summary>
public class IntOutput : IntIO
{
    public IntOutput() : this(null)
    {
    }

    public IntOutput(string defaultName) : base(defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Output;

    protected override string SerializationID => "IntOutput";
}
