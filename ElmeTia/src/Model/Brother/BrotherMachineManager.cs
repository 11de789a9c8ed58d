/*
 * Keeps the registered machines, loaded from the database at construction, and marks them
 * connected or disconnected as the discoverer's OnlineMachines changes. Discovered machines are
 * matched to registered ones by using the discovered MAC address as the machine ID. Adding and
 * removing go to the database first and change the in-memory list only when the database reports
 * affected rows; both run on the dispatcher thread through Invoke. Replace notifications copy IP,
 * free memory and firmware into the registered machine and save it.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Database;
using ElmeTia.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Ixsara.Collections;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Maintains a list of <see cref="BrotherMachine"/> objects that contains all Brother machines that
    /// have been registered (i.e. they are in the machines database table).
    /// </summary>
    public class BrotherMachineManager : IBrotherMachineManager
    {
        private readonly IDatabase database;
        private readonly IBrotherMachineDiscoverer brotherMachineDiscoverer;

        private readonly ObservableCollection<BrotherMachine> machines;


        /// <summary>
        /// Only safe to access within dispatcher thread.
        /// </summary>
        public ReadOnlyObservableCollection<BrotherMachine> Machines { get; }


        public BrotherMachineManager(IDatabase database, IBrotherMachineDiscoverer brotherMachineDiscoverer)
        {
            this.database = database;
            this.brotherMachineDiscoverer = brotherMachineDiscoverer;

            // The starting list is whatever the database returns; after that, only AddMachine and
            // RemoveMachine change it.
            machines = new ObservableCollection<BrotherMachine>(database.ReadBrotherMachines());
            Machines = new ReadOnlyObservableCollection<BrotherMachine>(machines);

            ((INotifyCollectionChanged)brotherMachineDiscoverer.OnlineMachines).CollectionChanged += OnlineMachinesChanged;

            // Discovery is started after the handler is subscribed, so its changes reach
            // OnlineMachinesChanged; machines already online are then applied by the loop below.
            brotherMachineDiscoverer.StartBackgroundDiscovery();

            // Applies machines that were already online before this manager subscribed.
            foreach (DiscoveredBrotherMachine onlineDiscoveredBrotherMachine in brotherMachineDiscoverer.OnlineMachines)
            {
                HandleMachineFound(onlineDiscoveredBrotherMachine);
            }
        }


        /// <summary>
        /// Only unsubscribes; the discoverer is not stopped or disposed here.
        /// </summary>
        public void Dispose()
        {
            ((INotifyCollectionChanged)brotherMachineDiscoverer.OnlineMachines).CollectionChanged -= OnlineMachinesChanged;
        }


        /// <summary>
        /// Only safe to call within dispatcher thread.
        /// </summary>
        public void AddMachine(BrotherMachine newMachine)
        {
            // machines changes only when the database reports at least one affected row; entries
            // are matched to newMachine by ID.
            Dispatcher.TheDispatcher.Invoke(() =>
            {
                if (database.InsertOrUpdateBrotherMachine(newMachine) > 0)
                {
                    machines.AddOrReplace(newMachine, machine => machine.ID == newMachine.ID);

                    Log.Info("Added machine (ID: " + newMachine.ID + ")");
                }
            });
        }

        /// <summary>
        /// Only safe to call within dispatcher thread.
        /// </summary>
        public void RemoveMachine(string ID)
        {
            // An unknown ID throws inside the Invoke delegate; a database count of zero leaves the
            // list unchanged without an error.
            Dispatcher.TheDispatcher.Invoke(() =>
            {
                BrotherMachine machine = machines.FirstOrDefault(m => m.ID == ID);
                if (machine != null)
                {
                    if (database.RemoveBrotherMachine(machine) > 0)
                    {
                        machines.Remove(machine);

                        Log.Info("Removed Brother machine (ID: " + ID + ")");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Cannot remove machine (ID " + ID + "). Not found.");
                }
            });
        }

        /// <summary>
        /// Thread safe.
        /// </summary>
        public BrotherMachine GetMachine(string ID)
        {
            // Looks up by ID. The discovery handlers pass a MAC address here, so a registered
            // machine is tracked only if its ID equals its MAC.
            return machines.FirstOrDefault(machine => machine.ID == ID);
        }


        /// <summary>
        /// Translates collection notifications into found, lost and updated calls. Any action other
        /// than Add, Remove, a one-for-one Replace with matching MACs, or Reset throws
        /// InvalidOperationException on the thread that raised the event.
        /// </summary>
        private void OnlineMachinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //E.g. brotherMachineDiscoverer.OnlineMachines.Add(discoveredBrotherMachine)
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    HandleMachineFound(newItem as DiscoveredBrotherMachine);
                }
            }

            //E.g. brotherMachineDiscoverer.OnlineMachines.Remove(discoveredBrotherMachine)
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    HandleMachineLost(oldItem as DiscoveredBrotherMachine);
                }
            }

            //E.g. brotherMachineDiscoverer.OnlineMachines[0] = discoveredBrotherMachine;
            else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null && e.OldItems != null)
            {
                // Only a one-for-one swap that keeps the MAC counts as an update, such as the
                // discoverer replacing an instance whose IP changed.
                if (e.OldItems.Count == 1 && e.NewItems.Count == 1)
                {
                    if (e.OldItems[0] is DiscoveredBrotherMachine oldMachine)
                    {
                        if (e.NewItems[0] is DiscoveredBrotherMachine newMachine && oldMachine.MACAddress == newMachine.MACAddress)
                        {
                            HandleMachineUpdated(newMachine);
                            return;
                        }
                    }
                }
                throw new InvalidOperationException("Unhandled multiple replacement change notification");
            }

            //E.g. brotherMachineDiscoverer.OnlineMachines.Clear() or where multiple items are removed or added
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no item list, so every registered machine is marked disconnected
                // through the BrotherMachine overload of HandleMachineLost.
                foreach (BrotherMachine machine in Machines)
                {
                    HandleMachineLost(machine);
                }
            }
            else
            {
                throw new InvalidOperationException("Unhandled online machines change notification");
            }
        }

        /// <summary>
        /// Only registered machines change; a discovered machine with no registered match is
        /// ignored. It sets the IP and Connected status but not memory or firmware, which only
        /// Replace notifications copy.
        /// </summary>
        private void HandleMachineFound(DiscoveredBrotherMachine discoveredMachine)
        {
            BrotherMachine machine = GetMachine(discoveredMachine.MACAddress);

            //Machine is registered in the DB have to find out what is its stored Name..
            if (machine != null)
            {
                machine.IPAddress = discoveredMachine.IPAddress;
                machine.NetworkStatus = MachineConnectionNetworkStatus.Connected;

                Log.Debug($"Found LAN connection to machine '{machine.Name}' (ID: {machine.ID}) at {machine.IPAddress}");
            }
        }

        /// <summary>
        /// Looks up the registered machine by MAC; GetMachine returns null for an unregistered one,
        /// and the other overload ignores null.
        /// </summary>
        private void HandleMachineLost(DiscoveredBrotherMachine discoveredMachine)
        {
            HandleMachineLost(GetMachine(discoveredMachine.MACAddress));
        }

        /// <summary>
        /// Unlike the found and lost handlers, this also writes the machine to the database; it
        /// does not change NetworkStatus.
        /// </summary>
        private void HandleMachineUpdated(DiscoveredBrotherMachine discoveredMachine)
        {
            BrotherMachine machine = GetMachine(discoveredMachine.MACAddress);

            if (machine != null)
            {
                machine.IPAddress = discoveredMachine.IPAddress;
                machine.MemoryAvailable = discoveredMachine.MemoryAvailable;
                machine.FirmwareVersion = discoveredMachine.FirmwareVersion;

                //If those were what changes we need to update DB as well!
                database.InsertOrUpdateBrotherMachine(machine);
            }

        }

        /// <summary>
        /// Clears the IP and sets Disconnected in memory only; the database is not updated.
        /// </summary>
        private void HandleMachineLost(BrotherMachine machine)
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
