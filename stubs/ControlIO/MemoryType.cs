// Stand-in for the maker's ControlIO.Engine shared-memory library: the areas of its memory map. The simulator writes
// its inputs to the coils and reads its outputs from the registers.
namespace ControlIO.Engine
{
    public enum MemoryType
    {
        Coil = 0,
        Register = 1
    }
}
