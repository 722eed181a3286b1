using System.Collections.Generic;
using EngineIO;

/// <summary>
/// A point that carries an analogue value between MinValue and MaxValue (volts).
/// </summary>
public abstract class FloatIO : BoundPointIO<float>
{
    protected FloatIO(float minValue, float maxValue, string defaultName) : base(defaultName)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public float MinValue { get; }

    public float MaxValue { get; }

    /// <summary>
    /// True when the range is centred on 0, such as -10 to 10 V.
    /// </summary>
    public bool IsSymmetric => MinValue == -MaxValue;

    public override DataType Type => DataType.Float;

    protected override float OpenCircuitValue => 0f;

    protected override float ShortCircuitValue => MaxValue;

    protected override int AddressCount => MemoryMap.FloatCount;

    protected override Memory GetMemory(int address, MemoryType memoryType) => MemoryMap.Instance.GetFloat(address, memoryType);

    protected override float ReadMemory(Memory memory) => ((MemoryFloat)memory).Value;

    protected override void WriteMemory(Memory memory, float value) => ((MemoryFloat)memory).Value = value;

    protected override IEnumerable<PointIO> RegisteredPoints(DriverManager manager) => manager.GetFloatIO();

    protected override void Register(DriverManager manager) => manager.AddFloatIO(Key, this);

    protected override void Unregister(DriverManager manager) => manager.RemoveFloatIO(Key);

    public override bool IsValueOn() => Value != 0f;
}
