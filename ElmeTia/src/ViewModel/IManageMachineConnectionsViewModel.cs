/*
 * Manages a bindable collection of machine connections, with a settable selection, an edit command
 * and a view-mode switch handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    public interface IManageMachineConnectionsViewModel : IViewModel, IDisposable
    {
        ObservableCollection<IMachineConnectionViewModel> Connections { get; }
        IMachineConnectionViewModel SelectedConnection { get; set; }
        ICommand EditConnectionCommand { get; }

        void HandleSwitchViewMode();
    }
}
