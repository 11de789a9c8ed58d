/*
 * Fixed sample data for the WPF designer, one design-time view model per device-related view. Each
 * class exposes the properties its view binds to and fills them in its constructor or with
 * constant getters. Nothing is loaded from a device or the network. Device view models are all
 * built through DeviceViewModelFactory over hand-made DeviceModel instances, and machine entries
 * come from MockBrotherMachineFactory. The samples deliberately vary: very long names, missing
 * models, every network status and both legal states, so layouts can be checked against awkward
 * data.
 */
using ElmeTia.Model;
using DraneZa;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Ixsara.Collections;
using Xceed.Wpf.Toolkit;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public static class DeviceViewModelFactory
    {
        /// <summary>
        /// Wraps the given model in a DeviceViewModel with a NullWaitCursorFactory, so every
        /// design-time device view model in these files gets that dependency from this one place
        /// and needs no other service.
        /// </summary>
        public static DeviceViewModel CreateDeviceVM(DeviceModel device)
        {
            return new DeviceViewModel(device, new NullWaitCursorFactory());
        }
    }

    public class DesignTimeAboutViewModel : DesignTimeViewModel
    {
        /// <summary>
        /// The label comes from the string resources and is followed by a fixed version number, so
        /// the designer shows the localized label next to a constant sample version.
        /// </summary>
        public string ApplicationVersionString => $"{ResManager.GetString(StrKeys.IDS_VERSION_LABEL)} 1.0.0.0";
    }

    public class DesignTimeApplicationSettingsViewModel : DesignTimeViewModel
    {
        public bool UseDefaultProxySettings { get; set; }
        public bool UseProxyServer { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public NetworkAdapterViewModel SelectedAdapter { get; set; }
        public System.Collections.Generic.List<NetworkAdapterViewModel> NetworkAdapters { get; }

        /// <summary>
        /// Proxy values are set so the server-proxy branch of the view is active: default settings
        /// off, a proxy server on, and port 80 with a sample host.
        /// </summary>
        public DesignTimeApplicationSettingsViewModel()
        {
            UseDefaultProxySettings = false;
            UseProxyServer = true;
            Port = 80;
            Address = "proxy.office.example";
            // The default adapter entry comes first, followed by two named adapters, so the list
            // shows both the default choice and real-looking adapter names.
            NetworkAdapters = new System.Collections.Generic.List<NetworkAdapterViewModel>() {
                new DefaultNetworkAdapterViewModel(),
                new NetworkAdapterViewModel("Ethernet", "Intel(R) Ethernet Connection (7) I219-LM"),
                new NetworkAdapterViewModel("Wireless", "NETGEAR WNA3100 N300 Wireless USB Adapter")
            };
            // First() would throw on an empty list, but the list has just been filled with three
            // entries, so the selection is the default adapter entry.
            SelectedAdapter = NetworkAdapters.First();
        }
    }

    public class DesignTimeManageMachineConnectionsViewModel : DesignTimeViewModel
    {
        private readonly System.Collections.Generic.List<BrotherMachineViewModel> brotherMachines;

        /// <summary>
        /// Constant getters fix the view state the designer renders: no license-server connection,
        /// and the grid layout rather than any other mode.
        /// </summary>
        public bool LicenseServerConnection => false;

        public bool IsGridViewMode => true;

        public System.Collections.Generic.List<IMachineConnectionViewModel> Connections { get; set; }
        public IMachineConnectionViewModel SelectedConnection { get; set; }

        public DesignTimeManageMachineConnectionsViewModel()
        {
            // The eight devices cover layout edge cases: very long names and SSIDs, missing
            // machine models, head and needle counts from unset to 12, all three network statuses,
            // and both IsLegal values.
            System.Collections.Generic.List<IDeviceViewModel> otherDevices = new System.Collections.Generic.List<IDeviceViewModel>()
            {
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00001-000")
                {
                    Name = "This is a long name by usual standardsThis is a long name by usual standardThis is a long name by usual standardss", IsLegal = true,
                    HeadsCount = 2, NeedlesCount = 2, MachineBrand = "Brand 1", FirmwareVersion = "1.2.0", NetworkSSID = "WiFi 1",
                    NetworkStatus = MachineConnectionNetworkStatus.Searching
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00002-000")
                {
                    Name = "Tajima EC", MachineModel = "SuperMachine X9000", IsLegal = true, HeadsCount = 1, NeedlesCount = 2,
                    MachineBrand = "Tajima", FirmwareVersion = "1.2.0", NetworkSSID = "WiFi 1",
                    NetworkStatus = MachineConnectionNetworkStatus.Connected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00003-000")
                {
                    Name = "Barudan EC", IsLegal = true, HeadsCount = 1, NeedlesCount = 1, MachineBrand = "Barudan",
                    FirmwareVersion = "1.2.0", NetworkSSID = "WiFi 1", NetworkStatus = MachineConnectionNetworkStatus.Connected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00004-000")
                {
                    Name = "Bernina EC", MachineModel = "SuperMachine X9000", IsLegal = true, HeadsCount = 1,
                    NeedlesCount = 12, MachineBrand = "BERNINA", FirmwareVersion = "1.2.0", NetworkSSID = "WiFi 1",
                    NetworkStatus = MachineConnectionNetworkStatus.Connected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00005-000")
                {
                    Name = "My Precious", IsLegal = true, MachineBrand = "Brand 3", FirmwareVersion = "1.2.0",
                    NetworkSSID = "WiFi 1", NetworkStatus = MachineConnectionNetworkStatus.Disconnected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00006-000")
                {
                    Name = "This one is broken", MachineModel = "SuperMachine X9000", IsLegal = true,
                    MachineBrand = "Brand 4", FirmwareVersion = "1.2.0",
                    NetworkSSID = "This is a long name by usual standardsThis is a long name by usual standardThis is a long name by usual standardss",
                    NetworkStatus = MachineConnectionNetworkStatus.Disconnected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00007-000")
                {
                    Name = "This is a long name by usual standardsThis is a long name by usual standardThis is a long name by usual standardss",
                    IsLegal = false, MachineBrand = "Brand 1", FirmwareVersion = "1.2.0", NetworkSSID = "WiFi 1",
                    NetworkStatus = MachineConnectionNetworkStatus.Disconnected
                }),
                DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("20234-002")
                {
                    Name = "Tajima", MachineModel = "SuperMachine X900000000000000000000000", IsLegal = false, MachineBrand = "Brand 2",
                    FirmwareVersion = "1.0.1", NetworkSSID = "Old Network",
                    NetworkStatus = MachineConnectionNetworkStatus.Disconnected
                })
            };

            // Three mock machines override only their name, id, status and sometimes address or
            // model, one per network status; every other field keeps the factory default.
            brotherMachines = new System.Collections.Generic.List<BrotherMachineViewModel>
            {
                new BrotherMachineViewModel(MockBrotherMachineFactory.Create(name: "Mock Machine 1", id: "AA:BB:CC:DD:EE:FF", networkStatus: MachineConnectionNetworkStatus.Disconnected)),
                new BrotherMachineViewModel(MockBrotherMachineFactory.Create(name: "Mock Machine 2", id: "BB:BB:BB:BB:BB:BB", ipAddress: IPAddress.Parse("192.168.1.105"), networkStatus: MachineConnectionNetworkStatus.Connected, machineModel: "PR1055X")),
                new BrotherMachineViewModel(MockBrotherMachineFactory.Create(name: "Mock Machine 3", id: "CC:CC:CC:CC:CC:CC", networkStatus: MachineConnectionNetworkStatus.Searching, machineModel: "PR1060X"))
            };

            Connections = new System.Collections.Generic.List<IMachineConnectionViewModel>();
            // AddRanges comes from the Ixsara.Collections extensions and fills the combined list
            // from both source lists, so one list can hold both kinds of connection behind
            // IMachineConnectionViewModel.
            Connections.AddRanges(brotherMachines, otherDevices);

            // The selection is whichever entry the combined list holds first, so the designer
            // shows one item highlighted.
            SelectedConnection = Connections.First();
        }
    }

    public class DesignTimeManageDesignQueueViewModel : DesignTimeViewModel
    {
        public System.Collections.Generic.List<DesignViewModel> Designs { get; }
        public DesignTimeManageDesignQueueViewModel()
        {
            // The "d/M/yyyy HH:mm:ss" pattern with the invariant culture puts the day first on any
            // machine and also accepts one-digit day and month parts. Sizes range from 5000 to
            // 25000000 so size formatting can be seen at several scales. Two entries share the
            // same file name and size.
            Designs = new System.Collections.Generic.List<DesignViewModel>() {
                new DesignViewModel(new DesignFileItem("design1.DST", 5000, DateTime.ParseExact("15/08/2020 07:22:16", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture), DateTime.ParseExact("5/10/2020 07:22:16", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture))),
                new DesignViewModel(new DesignFileItem("design4.PES", 128000, DateTime.ParseExact("18/08/2020 23:50:56", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture), DateTime.ParseExact("12/01/2008 01:12:56", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture))),
                new DesignViewModel(new DesignFileItem("design2.EMB", 25000, DateTime.ParseExact("15/08/2020 07:25:18", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture)   , DateTime.ParseExact("15/08/2020 07:22:16", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture))),
                new DesignViewModel(new DesignFileItem("design3.EMB", 25000000, DateTime.ParseExact("17/08/2020 08:30:00", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture) , DateTime.ParseExact("15/08/2020 07:22:16", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture))),
                new DesignViewModel(new DesignFileItem("design4.PES", 128000, DateTime.ParseExact("18/08/2020 23:50:56", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture), DateTime.ParseExact("15/08/2020 07:22:16", "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))};
        }
    }

    public class DesignTimeDeleteDeviceViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }

        public DesignTimeDeleteDeviceViewModel()
        {
            // A single named, legal, two-head device gives the delete confirmation something to
            // describe.
            DeviceVM = DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00001-000") { Name = "Tajima", IsLegal = true, HeadsCount = 2 });
        }
    }

    public class DesignTimeDesignOptionsViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }
        public bool PullAutoDelete { get; set; }
        public bool KeepDesignsOnPower { get; set; }
        public bool DesignQueueEnabled { get; set; }
        public bool IsAvailable { get; set; }

        public DesignTimeDesignOptionsViewModel()
        {
            // The device model gets only an id, so the view shows how unset device fields render,
            // while the option flags mix true and false to show both states of the toggles.
            DeviceVM = DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("002411-002"));
            PullAutoDelete = true;
            KeepDesignsOnPower = false;
            DesignQueueEnabled = true;
            IsAvailable = true;
        }
    }

    public class DesignTimeDeviceEditViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }
        public IViewModel StorageConfigViewModel { get; } = new DesignTimeStorageConfigViewModel();
        public IViewModel DeleteDeviceViewModel { get; } = new DesignTimeDeleteDeviceViewModel();

        public DesignTimeDeviceEditViewModel()
        {
            // Property initializers run before the constructor body, so DeleteDeviceViewModel
            // already holds a DesignTimeDeleteDeviceViewModel and the cast succeeds. The edit view
            // and its delete sub-view then show the same device instance.
            DeviceVM = ((DesignTimeDeleteDeviceViewModel)DeleteDeviceViewModel).DeviceVM;
        }
    }

    public class DesignTimeDeviceInfoViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }

        public string MachineBrand { get; set; }

        public int HeadsCount { get; set; }

        public string MachineModel { get; set; }

        public bool CommercialMachinesSupported => true;

        public string DeviceName { get; set; }

        public string FirmwareVersion { get; set; }

        public DesignTimeOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        public string DeviceID { get; set; }

        public bool RotateDesign { get; set; }

        public DesignTimeDeviceInfoViewModel()
        {
            OutputFileTypeListViewModel = new DesignTimeOutputFileTypeListViewModel();
            // DeviceVM must be assigned before the next two lines read its ID and Name; swapping
            // the order would dereference a null DeviceVM. The remaining fields are fixed sample
            // values that do not come from the device.
            DeviceVM = DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("002041-001") { Name = "Test device" });
            DeviceID = DeviceVM.ID;
            DeviceName = DeviceVM.Name;
            RotateDesign = true;
            MachineModel = "BERNINA 790";
            MachineBrand = "BERNINA";
            HeadsCount = 1;
            FirmwareVersion = "1.0.0";
        }
    }

    public class DesignTimeDeviceSetupViewModel : DesignTimeViewModel
    {
        public System.Collections.Generic.List<NetworkInformationViewModel> Networks { get; }
        public NetworkInformationViewModel SelectedNetwork { get; }
        public System.Collections.Generic.List<string> DeviceStorageFolders { get; }
        public WizardPage CurrentPage { get; set; }
        /// <summary>
        /// True only when a page is set and its Name is exactly "SelectNetworkPage". The
        /// constructor never sets CurrentPage, so this is false unless the designer assigns a page.
        /// </summary>
        public bool CanAddWirelessNetwork => CurrentPage is not null && CurrentPage.Name == "SelectNetworkPage";
        public bool RotateDesign { get; set; } = true;
        public IDeviceViewModel DeviceVM { get; }
        public string DeviceName { get; set; } = "EC-Machine-Model-1";
        public System.Collections.Generic.List<OutputFileTypeData> OutputFileTypes { get; }
        public OutputFileTypeData SelectedOutputFileType { get; set; }

        public DesignTimeDeviceSetupViewModel()
        {
            DeviceStorageFolders = new System.Collections.Generic.List<string>() {
                "Root",
                "Designs.tfd",
                "Designs.fdr",
                "EMB/embf",
                "Other..."
            };

            OutputFileTypes = new System.Collections.Generic.List<OutputFileTypeData>
            {
                new("Tajima (*.DST)",  ".DST"),
                new("Melco (*.EXP)",  ".EXP"),
                new("Ixsara EMB Design (*.EMB)",  ".EMB"),
                new("Janome/Elna/Kenmore (*.JEF)",  ".JEF")
            };

            // FirstOrDefault selects the first of the four entries; on an empty list it would give
            // null instead of throwing.
            SelectedOutputFileType = OutputFileTypes.FirstOrDefault();

            // The selected network uses enterprise authentication so the user name and password
            // fields are shown, with the password masked because ShowPassword is false.
            SelectedNetwork = new NetworkInformationViewModel("OFFICEWIFI", WifiAuth.WPAEnterprise) { UserName = "Sample user name", Password = "687565687565687565687565", ShowPassword = false };

            DeviceVM = DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00001-000") { Name = "Tajima", IsLegal = true, HeadsCount = 2, FirmwareVersion = "1.0.0" });

            // SelectedNetwork is built first so this exact instance appears in the list and can be
            // matched as the selection. The custom-network entry at the end is also flagged as
            // selected.
            Networks = new System.Collections.Generic.List<NetworkInformationViewModel>()
            {
                new NetworkInformationViewModel("Network 1", WifiAuth.WPA),
                new NetworkInformationViewModel("Network 2",  WifiAuth.WPA2),
                SelectedNetwork,
                new CustomNetworkInformationViewModel() { IsSelected = true },
            };
        }
    }
}
