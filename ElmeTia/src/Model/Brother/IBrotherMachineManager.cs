using System;
using System.Collections.ObjectModel;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Keeps the registered Brother machines and their connection state.
    /// </summary>
    public interface IBrotherMachineManager : IDisposable
    {
        ReadOnlyObservableCollection<BrotherMachine> Machines { get; }

        void AddMachine(BrotherMachine newMachine);
        void RemoveMachine(string ID);
        BrotherMachine GetMachine(string ID);
    }
}
