using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// Network adapter and port helpers for the drivers; adapters are named by their description.
/// </summary>
public static class NetworkUtils
{
    /// <summary>
    /// The descriptions of the adapters that are up and hold an IPv4 address.
    /// </summary>
    public static List<string> GetActiveInterfaceDescriptions()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up && GetInterfaceAddress(nic, out _))
            .Select(nic => nic.Description)
            .ToList();
    }

    /// <summary>
    /// The adapter with this description, or null.
    /// </summary>
    public static NetworkInterface GetInterface(string description)
    {
        return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.Description == description);
    }

    /// <summary>
    /// The adapter's first IPv4 address.
    /// </summary>
    public static bool GetInterfaceAddress(NetworkInterface networkInterface, out IPAddress address)
    {
        address = networkInterface.GetIPProperties().UnicastAddresses
            .Select(a => a.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        return address != null;
    }

    /// <summary>
    /// The first TCP port from port upward that no listener holds on this machine.
    /// </summary>
    public static int GetAvailablePortStartingAt(int port)
    {
        var used = new HashSet<int>(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port));
        while (used.Contains(port))
            port++;
        return port;
    }

    /// <summary>
    /// True when both addresses have the same network part under the mask.
    /// </summary>
    public static bool IsInSameSubnet(IPAddress address, IPAddress other, IPAddress mask)
    {
        byte[] a = address.GetAddressBytes(), b = other.GetAddressBytes(), m = mask.GetAddressBytes();
        if (a.Length != b.Length || a.Length != m.Length)
            return false;
        for (int i = 0; i < a.Length; i++)
        {
            if ((a[i] & m[i]) != (b[i] & m[i]))
                return false;
        }
        return true;
    }
}
