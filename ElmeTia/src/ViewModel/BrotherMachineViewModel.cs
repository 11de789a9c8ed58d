/*
 * Wraps a BrotherMachine model as a machine connection view model. Most properties pass straight
 * through to the model, and the only state of its own is the selection flag. A few members return
 * fixed values instead of reading the model. The constructor hooks the model's PropertyChanged to
 * ModelPropertyChanged, and Dispose unhooks it.
 */
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using System.ComponentModel;
using System.Net;

namespace ElmeTia.ViewModel
{
    public partial class BrotherMachineViewModel : ObservableObject, IMachineConnectionViewModel
    {
        private bool _isSelected;

        private readonly BrotherMachine model;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value, nameof(IsSelected));
        }

        public string ID => model.ID;

        public string Name => model.Name;

        public MachineConnectionNetworkStatus NetworkStatus => model.NetworkStatus;

        public int NeedlesCount => model.NeedlesCount;

        public int HeadsCount => model.HeadsCount;

        public string MachineModel => model.MachineModel;

        public string MachineBrand => model.MachineBrand;

        public OutputFileTypeData OutputFileType => model.OutputFileType;

        public IPAddress IPAddress => model.IPAddress;

        /// <summary>
        /// Constant true, whatever the model holds.
        /// </summary>
        public bool IsLegal => true;

        public double StorageUsed => model.StorageUsed;

        public int MemorySize => model.MemorySize;

        public int MemoryAvailable => model.MemoryAvailable;

        public bool RotateDesign => model.RotateDesign;
        
        public string FirmwareVersion => model.FirmwareVersion;

        public int MaxUploadSize => model.MaxUploadSize;

        public string NetworkSSID => "";

        public USBEmulationProfile EmulationProfile => default(USBEmulationProfile);

        public BrotherMachineViewModel(BrotherMachine model)
        {
            this.model = model;
            model.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);
        }

        public void Dispose()
        {
            // A new delegate built from the same instance method compares equal to the one added
            // in the constructor, so this removal detaches it.
            model.PropertyChanged -= new PropertyChangedEventHandler(ModelPropertyChanged);
        }
    }
}
