using EngineIO;

/// <summary>
/// A point with a bit that a part sets (a sensor) and the controller reads.
/// </summary>
public class BitInput : BitIO
{
    public BitInput() : this(null)
    {
    }

    public BitInput(string defaultName) : base(defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Input;

    protected override string SerializationID => "BinaryInput";
}
