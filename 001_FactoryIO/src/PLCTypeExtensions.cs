/// <summary>
/// Which back end of the S7-PLCSIM driver serves a PLC type: the classic simulator (V5), the Advanced simulator's
/// client, or the process-memory connector for the other simulated CPUs.
/// </summary>
public static class PLCTypeExtensions
{
    public static bool IsV5(this S7PLCSIMDriver.PLCType type)
    {
        return type == S7PLCSIMDriver.PLCType.S7300_V5;
    }

    public static bool IsAdvanced(this S7PLCSIMDriver.PLCType type)
    {
        return type == S7PLCSIMDriver.PLCType.S71500_Advanced;
    }

    public static bool IsDorrerix(this S7PLCSIMDriver.PLCType type)
    {
        return !type.IsV5() && !type.IsAdvanced();
    }
}
