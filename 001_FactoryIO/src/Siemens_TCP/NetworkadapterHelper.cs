using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace Siemens_TCP
{
    public static class NetworkadapterHelper
    {
        /// <summary>
        /// Matches the adapter by Description and returns its IPv4 address in the PLC's subnet. If
        /// none is found, it falls back to listing the adapter's addresses. An unparsable PLC
        /// address is caught and also leads to the fallback.
        /// </summary>
        public static string GetIpAddressOfNetworkAdapter(string networkadapter, string conIpAddress)
        {
            IPAddress ip2compare;       // IP of PLC
            try
            {
                // parse IP address string to IPAddress type
                ip2compare = IPAddress.Parse(conIpAddress);

                // search a fitting ip v4 address in the pc's network interfaces
                // iterate over all network interfaces
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < nics.Length; i++)
                {
                    // skip if offered network adapter is not the selected one or if it is down
                    if (nics[i].OperationalStatus != OperationalStatus.Up || nics[i].Description != networkadapter) continue;

                    // iterate over all unicast addresses of the selected network interface
                    IPInterfaceProperties ipProperties = nics[i].GetIPProperties();
                    foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses)
                    {
                        // match ip v4 unicast addresses to ip address of the plc using the subnet mask of the network interface
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork &&
                            address.IPv4Mask != null &&
                            address.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred &&
                            NetworkUtils.IsInSameSubnet(ip2compare, address.Address, address.IPv4Mask))
                        {
                            return address.Address.ToString();
                        }
                    }
                }
            }
            catch { }

            // In case no suitable ip address matches, return all ip addresses of the selected network adapter
            // iterate over all unicast addresses of the selected network interface
            string ipAddressOfNetworkAdapter = string.Empty;
            // This second scan also runs when parsing or the first scan threw.
            NetworkInterface[] interfacesUp = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < interfacesUp.Length; i++)
            {
                // skip if offered network adapter is not the selected one or if it is down
                if (interfacesUp[i].OperationalStatus != OperationalStatus.Up || interfacesUp[i].Description != networkadapter) continue;

                IPInterfaceProperties ipProperties = interfacesUp[i].GetIPProperties();
                // With exactly two unicast addresses, only the second is taken, with no trailing
                // space. Otherwise all addresses are joined, each followed by a space.
                if (ipProperties.UnicastAddresses.Count == 2)
                {
                    ipAddressOfNetworkAdapter += ipProperties.UnicastAddresses[1].Address;
                }
                else
                {
                    foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                    { 
                        ipAddressOfNetworkAdapter += ip.Address;
                        ipAddressOfNetworkAdapter += " ";
                    }
                }
            }

            // This can be empty, a single address, or a space-separated list. Adapters sharing a
            // Description add their addresses to the same string.
            return ipAddressOfNetworkAdapter;
        }
    }
}
