/*
 * Keeps the list of reachable machines and one client per machine, keyed by MAC address. The
 * listener reports each new connection through ConnectionInitiated, and the handler adds or
 * replaces the machine's list entry on the dispatcher and swaps the client into the registry,
 * closing any previous one. Upload failures come back through each client's UploadError, and a
 * machine that then fails a connection check is dropped from both registry and list. Callers fetch
 * a client by MAC with GetClientAsync, which waits for discovery to catch up.
 */
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixsara.Collections;

namespace ElmeTia.Model.Happy
{
    public class HappyMachineDiscoverer : IHappyMachineDiscoverer
    {
        private readonly CancellationTokenSource tokenSource;
        private readonly IHappyMachineListener happyMachineListener;
        private readonly IHappyMachineClientFactory happyMachineClientFactory;
        private readonly IMachineLockRegistry machineLockRegistry;
        /// <summary>
        /// Maps MAC address to live client; the MAC string is also the machine ID that callers pass
        /// in.
        /// </summary>
        private readonly ConcurrentDictionary<string, IHappyMachineClient> machineClientRegistry;
        private readonly ObservableCollection<DiscoveredHappyMachine> onlineMachines;
        /// <summary>
        /// Serialises the find-then-change steps on onlineMachines between the found handler and
        /// the error handler.
        /// </summary>
        private readonly object onlineMachinesLock;

        public ReadOnlyObservableCollection<DiscoveredHappyMachine> OnlineMachines { get; }

        public HappyMachineDiscoverer(IHappyMachineListener happyMachineListener, 
            IHappyMachineClientFactory happyMachineClientFactory,
            IMachineLockRegistry machineLockRegistry)
        {
            this.happyMachineListener = happyMachineListener;
            this.happyMachineClientFactory = happyMachineClientFactory;
            this.machineLockRegistry = machineLockRegistry;
            this.machineClientRegistry = new ConcurrentDictionary<string, IHappyMachineClient>();
            this.tokenSource = new CancellationTokenSource();
            this.onlineMachinesLock = new object();
            onlineMachines = new ObservableCollection<DiscoveredHappyMachine>();
            OnlineMachines = new ReadOnlyObservableCollection<DiscoveredHappyMachine>(onlineMachines);
            happyMachineListener.ConnectionInitiated += HandleMachineFound;
        }

        /// <summary>
        /// Cancels the token shared with the listener and GetClientAsync, unsubscribes, then closes
        /// and destroys every registered client. ConcurrentDictionary allows removing entries while
        /// enumerating. An exception from any step skips the steps after it and is only logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                tokenSource.Cancel();
                tokenSource.Dispose();

                happyMachineListener.ConnectionInitiated -= HandleMachineFound;
                foreach (var kvp in machineClientRegistry)
                {
                    RemoveClient(kvp.Key);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
        }

        public void StartBackgroundDiscovery()
        {
            happyMachineListener.StartListening(tokenSource.Token);
            Log.Debug("Happy machine discovery started");
        }

        /// <summary>
        /// Polls the registry every two seconds, making 16 lookups (attempts 0 to 15) with a delay
        /// after each miss, so an unknown ID returns null after about 32 seconds. Cancelling the
        /// token during a delay makes Task.Delay throw, so the caller then gets an
        /// OperationCanceledException rather than null.
        /// </summary>
        public async Task<IHappyMachineClient> GetClientAsync(string machineID)
        {
            var attempts = 0;
            while (attempts <= 15)
            {
                if (machineClientRegistry.TryGetValue(machineID, out var client))
                {
                    return client;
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
        /// The list update runs on the dispatcher inside the lock, and an entry with the same MAC
        /// is passed to Replace with the new record, so Add runs only for a new MAC. The registry
        /// then stores the new client, and an older client for that MAC is unsubscribed, closed and
        /// destroyed.
        /// </summary>
        private void HandleMachineFound(object sender, IHappyMachineClient happyMachineClient)
        {
            var discoveredMachine = happyMachineClient.GetDiscoveredHappyMachine();
            happyMachineClient.UploadError += HandleClientUploadError;

            lock (onlineMachinesLock)
            {
                Dispatcher.TheDispatcher.Invoke(new Action(() => 
                {
                    var existingMachine = onlineMachines.FirstOrDefault(onlineMachine => discoveredMachine.MACAddress == onlineMachine.MACAddress);
                    if (existingMachine != null)
                    {
                        onlineMachines.Replace(existingMachine, discoveredMachine);
                    }
                    else
                    {
                        onlineMachines.Add(discoveredMachine);
                    }
                }));
            }

            machineClientRegistry.AddOrUpdate(discoveredMachine.MACAddress, happyMachineClient, (key, oldClient) =>
            {
                CleanupClient(oldClient);
                return happyMachineClient;
            });
        }

        /// <summary>
        /// Does nothing when the ID is not registered.
        /// </summary>
        private void RemoveClient(string machineID)
        {
            if (machineClientRegistry.TryRemove(machineID, out var client))
            {
                ReleaseClient(machineID, client);
            }
        }

        /// <summary>
        /// For a client already taken out of the registry. Close errors are logged, not thrown.
        /// </summary>
        private void ReleaseClient(string machineID, IHappyMachineClient client)
        {
            try
            {
                CleanupClient(client);                    
                Log.Debug($"Removed client for {machineID}");
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error closing  client.");
            }
        }

        /// <summary>
        /// Used both for removed clients and for clients replaced by AddOrUpdate; exceptions
        /// propagate to the caller.
        /// </summary>
        private void CleanupClient(IHappyMachineClient client)
        {
            client.UploadError -= HandleClientUploadError;
            client.Close();
            happyMachineClientFactory.Destroy(client);
        }

        /// <summary>
        /// This is async void, so the raising client does not wait past the first await, and every
        /// exception is caught and logged here. A Busy error means the machine answered, so nothing
        /// is done, and a null e from a non-protocol failure counts as not busy. Otherwise the
        /// machine lock is taken and the connection is rechecked; only on failure is this client
        /// removed, released and its list entry dropped.
        /// </summary>
        private async void HandleClientUploadError(object sender, HappyMachineErrorEventArgs e)
        {
            try
            {
                var machineBusy = e is { } && e.Error == HappyMachineError.Busy;
                if (sender is IHappyMachineClient client && !machineBusy)
                {
                    var machineID = GetMachineIDFromClient(client);
                    if (string.IsNullOrEmpty(machineID))
                    {
                        Log.Error("Upload error for client not held in registry");
                        return;
                    }

                    using (await machineLockRegistry.AcquireMachineLockAsync(machineID))
                    {
                        try
                        {
                            if (client.CheckConnection())
                            {
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A throwing check is logged and then handled like a failed one, so
                            // the removal below still runs.
                            Log.Exception(ex, "");
                        }

                        // Only this client is removed; a newer client registered for the same
                        // machine stays, together with its online entry.
                        if (!machineClientRegistry.TryRemove(new KeyValuePair<string, IHappyMachineClient>(machineID, client)))
                        {
                            return;
                        }

                        Log.Debug($"Upload failure: Machine {machineID} went offline. Removing...)");
                        ReleaseClient(machineID, client);

                        lock (onlineMachinesLock)
                        {
                            Dispatcher.TheDispatcher.Invoke(new Action(() =>
                            {
                                // machineID is a MAC, because registry keys are MAC addresses.
                                var existingMachine = onlineMachines.FirstOrDefault(onlineMachine => onlineMachine.MACAddress == machineID);
                                if (existingMachine != null)
                                {
                                    onlineMachines.Remove(existingMachine);
                                    Log.Debug($"Lost machine {existingMachine.MACAddress}");
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
        }

        /// <summary>
        /// Reverse lookup over a snapshot of the registry; when no entry holds this client, the
        /// null key of the default pair is returned.
        /// </summary>
        private string GetMachineIDFromClient(IHappyMachineClient client)
        {
            return machineClientRegistry.ToArray().FirstOrDefault(kvp => kvp.Value == client).Key;
        }
    }
}
