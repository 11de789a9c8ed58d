/*
 * Holds editable copies of the stored proxy settings and a list of network adapters for a settings
 * view, seeded once in the constructor from the settings provider and the adapter manager. The
 * adapter list starts with a default entry followed by each discovered interface. A stored adapter
 * description, when present and matched, replaces the default selection. Applying runs through a
 * command built by the relay command manager, and a true result sets WindowCloseTrigger. Dispose
 * removes that subscription and releases the commands.
 */
using ElmeTia.Model.DeviceDiscovery;
using ElmeTia.ViewModel.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElmeTia.ViewModel
{
    public class ApplicationSettingsViewModel : ObservableObject, IApplicationSettingsViewModel
    {
        // Proxy Settings
        private bool _useDefaultProxySettings;
        private bool _useProxyServer;
        private string _address;
        private int _port;

        private NetworkAdapterViewModel _selectedAdapter;

        /// <summary>
        /// Starts false, and this class only ever sets it to true, inside ApplyCompleted.
        /// </summary>
        private bool _windowCloseTrigger;

        private readonly IRelayCommandManager relayCommandManager;

        public CallbackRelayCommand<ApplicationSettingsValues, bool> ApplyCommand { get; }

        public bool WindowCloseTrigger
        {
            get => _windowCloseTrigger;
            set => SetProperty(ref _windowCloseTrigger, value, nameof(WindowCloseTrigger));
        }

        public bool UseDefaultProxySettings
        {
            get => _useDefaultProxySettings;
            set => SetProperty(ref _useDefaultProxySettings, value, nameof(UseDefaultProxySettings));
        }

        public bool UseProxyServer
        {
            get => _useProxyServer;
            set => SetProperty(ref _useProxyServer, value, nameof(UseProxyServer));
        }

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value, nameof(Address));
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value, nameof(Port));
        }

        public ObservableCollection<NetworkAdapterViewModel> NetworkAdapters { get; }

        public NetworkAdapterViewModel SelectedAdapter
        {
            get => _selectedAdapter;
            set => SetProperty(ref _selectedAdapter, value, nameof(SelectedAdapter));
        }

        public ApplicationSettingsViewModel(INetworkAdapterManager adapterManager, Model.IApplicationSettingsProvider settingsProvider, IRelayCommandManager relayCommandManager)
        {
            this.relayCommandManager = relayCommandManager;

            // The command is made for this owner, and Dispose passes the same owner to
            // ReleaseCommands, so the two calls must stay paired.
            ApplyCommand = relayCommandManager.MakeCommand<ApplyApplicationSettingsCommand>(this);
            ApplyCommand.CommandCompleted += ApplyCompleted;

            UseDefaultProxySettings = settingsProvider.UseDefaultProxySettings;
            UseProxyServer = settingsProvider.UseProxyServer;
            Address = settingsProvider.ProxyAddress;
            Port = settingsProvider.ProxyPort;

            // The default entry is inserted before any discovered adapter so it sits at index
            // zero. It is the fallback selection when no stored adapter matches.
            NetworkAdapters = new ObservableCollection<NetworkAdapterViewModel>() { new DefaultNetworkAdapterViewModel() };
            SelectedAdapter = NetworkAdapters.First();

            foreach (var adapter in adapterManager.GetNetworkInterfaces())
            {
                NetworkAdapters.Add(new NetworkAdapterViewModel(adapter.Name, adapter.Description));
            }

            // A null or empty stored description skips the lookup and keeps the default entry.
            // Otherwise the first adapter whose Description equals it exactly is chosen, so if two
            // adapters share that description the earlier one wins. With no match, the default
            // stays selected.
            if (!String.IsNullOrEmpty(settingsProvider.SelectedAdapterDescription))
            {
                NetworkAdapterViewModel matchingAdapter = NetworkAdapters.FirstOrDefault((adapter) => adapter.Description == settingsProvider.SelectedAdapterDescription);

                if (matchingAdapter != null)
                {
                    SelectedAdapter = matchingAdapter;
                }
            }
        }

        private void ApplyCompleted(object sender, CommandCompletedEventArgs<bool> e)
        {
            // Only a true result from the apply command sets the flag; a false result leaves it
            // unchanged.
            if (e.ReturnValue)
            {
                WindowCloseTrigger = true;
            }
        }

        public void Dispose()
        {
            // Detaching mirrors the subscription made in the constructor.
            ApplyCommand.CommandCompleted -= ApplyCompleted;
            relayCommandManager.ReleaseCommands(this);
        }
    }
}
