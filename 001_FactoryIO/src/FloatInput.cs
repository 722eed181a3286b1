using EngineIO;

/// <summary>
/// A point with an analogue value that a part sets (a sensor) and the controller reads; 0 to 10 V unless given.
/// </summary>
public class FloatInput : FloatIO
{
    public FloatInput() : this(0f, 10f, null)
    {
    }

    public FloatInput(float minValue, float maxValue, string defaultName) : base(minValue, maxValue, defaultName)
    {
    }

    public override MemoryType MemoryType => MemoryType.Input;

    protected override string SerializationID => "AnalogueInput";
}
