/*
 * Presents a configured HappyMachine through the shared machine-connection interface, forwarding
 * identity, network status, needle count, file type, IP address and rotation from the model.
 * Members this kind of machine does not report, such as storage, memory, firmware, upload size,
 * SSID and emulation profile, return fixed placeholder values, and IsLegal is always true. The
 * constructor subscribes to the model's PropertyChanged, so Dispose must be called to unsubscribe,
 * or the model keeps this view model reachable.
 */
using System;
using System.Net;
using ElmeTia.Model;
using ElmeTia.Model.Happy;
using ElmeTia.ViewModel;
namespace ElmeTia.ViewModel
{
    public partial class HappyMachineViewModel : ObservableObject, IMachineConnectionViewModel, IViewModel, ISelectable, IDisposable
    {
        private bool _isSelected;

        private readonly HappyMachine model;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }
        public string ID => model.ID;

        public string Name => model.Name;

        public MachineConnectionNetworkStatus NetworkStatus => model.NetworkStatus;

        public int NeedlesCount => model.NeedlesCount;

        public int HeadsCount => 1; // We only support Happy single-head machines.

        public string MachineModel => model.MachineModel;

        public string MachineBrand => "Happy";

        public OutputFileTypeData OutputFileType => model.OutputFileType;

        public IPAddress IPAddress => model.IPAddress;

        public bool IsLegal => true;

        public double StorageUsed => 0;

        public int MemorySize => 0;

        public int MemoryAvailable => 0;

        public bool RotateDesign => model.RotateDesign;

        public string FirmwareVersion => "NaN";

        public int MaxUploadSize => 0;

        public string NetworkSSID => "";

        public USBEmulationProfile EmulationProfile => null;

        public HappyMachineViewModel(HappyMachine model)
        {
            this.model = model;
            model.PropertyChanged += ModelPropertyChanged;
        }
        public void Dispose()
        {
            model.PropertyChanged -= ModelPropertyChanged;
        }
    }

}
