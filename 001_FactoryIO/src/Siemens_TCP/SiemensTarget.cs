namespace Siemens_TCP
{
    /// <summary>
    /// The PLC family a Siemens driver talks to; it chooses how ComDrvS7Helper connects.
    /// </summary>
    public enum SiemensTarget
    {
        LOGO,
        S7_200,
        S7_300_400,
        S7_1200,
        S7_1500
    }
}
