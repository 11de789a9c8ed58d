/*
 * Discoverer that finds nothing: its members are empty or no-ops, and GetClientAsync always yields
 * null.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    class NullHappyMachineDiscoverer : IHappyMachineDiscoverer
    {
        /// <summary>
        /// Each read builds a new empty collection, so handlers attached to one instance never
        /// receive changes, and two reads never return the same object.
        /// </summary>
        public ReadOnlyObservableCollection<DiscoveredHappyMachine> OnlineMachines => new ReadOnlyObservableCollection<DiscoveredHappyMachine>(new ObservableCollection<DiscoveredHappyMachine>());

        public void Dispose()
        {

        }

        /// <summary>
        /// Returns a completed task that yields null.
        /// </summary>
        public Task<IHappyMachineClient> GetClientAsync(string machineID)
        {
            return Task.FromResult<IHappyMachineClient>(null);
        }

        public void HoldAllMachines(bool hold)
        {
        }

        public void HoldMachines(List<string> machineIDs)
        {
        }

        public void StartBackgroundDiscovery()
        {
        }
    }
}
