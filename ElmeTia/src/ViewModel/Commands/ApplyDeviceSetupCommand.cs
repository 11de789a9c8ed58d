/*
 * Validates a device setup and then applies it in two ordered steps. First it checks that no other
 * device already uses the chosen name. It then runs ApplyWifiConfigCommand. Only if that succeeds
 * does it run ApplySetupConfigCommand with the options gathered from the device options view
 * model. Each early exit reports completion as false. Reaching the end reports true.
 */
using ElmeTia.Model;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using DraneZa;
using System.Linq;
using ElmeTia.Utilities;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Logging;

namespace ElmeTia.ViewModel.Commands
{
    public class ApplyDeviceSetupCommand : CallbackRelayCommand<DeviceSetupValues>
    {
        private readonly IDeviceManager deviceManager;
        private readonly IRelayCommandManager relayCommandManager;

        public ApplyDeviceSetupCommand(IDeviceManager deviceManager, IRelayCommandManager relayCommandManager)
        {
            this.deviceManager = deviceManager;
            this.relayCommandManager = relayCommandManager;
             
            execute = Apply;
        }

        private bool ValidateDeviceTag(string deviceId, string deviceName)
        {
            // A clash counts only for devices with a different ID, so keeping a device's current
            // name passes; with devices A "Lab" and B "Shop", editing A to "Shop" fails while
            // "Lab" passes, and the string comparison is case-sensitive.
            if (deviceManager.Devices.Any(device => device.ID != deviceId ? device.Name == deviceName : false))
            {
                MessageBox.ShowError(ResManager.GetString(StrKeys.IDS_DEVICE_NAME_ALREADY_EXISTS));
                return false;
            }

            return true;
        }

        private void Apply(DeviceSetupValues values)
        {
            var deviceOptions = values.DeviceOptionsVM;
            var networkInformationViewModel = values.Network;

            if (!ValidateDeviceTag(deviceOptions.DeviceVM.ID, deviceOptions.DeviceName))
            {
                NotifyCommandCompleted(false);
                return;
            }

            var wifiValues = new WifiConfigValues(deviceOptions.DeviceVM, networkInformationViewModel);

            // Wi-Fi is applied before anything else, and a false result stops here so the setup
            // config is never sent after a failed Wi-Fi step.
            if (!relayCommandManager.RunCallbackCommand<ApplyWifiConfigCommand, WifiConfigValues>(wifiValues))
            {
                NotifyCommandCompleted(false);
                return;
            }

            var setupValues = new SetupConfigValues(
                    networkInformationViewModel.EditableSSID,
                    networkInformationViewModel.SelectedSecurityType,
                    deviceOptions.DeviceName,
                    deviceOptions.OutputFolderViewModel.GetProcessedOutFolderString(),
                    deviceOptions.OutputFileTypeListViewModel.SelectedOutputFileType.Model,
                    deviceOptions.RotateDesign,
                    deviceOptions.MachineModel,
                    deviceOptions.MachineBrand,
                    deviceOptions.HeadsCount,
                    deviceOptions.NeedlesCount,
                    deviceOptions.DeviceVM
                );
            // The result of RunCommand is not inspected, so completion is reported as true once
            // the name check and Wi-Fi step have passed.
            relayCommandManager.RunCommand<ApplySetupConfigCommand, SetupConfigValues>(setupValues);
            NotifyCommandCompleted(true);
        }
    }
}
