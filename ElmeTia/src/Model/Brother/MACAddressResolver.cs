/*
 * Resolves the MAC address of an IPv4 host by calling the Windows SendARP function from
 * iphlpapi.dll. It asks the adapter manager which local adapter IP to use as the source, packs
 * both addresses into ints and sends the ARP request. If that fails, it retries with a source of
 * 0, then formats the six returned bytes as colon-separated hex.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using ElmeTia.Model.DeviceDiscovery;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// See here for implementation details:
    /// https://stackoverflow.com/questions/14657598/using-arp-to-get-a-macaddress-from-a-given-ipaddress-in-c-sharp
    /// Also used by Happy as has identical needs
    /// </summary>
    public class MACAddressResolver : IMACAddressResolver
    {
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP",
            ExactSpelling = true)]
        static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        private readonly INetworkAdapterManager networkAdapterManager;

        public MACAddressResolver(INetworkAdapterManager networkAdapterManager)
        {
            this.networkAdapterManager = networkAdapterManager;
        }

        public string GetMacAddressIPv4(IPAddress ipAddress)
        {
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new System.ArgumentException("SendARP only works with IPv4 addresses.");
            }

            // The source IP comes from the adapter that the manager picks for reaching the target;
            // without one, no ARP request is attempted.
            var fromIPStr = networkAdapterManager.GetBestAdapterIPForClient(ipAddress.ToString());
            if (fromIPStr == null)
            {
                throw new System.InvalidOperationException("SendARP failed - could not obtain source IP");
            }
            var fromIP = System.BitConverter.ToInt32(
              System.Net.IPAddress.Parse(fromIPStr).GetAddressBytes(), 0);
            var toIP = System.BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0);

            var macAddress = new byte[6];
            // This is an in/out argument: the buffer size going in, and the number of bytes
            // written coming back.
            int macAddressLength = macAddress.Length;
            var retval = SendARP(toIP, fromIP, macAddress, ref macAddressLength);
            if (retval != 0 || macAddressLength < 6)
            {
                // Try this again as IPAddress.Any and let Windows figure out for us
                macAddressLength = macAddress.Length;
                retval = SendARP(toIP, 0, macAddress, ref macAddressLength);

                if (retval != 0 || macAddressLength < 6)
                {
                    throw new System.InvalidOperationException($"SendARP failed: {retval}");
                }
            }
            // Each byte becomes two uppercase hex digits; for example, 0x0A gives "0A", producing
            // "0A:1B:...".
            var formatted = string.Join(":", macAddress.Select(b => $"{b:X2}"));

            return formatted;
        }
    }
}
