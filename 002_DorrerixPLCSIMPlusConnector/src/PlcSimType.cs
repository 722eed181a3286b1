namespace Dorrerix.PLCSIMPlusConnector
{
    /// <summary>
    /// The simulated CPU family; it chooses the memory search that Connect runs.
    /// </summary>
    public enum PlcSimType
    {
        S71200,
        S71200G2,
        S71500
    }
}
