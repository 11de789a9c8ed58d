using System;
using System.Collections.ObjectModel;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Finds the Brother machines on the LAN in the background.
    /// </summary>
    public interface IBrotherMachineDiscoverer : IDisposable
    {
        ReadOnlyObservableCollection<DiscoveredBrotherMachine> OnlineMachines { get; }

        void StartBackgroundDiscovery();
    }
}
