/*
 * Sets up the new-device setup window. It creates its commands through the command manager, bound
 * to this instance, and builds four step view models through the factory. Every step view model
 * gets the same setup context, so they share setup state through it. Dispose releases the commands
 * and returns all four step view models to the factory.
 */
using System.Windows.Input;

using ElmeTia.Model.Product;
using ElmeTia.Model;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using ElmeTia.Logging;
using ElmeTia.View;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel
{
    public sealed class DeviceSetupViewModel : ObservableObject, IDeviceSetupViewModel
    {
        private readonly IRelayCommandManager relayCommandManager;
        private readonly IViewModelFactory viewModelFactory;

        public NetworkInformationViewModel CustomNetwork { get; }

        public IDeviceSetupContext DeviceSetupContext { get; }
        
        public ISelectNetworkViewModel SelectNetworkVM { get; }
        public ISelectUnconfiguredDeviceViewModel SelectUnconfiguredDeviceVM { get; }
        
        public IConfigureNetworkViewModel ConfigureNetworkVM { get; }

        public IDeviceOptionsViewModel DeviceOptionsVM { get; }
        
        public ICommand HelpLinkCommand { get; }

        public ICommand SelectNetworkCommand { get; }
        public ICommand RestoreNetworkListSelectionCommand { get; }

        public ICommand ClearSelectedDeviceCommand { get; }
        public CallbackRelayCommand<IDeviceSetupContext> InitialiseUnconfiguredDeviceCommand { get; }

        public CallbackRelayCommand<DeviceSetupValues> ConnectCommand { get; }

        public DeviceSetupViewModel(
            IDeviceSetupContext deviceSetupContext,
            IRelayCommandManager relayCommandManager,
            IViewModelFactory viewModelFactory)
        {
            this.relayCommandManager = relayCommandManager;
            this.viewModelFactory = viewModelFactory;

            // Declared as NetworkInformationViewModel but built as
            // CustomNetworkInformationViewModel; it is created here directly, not by the factory,
            // and Dispose does not destroy it.
            CustomNetwork = new CustomNetworkInformationViewModel();

            HelpLinkCommand = relayCommandManager.MakeCommand<OpenHelpLinkCommand>(this);
            SelectNetworkCommand = relayCommandManager.MakeCommand<SelectNetworkCommand>(this);
            RestoreNetworkListSelectionCommand = relayCommandManager.MakeCommand<RestoreNetworkListSelectionCommand>(this);
            ClearSelectedDeviceCommand = relayCommandManager.MakeCommand<ClearSelectedDeviceCommand>(this);
            InitialiseUnconfiguredDeviceCommand = relayCommandManager.MakeCommand<InitialiseUnconfiguredDeviceCommand>(this);
            ConnectCommand = relayCommandManager.MakeCommand<ApplyDeviceSetupCommand>(this);

            // The same context instance is passed to each step view model below.
            DeviceSetupContext = deviceSetupContext;

            // Each step is created through the generic factory method from the shared context and
            // must be destroyed through the factory in Dispose.
            SelectUnconfiguredDeviceVM = viewModelFactory.CreateDeviceSetupViewModel<ISelectUnconfiguredDeviceViewModel>(deviceSetupContext);
            SelectNetworkVM = viewModelFactory.CreateDeviceSetupViewModel<ISelectNetworkViewModel>(deviceSetupContext);
            ConfigureNetworkVM = viewModelFactory.CreateDeviceSetupViewModel<IConfigureNetworkViewModel>(deviceSetupContext);
            DeviceOptionsVM = viewModelFactory.CreateDeviceSetupViewModel<IDeviceOptionsViewModel>(deviceSetupContext);
        }

        public void Dispose()
        {
            // Commands are released before the step view models are destroyed.
            relayCommandManager.ReleaseCommands(this);

            viewModelFactory.Destroy(SelectUnconfiguredDeviceVM);
            viewModelFactory.Destroy(SelectNetworkVM);
            viewModelFactory.Destroy(ConfigureNetworkVM);
            viewModelFactory.Destroy(DeviceOptionsVM);
        }
    }
}
