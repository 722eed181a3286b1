namespace Dorrerix.PLCSIMPlusConnector
{
    /// <summary>
    /// The result of a PlcSimConnector call.
    /// </summary>
    public enum ConnectorResult
    {
        Ok,
        NotConnected,
        PlcSimNotStarted,
        PlcSimAccessError,
        AllocBufferError,
        DontFindInput,
        DontFindOutput,
        DontFindInputAndOutput,
        WriteProcessMemoryError,
        MaxEaAddressError,
        MoreThanOneInstanceRunning
    }
}
