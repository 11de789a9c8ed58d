/*
 * Manager that holds no machines: adding and removing do nothing, and lookups return null.
 */
using ElmeTia.ViewModel;
using System.Collections.ObjectModel;

namespace ElmeTia.Model.Happy
{
    class NullHappyMachineManager : IHappyMachineManager
    {
        public ReadOnlyObservableCollection<HappyMachine> Machines
        {
            get
            {
                // A fresh empty collection on every read, so a machine passed to AddMachine never
                // appears here.
                return new ReadOnlyObservableCollection<HappyMachine>(new ObservableCollection<HappyMachine>());
            }
        }

        public void AddMachine(HappyMachine machine)
        {
        }

        public void Dispose()
        {
        }

        public HappyMachine GetMachine(string id)
        {
            return null;
        }

        public void RemoveMachine(string id)
        {
        }
    }
}
