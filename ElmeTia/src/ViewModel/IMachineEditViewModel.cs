using System;
using System.Windows.Input;
using ElmeTia.ViewModel.Commands.MachineConfig;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Edit window for one configured machine. MachineEditView creates it with
    /// IViewModelFactory.CreateViewModel from the machine view model and destroys it on Dispose.
    /// </summary>
    public interface IMachineEditViewModel : IViewModel, IDisposable
    {
        IMachineConnectionViewModel MachineVM { get; }

        IMachineInfoViewModel MachineInfoVM { get; }

        IDeleteMachineViewModel DeleteMachineVM { get; }

        bool WindowCloseTrigger { get; }

        int SelectedTabIndex { get; set; }

        bool ShowActionButtons { get; }

        ICommand ApplyChangesCommand { get; }

        ApplyMachineConfigCommand ApplyChangesAndCloseCommand { get; }
    }
}
