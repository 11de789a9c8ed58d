using System.Net;

namespace ElmeTia.Model
{
    /// <summary>
    /// Resolves the MAC address of an IPv4 host on the local network.
    /// </summary>
    public interface IMACAddressResolver
    {
        string GetMacAddressIPv4(IPAddress ipAddress);
    }
}
