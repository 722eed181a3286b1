/*
 * Holds the target address, rack and slot. Defaults are an empty IP address, slot 2, rack 0 and a
 * null adapter address.
 */
namespace Siemens_TCP
{
    public class PlcConnectionSettings
    {
        public string IpAddress  { get; set; }
        public int Slot          { get; set; }
        public int Rack          { get; set; }
        public string IpAddressOfNetworkAdapter { get; set; }

        public PlcConnectionSettings()
        {
            IpAddress = "";
            Slot = 2;
            Rack = 0;
        }
    }
}
