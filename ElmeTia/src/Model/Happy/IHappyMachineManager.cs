using System;
using System.Collections.ObjectModel;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Keeps the registered Happy machines and their connection state.
    /// </summary>
    public interface IHappyMachineManager : IDisposable
    {
        ReadOnlyObservableCollection<HappyMachine> Machines { get; }

        HappyMachine GetMachine(string ID);
        void AddMachine(HappyMachine machine);
        void RemoveMachine(string ID);
    }
}
