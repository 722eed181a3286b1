// Stand-in for the maker's EngineIO shared-memory library: the areas of the memory map. Sensor and Actuator are the
// same areas as Input and Output (the callers test both names on the same value).
namespace EngineIO
{
    public enum MemoryType
    {
        Input = 0,
        Output = 1,
        Memory = 2,
        Sensor = Input,
        Actuator = Output
    }
}
