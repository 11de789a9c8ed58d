using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Tracks the Happy machines that have connected and holds a client for each.
    /// </summary>
    public interface IHappyMachineDiscoverer : IDisposable
    {
        ReadOnlyObservableCollection<DiscoveredHappyMachine> OnlineMachines { get; }

        void StartBackgroundDiscovery();
        Task<IHappyMachineClient> GetClientAsync(string machineID);
    }
}
