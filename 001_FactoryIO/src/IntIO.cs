using System.Collections.Generic;
using EngineIO;

/// <summary>
/// A point that carries a whole number.
/// </summary>
public abstract class IntIO : BoundPointIO<int>
{
    protected IntIO(string defaultName) : base(defaultName)
    {
    }

    public override DataType Type => DataType.Int;

    protected override int OpenCircuitValue => 0;

    protected override int ShortCircuitValue => int.MaxValue;

    protected override int AddressCount => MemoryMap.IntCount;

    protected override Memory GetMemory(int address, MemoryType memoryType) => MemoryMap.Instance.GetInt(address, memoryType);

    protected override int ReadMemory(Memory memory) => ((MemoryInt)memory).Value;

    protected override void WriteMemory(Memory memory, int value) => ((MemoryInt)memory).Value = value;

    protected override IEnumerable<PointIO> RegisteredPoints(DriverManager manager) => manager.GetIntIO();

    protected override void Register(DriverManager manager) => manager.AddIntIO(Key, this);

    protected override void Unregister(DriverManager manager) => manager.RemoveIntIO(Key);

    public override bool IsValueOn() => Value != 0;
}
