using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;

namespace ElmeTia.Model.Brother.SNMP
{
    /// <summary>
    /// Finds the SNMP agents that answer a get for the given OIDs.
    /// </summary>
    public interface ISNMPDiscoverer
    {
        Task<List<DiscoveredSNMPDevice>> DiscoverAsync(IEnumerable<ObjectIdentifier> searchVariableIds, CancellationToken token = new CancellationToken());
    }
}
