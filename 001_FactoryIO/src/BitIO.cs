using System.Collections.Generic;
using EngineIO;

/// <summary>
/// A point that carries one bit.
/// </summary>
public abstract class BitIO : BoundPointIO<bool>
{
    protected BitIO(string defaultName) : base(defaultName)
    {
    }

    public override DataType Type => DataType.Bit;

    protected override bool OpenCircuitValue => false;

    protected override bool ShortCircuitValue => true;

    protected override int AddressCount => MemoryMap.BitCount;

    protected override Memory GetMemory(int address, MemoryType memoryType) => MemoryMap.Instance.GetBit(address, memoryType);

    protected override bool ReadMemory(Memory memory) => ((MemoryBit)memory).Value;

    protected override void WriteMemory(Memory memory, bool value) => ((MemoryBit)memory).Value = value;

    protected override IEnumerable<PointIO> RegisteredPoints(DriverManager manager) => manager.GetBitIO();

    protected override void Register(DriverManager manager) => manager.AddBitIO(Key, this);

    protected override void Unregister(DriverManager manager) => manager.RemoveBitIO(Key);

    public override bool IsValueOn() => Value;
}
