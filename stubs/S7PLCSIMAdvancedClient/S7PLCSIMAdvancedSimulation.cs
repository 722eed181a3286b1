// Stand-in only (no such types in the advanced PLC simulator's client): the running simulated PLC instances,
// by name. None by default; a test starts one, then reads the input area the driver wrote and writes the output
// area the driver reads (byte n = IBn / QBn, numbers high byte first). Lock an area while touching several bytes
// that belong together.
using System.Collections.Generic;

public static class S7PLCSIMAdvancedSimulation
{
    static readonly Dictionary<string, S7PLCSIMAdvancedInstance> _instances = new Dictionary<string, S7PLCSIMAdvancedInstance>();

    public static S7PLCSIMAdvancedInstance StartInstance(string name)
    {
        lock (_instances)
        {
            var instance = new S7PLCSIMAdvancedInstance(name);
            _instances[name] = instance;
            return instance;
        }
    }

    /// <summary>Stops the instance; connected clients lose their link.</summary>
    public static void StopInstance(string name)
    {
        lock (_instances)
            _instances.Remove(name);
    }

    internal static S7PLCSIMAdvancedInstance Find(string name)
    {
        lock (_instances)
            return name != null && _instances.TryGetValue(name, out S7PLCSIMAdvancedInstance instance) ? instance : null;
    }
}

public class S7PLCSIMAdvancedInstance
{
    public const int AreaSize = 16384;

    internal S7PLCSIMAdvancedInstance(string name)
    {
        Name = name;
    }

    public string Name { get; }

    /// <summary>Input area (I), written by the driver.</summary>
    public byte[] Inputs { get; } = new byte[AreaSize];

    /// <summary>Output area (Q), read by the driver.</summary>
    public byte[] Outputs { get; } = new byte[AreaSize];
}
