using System.Net;

namespace ElmeTia.Model.Brother.SNMP
{
    /// <summary>
    /// Typed factory for SNMP discoverers. Discoverers from Create are passed back to Destroy.
    /// </summary>
    public interface ISNMPDiscovererFactory
    {
        ISNMPDiscoverer Create(IPAddress broadcastIPAddress);

        void Destroy(ISNMPDiscoverer snmpDiscoverer);
    }
}
