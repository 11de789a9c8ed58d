using ElmeTia.Logging;
using ElmeTia.Model.Database;
using ElmeTia.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Ixsara.Collections;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Sync management for Happy machines. Like <see cref="IHappyMachineDiscoverer"/> this
    /// should be a singleton object thanks to its discoverer dependency, presenting the user with
    /// a single up-to-date list of known Happy machines. Use a <see cref="IHappyMachineClientFactory"/>
    /// to directly communicate with a Happy machine to upload data and perform station changes.
    /// </summary>
    /// <remarks>
    /// Normal caveat about <see cref="IDisposable"/> semantics - ensure this object is disposed
    /// off to prevent the object staying in memory via
    /// <see cref="IHappyMachineDiscoverer.OnlineMachines"/>
    /// </remarks>
    public class HappyMachineManager : IHappyMachineManager, IDisposable
    {
        private readonly ObservableCollection<HappyMachine> machines;

        public ReadOnlyObservableCollection<HappyMachine> Machines { get; }
        private readonly IDatabase database;
        private readonly IHappyMachineDiscoverer happyMachineDiscoverer;

        public HappyMachineManager(IDatabase database,
                                   IHappyMachineDiscoverer happyMachineDiscoverer)
        {
            this.database = database;
            this.happyMachineDiscoverer = happyMachineDiscoverer;

            machines = new ObservableCollection<HappyMachine>(database.ReadHappyMachines());
            Machines = new ReadOnlyObservableCollection<HappyMachine>(machines);

            ((INotifyCollectionChanged)happyMachineDiscoverer.OnlineMachines).CollectionChanged += OnlineMachinesChanged;
            happyMachineDiscoverer.StartBackgroundDiscovery();
        }


        public void Dispose()
        {
            ((INotifyCollectionChanged)happyMachineDiscoverer.OnlineMachines).CollectionChanged -= OnlineMachinesChanged;
        }

        public HappyMachine GetMachine(string ID)
        {
            return machines.FirstOrDefault(machine => machine.ID == ID);
        }

        /// <summary>
        /// Add a given machine (matches on ID) and save it to the database. If the given machine
        /// (matching by ID) exists, update it.
        /// </summary>
        public void AddMachine(HappyMachine machine)
        {
            Dispatcher.TheDispatcher.Invoke(() =>
            {
                if (database.InsertOrUpdateHappyMachine(machine) > 0)
                {
                    machines.AddOrReplace(machine, m => m.ID == machine.ID);
                    Log.Info("Added Happy machine (ID: " + machine.ID + ")");
                }
            });
        }

        /// <summary>
        /// Remove a known machine and remove it from the database. Throws if the given machine
        /// doesn't exist.
        /// </summary>
        public void RemoveMachine(string ID)
        {
            Dispatcher.TheDispatcher.Invoke(() =>
            {
                var machine = machines.FirstOrDefault(m => m.ID == ID);
                if (machine != null)
                {
                    if (database.RemoveHappyMachine(machine) > 0)
                    {
                        machines.Remove(machine);
                        Log.Info("Removed Happy machine (ID: " + ID + ")");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Cannot remove Happy machine (ID " + ID + "). Not found.");
                }
            });
        }

        private void OnlineMachinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                // Machine added, brand new
                foreach (var newItem in e.NewItems)
                {
                    HandleMachineFound(newItem as DiscoveredHappyMachine);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                // Machine removed, gone off the network
                foreach (var oldItem in e.OldItems)
                {
                    HandleMachineLost(oldItem as DiscoveredHappyMachine);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace &&
                     e.NewItems != null && e.OldItems != null)
            {
                if (e.OldItems.Count == 1 && e.NewItems.Count == 1)
                {
                    var oldItem = e.OldItems[0] as DiscoveredHappyMachine;
                    if (oldItem != null)
                    {
                        var newItem = e.NewItems[0] as DiscoveredHappyMachine;
                        if (newItem != null &&
                            oldItem.MACAddress == newItem.MACAddress)
                        {
                            HandleMachineUpdated(newItem);
                            return;
                        }
                    }
                }

                throw new InvalidOperationException("Unhandled multiple replacement change notification");
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Got a reset - consider all our current machines gone
                foreach (var machine in Machines)
                {
                    HandleMachineLost(machine);
                }
            }
            else
            {
                throw new InvalidOperationException("Unhandled online machines change notification");
            }
        }

        private void HandleMachineFound(DiscoveredHappyMachine discoveredMachine)
        {
            var machine = GetMachine(discoveredMachine.MACAddress);

            // Update its network status, don't change any other field.
            if (machine != null)
            {
                machine.IPAddress = discoveredMachine.IPAddress;
                machine.NetworkStatus = MachineConnectionNetworkStatus.Connected;
                Log.Debug($"Found LAN connection to machine '{machine.Name}' (ID: {machine.ID}) at {machine.IPAddress}");
            }
        }

        private void HandleMachineLost(DiscoveredHappyMachine discoveredMachine)
        {
            HandleMachineLost(GetMachine(discoveredMachine.MACAddress));
        }

        private void HandleMachineUpdated(DiscoveredHappyMachine discoveredMachine)
        {
            var machine = GetMachine(discoveredMachine.MACAddress);

            if (machine != null)
            {
                machine.IPAddress = discoveredMachine.IPAddress;
                machine.Name = discoveredMachine.Name;
                machine.NetworkStatus = MachineConnectionNetworkStatus.Connected;
                database.InsertOrUpdateHappyMachine(machine);
            }
        }

        private void HandleMachineLost(HappyMachine machine)
        {
            if (machine != null)
            {
                machine.IPAddress = null;
                machine.NetworkStatus = MachineConnectionNetworkStatus.Disconnected;
                Log.Debug("Lost LAN connection to machine '" + machine.Name + "' (ID: " + machine.ID + ")");
            }
        }
    }
}
