using EngineIO;

/// <summary>
/// A point with a whole number that a part sets and the controller reads.
/// </summary>
public class IntInput : IntIO
{
    public IntInput() : this(null)
    {
    }

    public IntInput(string defaultName) : base(defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Input;

    protected override string SerializationID => "IntInput";
}
