/*
 * More design-time view models, for the machine views. Each builds its sample machine through
 * MockBrotherMachineFactory or returns constants. The info view model copies fields from a mock
 * machine view model so its editable properties start out equal to the machine's. The setup view
 * model reuses the discovered machines of another design-time view model.
 */
using System.Collections.Generic;
using System.Linq;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeDeleteMachineViewModel : DesignTimeViewModel
    {
        /// <summary>
        /// Create() with no arguments gives a machine built entirely from the factory defaults.
        /// </summary>
        public BrotherMachineViewModel MachineVM { get; } = new BrotherMachineViewModel(MockBrotherMachineFactory.Create());
    }

    public class DesignTimeMachineEditViewModel : DesignTimeViewModel
    {
        /// <summary>
        /// SelectedTabIndex is left at 0, so the designer opens the edit view on its first tab.
        /// </summary>
        public DesignTimeMachineInfoViewModel MachineInfoVM { get; set; } = new DesignTimeMachineInfoViewModel();
        public int SelectedTabIndex { get; set; }
    }

    public class DesignTimeMachineInfoViewModel : DesignTimeViewModel
    {
        public BrotherMachineViewModel MachineVM { get; }
        public string MachineName { get; set; }
        public string MachineBrand { get; set; }
        public string MachineModel { get; set; }
        public int HeadsCount { get; set; }
        public int NeedlesCount { get; set; }
        public bool RotateDesign { get; set; }
        public DesignTimeOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        public DesignTimeMachineInfoViewModel()
        {
            OutputFileTypeListViewModel = new DesignTimeOutputFileTypeListViewModel();
            // MachineVM has to exist before the copies below read from it. Each copied value is
            // whatever the view model reports for a machine built from the factory defaults.
            MachineVM = new BrotherMachineViewModel(MockBrotherMachineFactory.Create());
            MachineName = MachineVM.Name;
            MachineBrand = MachineVM.MachineBrand;
            MachineModel = MachineVM.MachineModel;
            HeadsCount = MachineVM.HeadsCount;
            NeedlesCount = MachineVM.NeedlesCount;
            RotateDesign = MachineVM.RotateDesign;
        }
    }

    /// <summary>
    /// Implements IMachineConnectionViewModel entirely with constants, so a view can bind to one
    /// machine entry with no model behind it. IsSelected is the only settable member, and Dispose
    /// has nothing to release.
    /// </summary>
    public class DesignTimeBrotherMachineViewModel : DesignTimeViewModel, IMachineConnectionViewModel
    {
        public string ID => "AA-BB-CC-DD";
        public string Name => "Mock Machine";
        public MachineConnectionNetworkStatus NetworkStatus => MachineConnectionNetworkStatus.Disconnected;
        public int NeedlesCount => 10;
        public int HeadsCount => 10;
        public string MachineModel => "PR650X";
        public string MachineBrand => "Brother";
        public OutputFileTypeData OutputFileType => OutputFileTypeData.Empty;
        public bool IsLegal => true;

        public bool IsSelected { get; set; }

        public double StorageUsed => 0.2;
        public bool RotateDesign => false;
        public string FirmwareVersion => "1.82";
        public string NetworkSSID => "";
        public USBEmulationProfile EmulationProfile => null;

        public void Dispose()
        {
        }
    }

    class DesignTimeMachineSetupViewModel : DesignTimeViewModel
    {
        public DesignTimeOutputFileTypeListViewModel OutputFileTypeListViewModel { get; }

        public List<DiscoveredBrotherMachineViewModel> DiscoveredBrotherMachines { get; }

        public DesignTimeMachineSetupViewModel()
        {
            OutputFileTypeListViewModel = new DesignTimeOutputFileTypeListViewModel();
            // OutputFileTypeListViewModel is assigned on the line above because the lambda reads
            // its selected type while ToList runs inside this constructor. Each discovered machine
            // is paired with that one selected output file type.
            DiscoveredBrotherMachines = new DesignTimeTestViewModel().DiscoveredBrotherMachines
                .Select(discoveredMachine => new DiscoveredBrotherMachineViewModel(discoveredMachine, OutputFileTypeListViewModel.SelectedOutputFileType)).ToList();
        }
    }
}
