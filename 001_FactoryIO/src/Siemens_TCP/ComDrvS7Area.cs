namespace Siemens_TCP
{
    /// <summary>
    /// The PLC memory area read or written, by its S7 protocol area code (V memory is data block 1).
    /// </summary>
    public enum ComDrvS7Area : byte
    {
        Inputs = 0x81,
        Outputs = 0x82,
        VM = 0x84
    }
}
