/*
 * Keeps open TCP connections to Happy machines that the listener has identified, keyed by MAC
 * address, so uploads can reuse them. Each identified connection is either stored, when hold-all
 * mode is on or its MAC is on the hold list, or closed at once, and ConnectionHeld or
 * ConnectionReleased reports the outcome. StartBackgroundDiscovery starts a loop that probes each
 * stored non-null client every 30 seconds and drops dead ones. The probe takes the per-machine
 * lock that the uploader also takes. One cancellation token stops both that loop and the listener,
 * and Dispose cancels it and releases the stored clients.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using DraneZa;

namespace ElmeTia.Model.Happy
{
    public class HappyMachineConnections : IHappyMachineConnections
    {
        private readonly CancellationTokenSource tokenSource;
        private readonly IHappyMachineTCPListener happyMachineTCPListener;
        private readonly IMachineLockRegistry machineLockRegistry;
        private readonly IEqualityComparer<DiscoveredHappyMachine> macAddressComparer;
        /// <summary>
        /// Maps MAC address to the held client. It is concurrent because the listener's accept
        /// thread, the probe loop and the public methods all read and change it.
        /// </summary>
        private readonly ConcurrentDictionary<string, TcpClient> machineTcpClientRegistry;
        /// <summary>
        /// This is the hold list of MAC addresses. It is null until SetMachinesToHoldConnection is
        /// first called, and it stores the caller's list reference, so later changes to that list
        /// are seen here.
        /// </summary>
        private List<string> machinesToHoldConnectionIDs;
        /// <summary>
        /// When true, every identified machine is held whether or not it is on the hold list.
        /// </summary>
        private bool holdMachineConnections;
        public event EventHandler<DiscoveredHappyMachine> ConnectionInitiated;
        public event EventHandler<string> ConnectionHeld;
        public event EventHandler<string> ConnectionReleased;
        public event EventHandler HoldConnectionsRequested;

        public HappyMachineConnections(IHappyMachineTCPListener happyMachineTCPListener, IMachineLockRegistry machineLockRegistry)
        {
            this.happyMachineTCPListener = happyMachineTCPListener;
            this.machineLockRegistry = machineLockRegistry;
            macAddressComparer = new DiscoveredHappyMachine.MACAddressComparer();
            // Every identification from the listener flows through HandleMachineFound until
            // Dispose unsubscribes.
            happyMachineTCPListener.ConnectionInitiated += HandleMachineFound;
            machineTcpClientRegistry = new ConcurrentDictionary<string, TcpClient>();
            tokenSource = new CancellationTokenSource();
        }

        public void Dispose()
        {
            try
            {
                // Unsubscribing first stops new clients from being added while the registry is
                // emptied below.
                happyMachineTCPListener.ConnectionInitiated -= HandleMachineFound;
                // Cancels the token shared by the probe loop, the listener and any GetClientAsync
                // that is waiting.
                tokenSource.Cancel();

                // Enumerating a ConcurrentDictionary while RemoveClient deletes from it does not
                // throw, and each removal raises ConnectionReleased.
                foreach (var item in machineTcpClientRegistry)
                {
                    RemoveClient(item.Key);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public void StartBackgroundDiscovery()
        {
            // The probe loop runs on the thread pool and is not awaited, and it ends when the
            // token is cancelled.
            Task.Run(async () => { await CheckConnectionsAsync(tokenSource.Token); });
            happyMachineTCPListener.StartListening(tokenSource.Token);
            Log.Debug("Happy machine discovery started");
        }

        public void SetMachinesToHoldConnection(List<string> machineIDs)
        {
            machinesToHoldConnectionIDs = machineIDs;

            // Iterates a snapshot so RemoveClient can delete entries mid-loop. Each registered
            // machine is either closed and released or, if still listed, announced again through
            // ConnectionHeld.
            foreach (var machineClient in machineTcpClientRegistry.ToList())
            {
                if (!machineIDs.Contains(machineClient.Key))
                {
                    // Clients that are off the new list are closed even while hold-all mode is on.
                    RemoveClient(machineClient.Key);
                }
                else
                {
                    ConnectionHeld?.Invoke(this, machineClient.Key);
                }
            }
        }

        /// <summary>
        /// Turning hold-all on only affects machines identified afterwards and raises
        /// HoldConnectionsRequested. Turning it off closes every held client not on the hold list,
        /// and it expects SetMachinesToHoldConnection to have been called first because the list is
        /// read here without a null check.
        /// </summary>
        public void SetHoldMachineConnections(bool holdMachineConnections)
        {
            this.holdMachineConnections = holdMachineConnections;
            if (holdMachineConnections)
            {
                HoldConnectionsRequested?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                foreach (var machineClient in machineTcpClientRegistry.ToList())
                {
                    if (!machinesToHoldConnectionIDs.Contains(machineClient.Key))
                    {
                        RemoveClient(machineClient.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Polls the registry for the machine's client rather than opening a connection, so
        /// machineID must be the MAC address that serves as the key. With attemptLimit at 15 the
        /// lookup runs 16 times with a 2-second wait after each miss, so a machine that never
        /// appears returns null after about 32 seconds. Cancelling the token makes Task.Delay throw
        /// TaskCanceledException to the caller.
        /// </summary>
        public async Task<TcpClient> GetClientAsync(string machineID)
        {
            var attempts = 0;
            var attemptLimit = 15;

            while (attempts <= attemptLimit)
            {
                if (machineTcpClientRegistry.TryGetValue(machineID, out var connectionClient))
                {
                    Log.Debug($"Getting client for {machineID}");
                    return connectionClient;
                }

                attempts++;

                await Task.Delay(TimeSpan.FromSeconds(2), tokenSource.Token);

                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }
            }

            Log.Error($"Could not obtain client for {machineID}");

            return null;
        }

        /// <summary>
        /// Runs on the listener's accept thread for each identified connection, and
        /// ConnectionInitiated is raised for every machine before the hold decision.
        /// </summary>
        private void HandleMachineFound(object sender, ConnectionInitiatedEventArgs discoveredMachineEventArgs)
        {
            var machine = discoveredMachineEventArgs.DiscoveredMachine;
            ConnectionInitiated?.Invoke(this, machine);

            if (holdMachineConnections || (machinesToHoldConnectionIDs?.Contains(machine.MACAddress) ?? false))
            {
                // A machine that reconnects replaces its entry, and the replaced client is closed
                // so only one socket per MAC stays open.
                machineTcpClientRegistry.AddOrUpdate(machine.MACAddress,
                                                     discoveredMachineEventArgs.Client,
                                                     (key, oldClient) =>
                                                     {
                                                         oldClient?.Close();
                                                         return discoveredMachineEventArgs.Client;
                                                     });

                ConnectionHeld?.Invoke(this, machine.MACAddress);
                Log.Debug($"Holding client for {machine.MACAddress}");
            }
            else
            {
                // Unheld connections are closed right after identification. Client is null for the
                // mock listener, hence the ?. operator.
                discoveredMachineEventArgs.Client?.Close();
                ConnectionReleased?.Invoke(this, machine.MACAddress);
            }
        }

        /// <summary>
        /// Closes and unregisters one client. ConnectionReleased fires only when an entry was
        /// actually removed, while the debug line is logged either way. Exceptions from Close or
        /// from event handlers are logged rather than thrown, so the loops calling this keep going.
        /// </summary>
        private void RemoveClient(string machineID)
        {
            try
            {
                if (machineTcpClientRegistry.TryRemove(machineID, out var client))
                {
                    client?.Close();
                    ConnectionReleased?.Invoke(this, machineID);
                }

                Log.Debug($"Removed client for {machineID}");
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error closing TCP client.");
            }
        }

        /// <summary>
        /// On each pass it drains pending bytes from a held client, sends the initiate command and
        /// reads one reply. A zero-byte read, a disconnected client or an IOException, which
        /// includes a read timeout, removes the machine. Surviving machines are announced again
        /// through ConnectionHeld.
        /// </summary>
        private async Task CheckConnectionsAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (var machineClient in machineTcpClientRegistry.ToList())
                {
                    // Null clients, as the mock listener supplies, are never probed or announced
                    // again.
                    if (machineClient.Value != null)
                    {
                        // The per-machine lock keeps this probe from interleaving with an upload
                        // on the same stream, and a continue inside the using still disposes the
                        // lock.
                        using (await machineLockRegistry.AcquireMachineLockAsync(machineClient.Key))
                        {
                            var buffer = new byte[HappyMachineConstants.READ_BUFFER_SIZE];

                            try
                            {
                                var stream = machineClient.Value.GetStream();
                                // Stale bytes are discarded so the next read sees only the reply
                                // to this probe.
                                while (stream.DataAvailable)
                                {
                                    stream.Read(buffer, 0, buffer.Length);
                                }

                                stream.Write(HappyMachineConstants.initiateCommandData,
                                             0,
                                             HappyMachineConstants.initiateCommandData.Length);

                                var bytesRead = stream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0 || machineClient.Value.Connected == false)
                                {
                                    Log.Debug($"Maintenance: Machine {machineClient.Key} went offline. Removing...)");
                                    RemoveClient(machineClient.Key);
                                    continue;
                                }
                            }
                            catch (IOException)
                            {
                                Log.Debug($"Maintenance: Machine {machineClient.Key} went offline. Removing...)");
                                RemoveClient(machineClient.Key);
                                continue;
                            }
                            catch (InvalidOperationException)
                            {
                                // The client was closed; drop it only if it is still the registered one.
                                if (machineTcpClientRegistry.TryGetValue(machineClient.Key, out var currentClient) && currentClient == machineClient.Value)
                                {
                                    RemoveClient(machineClient.Key);
                                }
                                continue;
                            }
                        }

                        // Raised after the lock has been released.
                        ConnectionHeld?.Invoke(this, machineClient.Key);
                        Log.Debug($"Maintenance: machine {machineClient.Key} is still online.");
                    }
                }

                // ContinueWith swallows the cancellation exception from Task.Delay, so cancelling
                // ends the loop through the while condition instead of faulting the task.
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken).ContinueWith(_ => { });
            }
        }
    }
}
