/*
 * Runs periodic LAN discovery of sewing machines. On each scheduler tick it sends SNMP queries to
 * every broadcast address the adapter manager reports and keeps only responders whose device
 * description equals brotherDeviceDescr. It then checks each one over an HTTPS client by fetching
 * status and info, and builds a DiscoveredBrotherMachine from the results. The tick handler runs
 * one pass at a time under a lock and compares the result with onlineMachines by MAC address. It
 * then applies replacements, additions and removals on the dispatcher thread, where OnlineMachines
 * observers see them.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Brother.SNMP;
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.Utilities;
using Lextm.SharpSnmpLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixsara.Collections;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Discovers and creates instances of <see cref="DiscoveredBrotherMachine"/> that represent
    /// available Brother machines on the LAN.
    /// </summary>
    public class BrotherMachineDiscoverer : IBrotherMachineDiscoverer
    {
        /// <summary>
        /// Exact, case-sensitive value the SNMP device description must have;
        /// InitDiscoveredMachineAsync rejects any other value before making an HTTPS request.
        /// </summary>
        private const string brotherDeviceDescr = "brother sewing";

        /// <summary>
        /// Interval scheduler whose Triggered event runs DiscoverAsync; it is created in the
        /// constructor and handed back to schedulerFactory in Dispose.
        /// </summary>
        private readonly IScheduler discoveryScheduler;
        private readonly ISchedulerFactory schedulerFactory;
        private readonly INetworkAdapterManager networkAdapterManager;
        private readonly ISNMPDiscovererFactory snmpDiscovererFactory;
        /// <summary>
        /// Treats two machines as the same when their MAC addresses match, unlike
        /// DiscoveredBrotherMachine.Equals, which compares every field. DiscoverAsync uses this
        /// comparer to decide what is new or lost and uses full Equals to decide what to replace.
        /// </summary>
        private readonly IEqualityComparer<DiscoveredBrotherMachine> macAddressComparer;
        /// <summary>
        /// Backing list for OnlineMachines; DiscoverAsync changes it only inside
        /// Dispatcher.TheDispatcher.Invoke.
        /// </summary>
        private readonly ObservableCollection<DiscoveredBrotherMachine> onlineMachines;
        /// <summary>
        /// One token shared by every discovery pass; Dispose cancels it once, which signals any
        /// SNMP discoveries started with it.
        /// </summary>
        private readonly CancellationTokenSource tokenSource;
        private readonly IApplicationSettingsProvider settingsProvider;
        private readonly IBrotherHttpsClientFactory brotherHttpsClientFactory;

        /// <summary>
        /// Held for a whole DiscoverAsync pass, including the blocking dispatcher call, so
        /// overlapping scheduler ticks run one after another instead of comparing against the same
        /// onlineMachines at once.
        /// </summary>
        private readonly object discoveryLock;


        /// <summary>
        /// Only safe to access within dispatcher thread.
        /// </summary>
        public ReadOnlyObservableCollection<DiscoveredBrotherMachine> OnlineMachines { get; }


        /// <summary>
        /// Creates the scheduler and subscribes DiscoverAsync but does not start it. Nothing is
        /// discovered until StartBackgroundDiscovery is called, and OnlineMachines stays empty
        /// until the first pass finishes.
        /// </summary>
        public BrotherMachineDiscoverer(TimeSpan discoveryInterval, ISchedulerFactory schedulerFactory, INetworkAdapterManager networkAdapterManager, ISNMPDiscovererFactory snmpDiscovererFactory, IApplicationSettingsProvider settingsProvider, IBrotherHttpsClientFactory brotherHttpsClientFactory)
        {
            this.schedulerFactory = schedulerFactory;
            this.networkAdapterManager = networkAdapterManager;
            this.snmpDiscovererFactory = snmpDiscovererFactory;
            this.settingsProvider = settingsProvider;
            this.brotherHttpsClientFactory = brotherHttpsClientFactory;

            discoveryLock = new object();

            discoveryScheduler = schedulerFactory.CreateIntervalScheduler(discoveryInterval);
            discoveryScheduler.Triggered += DiscoverAsync;

            macAddressComparer = new DiscoveredBrotherMachine.MACAddressComparer();

            onlineMachines = new ObservableCollection<DiscoveredBrotherMachine>();
            // Read-only view over the same list, so callers see every later change and receive its
            // notifications.
            OnlineMachines = new ReadOnlyObservableCollection<DiscoveredBrotherMachine>(onlineMachines);

            tokenSource = new CancellationTokenSource();
        }


        /// <summary>
        /// Stops ticks before cancelling the token, then unsubscribes and returns the scheduler to
        /// the factory. Any exception is swallowed, and the steps after the one that threw do not
        /// run.
        /// </summary>
        public void Dispose()
        {
            try
            {
                discoveryScheduler.Stop();
                tokenSource.Cancel();
                tokenSource.Dispose();
                discoveryScheduler.Triggered -= DiscoverAsync;
                schedulerFactory.Destroy(discoveryScheduler);
            }
            catch (Exception) { }
        }

        public void StartBackgroundDiscovery()
        {
            Log.Info("Brother machine discovery started.");
            discoveryScheduler.Start();
        }

        /// <summary>
        /// Returns a list of all discovered machines filtering those that
        /// Did not respond to Json info/status request.
        /// </summary>
        private async Task<List<DiscoveredBrotherMachine>> DiscoverBrotherMachinesAsync()
        {
            // Creates one SNMP discoverer per broadcast address string; IPAddress.Parse throws on
            // a string it cannot parse, and DiscoverAsync catches that and logs it.
            var snmpDiscoverers = networkAdapterManager.GetBroadcastAdapterIPs().Select(broadcastIP => snmpDiscovererFactory.Create(IPAddress.Parse(broadcastIP))).ToList();


            // Lazy query: all discoveries start together when Task.WhenAll enumerates it, and each
            // asks for the variables in BrotherOIDs.searchVariableIds.
            var snmpDiscoveryTasks = snmpDiscoverers.Select(discoverer => discoverer.DiscoverAsync(BrotherOIDs.searchVariableIds, tokenSource.Token));
            var discoveredSnmpDevices = new List<DiscoveredSNMPDevice>();

            // Flattens the lists from each adapter; a device reachable through two adapters
            // appears twice here and is merged later by MAC.
            foreach (List<DiscoveredSNMPDevice> deviceList in await Task.WhenAll(snmpDiscoveryTasks))
            {
                discoveredSnmpDevices.AddRange(deviceList);
            }


            // Checks all devices concurrently and drops null results (wrong description, failed
            // request, unknown model, missing data). Distinct with macAddressComparer then keeps
            // the first machine per MAC, so two entries sharing one MAC become one.
            var discoveredMachines = (await Task.WhenAll(discoveredSnmpDevices.Select(snmpDevice => InitDiscoveredMachineAsync(snmpDevice)))).Where(discoveredMachine => discoveredMachine != null).Distinct(macAddressComparer).ToList();

            // Reached only after both awaits above complete without throwing.
            foreach (var snmpDiscoverer in snmpDiscoverers)
            {
                snmpDiscovererFactory.Destroy(snmpDiscoverer);
            }

            return discoveredMachines;
        }


        /// <summary>
        /// Scheduler callback that blocks on the async discovery through .Result, so the
        /// scheduler's thread is held for the whole pass.
        /// </summary>
        private void DiscoverAsync(object sender, EventArgs e)
        {
            lock (discoveryLock)
            {
                var discoveredMachines = new List<DiscoveredBrotherMachine>();

                // If discovery throws, discoveredMachines stays empty, so this pass treats every
                // currently online machine as lost.
                try
                {
                    discoveredMachines = DiscoverBrotherMachinesAsync().Result;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Exception during machine discovery");
                }

                // Lazy; it is evaluated when AddRange enumerates it on the dispatcher thread. The
                // replacements before that keep each MAC, so they do not change which machines
                // count as new.
                var newMachines = discoveredMachines.Except(onlineMachines, macAddressComparer);

                // Materialized here, before the dispatcher call changes onlineMachines; it holds
                // the online machines that have no discovered machine with the same MAC.
                var lostMachines = onlineMachines.Except(discoveredMachines, macAddressComparer).ToArray();

                // Invoke blocks until the updates have run on the dispatcher thread, in the order
                // replace, add, remove; each step changes onlineMachines and so notifies its
                // observers.
                Dispatcher.TheDispatcher.Invoke(() =>
                {
                    //Update existing online machines in case that any on them were replaced
                    foreach (DiscoveredBrotherMachine alreadyOnlineMachine in onlineMachines.ToList())
                    {
                        // Matches by MAC with ==, the same key macAddressComparer uses.
                        DiscoveredBrotherMachine matchingDiscoveredMachine = discoveredMachines.FirstOrDefault(discoveredMachine_ => discoveredMachine_.MACAddress == alreadyOnlineMachine.MACAddress);

                        // Full Equals compares every field, so a machine whose IP, free storage,
                        // firmware or any other value changed is swapped for the fresh instance;
                        // an identical one is left in place.
                        if (matchingDiscoveredMachine != null && !matchingDiscoveredMachine.Equals(alreadyOnlineMachine))
                        {
                            onlineMachines.Replace(alreadyOnlineMachine, matchingDiscoveredMachine);
                        }
                    }

                    onlineMachines.AddRange(newMachines);

                    //Remove lost machines in reversed order with indexes
                    for (int i = lostMachines.Length - 1; i >= 0; i--)
                    {
                        // Removes by instance. lostMachines came from onlineMachines itself, and a
                        // lost machine had no MAC match, so it was never replaced above.
                        onlineMachines.Remove(lostMachines[i]);
                    }
                });
            }
        }

        /// <summary>
        /// Returns null to reject a device at any step: wrong description, a status failure other
        /// than 404, an info failure, an unknown model prefix, or a missing MAC, location or IP
        /// value. A 404 on status is tolerated.
        /// </summary>
        private async Task<DiscoveredBrotherMachine> InitDiscoveredMachineAsync(DiscoveredSNMPDevice snmpDevice)
        {
            Variable deviceDescr = snmpDevice.Variables.FirstOrDefault(variable => variable.Id == BrotherOIDs.DeviceDescrOID);
            // Data.ToString() must equal brotherDeviceDescr exactly; a missing description
            // variable also rejects the device.
            if (deviceDescr == null || deviceDescr.Data.ToString() != brotherDeviceDescr)
            {
                return null;
            }

            string macAddress = null;

            var macAddressVariable = snmpDevice.Variables.FirstOrDefault(variable => variable.Id.Equals(BrotherOIDs.PhysAddressOID));
            // The MAC is taken only when the variable is an OctetString. Otherwise macAddress
            // stays null, the HTTPS client is still created with it, and the device is rejected by
            // the final check.
            if (macAddressVariable != null && macAddressVariable.Data is OctetString physAddrOctetString)
            {
                macAddress = DiscoveredSNMPDevice.OctetStringToMACAddress(physAddrOctetString);
            }

            //Now that we found a device that is recognized to be a brother sewing machine through its SNMP data we can ask it for its Json/status over its Https REST API
            var brotherHttpsClient = brotherHttpsClientFactory.Create(macAddress, snmpDevice.IPAddress);

            // Default instance so the 404 branch has a Storage object to write into; a successful
            // call replaces it with the deserialized reply.
            BrotherMachineGetStatusResponse statusResponse = new BrotherMachineGetStatusResponse();

            try
            {
                statusResponse = await brotherHttpsClient.GetStatusAsync();
            }
            catch (HttpException e)
            {
                // Only a 404 is tolerated: the machine is kept, with capacity and free both set to
                // int.MinValue instead of real values.
                if (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    statusResponse.storage.capacity = int.MinValue;
                    statusResponse.storage.free = int.MinValue;
                }
                else
                {
                    Log.Exception(e, $"Failed to get Brother machine status: status code {e.StatusCode}");
                    brotherHttpsClientFactory.Destroy(brotherHttpsClient);
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, "");
                brotherHttpsClientFactory.Destroy(brotherHttpsClient);
                return null;
            }

            BrotherMachineGetInfoResponse infoResponse;

            try
            {
                infoResponse = await brotherHttpsClient.GetInfoAsync();
            }
            catch (HttpException e)
            {
                Log.Exception(e, $"Failed to get Brother machine info: status code {e.StatusCode}");
                return null;
            }
            catch (Exception e)
            {
                Log.Exception(e, "");
                return null;
            }
            finally
            {
                // Runs on success and on both failure returns, so every path past the status call
                // destroys the client exactly once; the status failure paths destroy it
                // themselves.
                brotherHttpsClientFactory.Destroy(brotherHttpsClient);
            }

            //Get machine model based on machine id number
            string model = null;

            // Takes the model number from the first two characters of machineId, so "5412802868"
            // gives 54, which is looked up in KnownBrotherMachineModels.Models. A non-numeric
            // prefix, or a number not in the table, rejects the device.
            if (int.TryParse(infoResponse.machineId.Substring(0, 2), out int machineIdModelNumber))
            {
                if (!KnownBrotherMachineModels.Models.TryGetValue(machineIdModelNumber, out model))
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // The name comes from the SysLocationOID variable, not SysNameOID; if the variable is
            // missing the name is null and the device is rejected below.
            string name = snmpDevice.Variables.FirstOrDefault(variable => variable.Id.Equals(BrotherOIDs.SysLocationOID))?.Data.ToString();
            string ipAddressString = snmpDevice.Variables.FirstOrDefault(variable => variable.Id.Equals(BrotherOIDs.IPAddressOID))?.Data.ToString();

            // oem is the MachineOEM enum, so this gives its enum name as text.
            string machineBrand = infoResponse.oem.ToString();

            // All three values must be present and the IP string must parse. The machine keeps the
            // IP from the SNMP variable, not snmpDevice.IPAddress, which the HTTPS client used.
            if (macAddress != null && name != null && ipAddressString != null && IPAddress.TryParse(ipAddressString, out IPAddress ipAddress))
            {
                // Free storage becomes memoryAvailable and capacity becomes memorySize, so after a
                // status 404 both are int.MinValue.
                return new DiscoveredBrotherMachine(name, macAddress, ipAddress, machineBrand, model, infoResponse.features.needles, statusResponse.storage.free, statusResponse.storage.capacity, infoResponse.features.postsize, infoResponse.version);
            }
            return null;
        }
    }
}
