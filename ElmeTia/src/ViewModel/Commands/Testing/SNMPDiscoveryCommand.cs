/*
 * Sends an SNMP search to every broadcast address of the local network adapters at the same time
 * and logs the IP of each device that answers. One discoverer is made per broadcast address and
 * the results are awaited together with Task.WhenAll. The command parameter is ignored.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Brother.SNMP;
using ElmeTia.Model.DeviceDiscovery;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class SNMPDiscoveryCommand : RelayCommandAsync<object>
    {
        private readonly IBrotherMachineDiscoverer brotherMachineDiscoverer;
        private readonly ISNMPDiscovererFactory sNMPDiscovererFactory;
        private readonly INetworkAdapterManager networkAdapterManager;

        public SNMPDiscoveryCommand(IBrotherMachineDiscoverer brotherMachineDiscoverer,
                                    ISNMPDiscovererFactory sNMPDiscovererFactory,
                                    INetworkAdapterManager networkAdapterManager)
        {
            this.brotherMachineDiscoverer = brotherMachineDiscoverer;
            this.sNMPDiscovererFactory = sNMPDiscovererFactory;
            this.networkAdapterManager = networkAdapterManager;

            execute = PerformDiscoveryAsync;
        }

        public async Task PerformDiscoveryAsync(object o)
        {
            // The Select is lazy, so discoverers are created when Task.WhenAll enumerates them,
            // after the start message is logged. A broadcast string that IPAddress.Parse cannot
            // read throws FormatException.
            var discoverers = networkAdapterManager.GetBroadcastAdapterIPs().Select(broadcastIP => sNMPDiscovererFactory.Create(IPAddress.Parse(broadcastIP)));
            Log.Info("Starting SNMP Discovery");
            // With no adapters the result is empty and only the start and finish lines are logged.
            // If any discovery faults, the await rethrows and no devices are logged.
            // CancellationToken.None lets each search run to its own end.
            foreach (var discoveredDevices in await Task.WhenAll(discoverers.Select(discoverer => discoverer.DiscoverAsync(BrotherOIDs.searchVariableIds, CancellationToken.None))))
            {
                foreach(var device in discoveredDevices)
                {
                    Log.Info($"Discovered device with IP {device.IPAddress}");
                }
            }
            Log.Info("Finished SNMP Discovery");
        }
    }
}
