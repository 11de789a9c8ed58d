using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ElmeTia.ViewModel.Commands.MachineConfig;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Add-machine window. Public although its implementation is internal, because the view takes
    /// it in its constructor.
    /// </summary>
    public interface IMachineSetupViewModel : IViewModel, IDisposable
    {
        SetupMachineCommand SetupMachineCommand { get; }

        ICommand HelpLinkCommand { get; }

        ICommand MachineConnectionHelpCommand { get; }

        /// <summary>
        /// The format list of the selected machine's brand; null until a machine is selected.
        /// </summary>
        IOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        bool CommercialMachinesSupported { get; }

        IDiscoveredMachineViewModel SelectedMachine { get; set; }

        bool IsMachineSelected { get; }

        bool WindowCloseTrigger { get; }

        ObservableCollection<IDiscoveredMachineViewModel> DiscoveredMachines { get; }
    }
}
