/*
 * Turns the unconfigured device picked in the setup context into a DeviceModel and swaps it into
 * the context. It opens a serial connection on the device's COM port, starts an encrypted session,
 * marks the model legal and runs InitializeBasicDeviceDataCommand on it. An exception or a false
 * result from that command discards the model, logs the error and shows it. Completion is true
 * when the picked device is already the current one or when initialisation succeeds, and false
 * otherwise.
 */
using System;
using System.Security.Cryptography;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using DraneZa;
using ElmeTia.Logging;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Initialises current setup device's MachineConfig, Storage and outputFolderPath (setup info)
    /// </summary>
    public class InitialiseUnconfiguredDeviceCommand : CallbackRelayCommand<IDeviceSetupContext>
    {
        private readonly IDeviceCommandFactory commandFactory;
        private readonly IConnectionFactory connectionFactory;
        private readonly IRelayCommandManager relayCommandManager;

        public InitialiseUnconfiguredDeviceCommand(IDeviceCommandFactory commandFactory, IConnectionFactory connectionFactory, IRelayCommandManager relayCommandManager)
        {
            this.commandFactory = commandFactory;
            this.connectionFactory = connectionFactory;
            this.relayCommandManager = relayCommandManager;
            canExecute = CanSelectUnconfiguredDevice;
            execute = SelectUnconfiguredDevice;
        }

        private bool CanSelectUnconfiguredDevice(IDeviceSetupContext deviceSetupContext)
        {
            // Because execution requires a selection, SelectUnconfiguredDevice reads
            // SelectedUnconfiguredDevice without a null check.
            return deviceSetupContext.SelectedUnconfiguredDevice != null; // Should've not been enabled if there were no models to pick
        }

        private void SelectUnconfiguredDevice(IDeviceSetupContext deviceSetupContext)
        {
            // Re-picking the device already in the context skips reconnecting; when DeviceVM is
            // null the right side is null and this only matches a null DeviceID.
            if(deviceSetupContext.SelectedUnconfiguredDevice.DeviceID == deviceSetupContext.DeviceVM?.ID)
            {
                NotifyCommandCompleted(true);
                return;
            }

            DeviceModel selectedDevice = InitialiseSelectedDevice(deviceSetupContext.SelectedUnconfiguredDevice);
            if (selectedDevice != null)
            {
                // The context is changed only on success, so a failed pick leaves the previous
                // device in place.
                deviceSetupContext.ReplaceDeviceVM(selectedDevice);
            }

            NotifyCommandCompleted(selectedDevice != null);
        }

        private DeviceModel InitialiseSelectedDevice(UnconfiguredDeviceData unconfiguredDeviceData)
        {
            // Only the ID and firmware version come from the discovery data; the remaining device
            // fields are filled by InitializeBasicDeviceDataCommand.
            var model = new DeviceModel(unconfiguredDeviceData.DeviceID)
            {
                FirmwareVersion = unconfiguredDeviceData.FirmwareVersion
            };

            try
            {
                IDeviceSerialConnection connectionData = connectionFactory.CreateSerialConnection(unconfiguredDeviceData.COMPort);
                // InitializeBasicDeviceDataCommand can run only when the model's serial connection
                // reports SecureConnectionInitialized, so the session is started and the
                // connection attached before it is invoked.
                connectionData.StartEncryptedSession(commandFactory, unconfiguredDeviceData.DeviceID);
                model.SerialConnection = connectionData;
                model.IsLegal = true;

                if (!relayCommandManager.RunCommand<InitializeBasicDeviceDataCommand, DeviceModel>(model))
                {
                    // A false result is turned into an exception so it shares the catch path
                    // below.
                    throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                // Returning null tells SelectUnconfiguredDevice not to replace the context's
                // device and to report failure.
                model = null;
                Log.Exception(ex);
                MessageBox.ShowError(ex.Message);
            }

            return model;
        }
    }
}
