// Stand-in for the DAQ board SDK's enumerations (Automation.BDaq): only the values the board code uses, plus the
// error codes this stand-in answers with.
namespace Automation.BDaq
{
    public enum ErrorCode
    {
        Success = 0,
        ErrorDeviceNotExist,
        ErrorDeviceNotOpened,
        ErrorFuncNotSpted,
        ErrorParamOutOfRange,
    }

    /// <summary>Product ids of the two boards the drivers accept (values chosen here).</summary>
    public enum ProductId
    {
        BD_USB4704 = 0x1704,
        BD_USB4750 = 0x1750,
    }

    public enum AccessMode
    {
        ModeWriteWithReset,
    }

    public enum PropertyId
    {
        CFG_DeviceProductID,
    }
}
