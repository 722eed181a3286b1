// Stand-in for the maker's EngineIO shared-memory library: one memory (an address in one area of the map). Value and
// Name are read and written in the map's own copy; MemoryMap.Update shares them with the other maps.
namespace EngineIO
{
    public abstract class Memory
    {
        internal Memory(MemoryMap map, MemoryKind kind, MemoryType memoryType, int address)
        {
            Map = map;
            Kind = kind;
            MemoryType = memoryType;
            Address = address;
        }

        internal MemoryMap Map { get; }

        internal MemoryKind Kind { get; }

        public int Address { get; }

        public MemoryType MemoryType { get; }

        /// <summary>Empty when unnamed; names longer than 63 characters are cut.</summary>
        public string Name
        {
            get => Map.File.ReadName(Kind, (int)MemoryType, Address);
            set => Map.File.WriteName(Kind, (int)MemoryType, Address, value);
        }

        public bool HasName => Name.Length > 0;

        /// <summary>Clears the value and the name.</summary>
        public void Reset()
        {
            ResetValue();
            Name = string.Empty;
        }

        internal abstract void ResetValue();
    }

    public sealed class MemoryBit : Memory
    {
        internal MemoryBit(MemoryMap map, MemoryType memoryType, int address)
            : base(map, MemoryKind.Bit, memoryType, address)
        {
        }

        public bool Value
        {
            get => Map.File.ReadBit((int)MemoryType, Address);
            set => Map.File.WriteBit((int)MemoryType, Address, value);
        }

        internal override void ResetValue() => Value = false;
    }

    public sealed class MemoryFloat : Memory
    {
        internal MemoryFloat(MemoryMap map, MemoryType memoryType, int address)
            : base(map, MemoryKind.Float, memoryType, address)
        {
        }

        public float Value
        {
            get => Map.File.ReadFloat((int)MemoryType, Address);
            set => Map.File.WriteFloat((int)MemoryType, Address, value);
        }

        internal override void ResetValue() => Value = 0f;
    }

    public sealed class MemoryInt : Memory
    {
        internal MemoryInt(MemoryMap map, MemoryType memoryType, int address)
            : base(map, MemoryKind.Int, memoryType, address)
        {
        }

        public int Value
        {
            get => Map.File.ReadInt((int)MemoryType, Address);
            set => Map.File.WriteInt((int)MemoryType, Address, value);
        }

        internal override void ResetValue() => Value = 0;
    }
}
