/*
 * Design-time firmware update data with a target version, an update file path and a legal two-head
 * sample device at version 1.0.0.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeUpdateFirmwareViewModel : DesignTimeViewModel
    {
        public IDeviceViewModel DeviceVM { get; }

        public string NewUpdateVersion { get; set; }
        public string UpdateFilePath { get; set; }

        public DesignTimeUpdateFirmwareViewModel()
        {
            NewUpdateVersion = "1.0.1";
            UpdateFilePath = @"C:\tmp\1.0.1.wil";
            DeviceVM = DeviceViewModelFactory.CreateDeviceVM(new DeviceModel("00001-000")
            {
                Name = "Tajima",
                IsLegal = true,
                HeadsCount = 2,
                FirmwareVersion = "1.0.0"
            });
        }
    }
}
