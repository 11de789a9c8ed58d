/*
 * Reads basic data from a device over its secure serial connection and stores it on the
 * DeviceModel. It generates a basic-auth password and sets the SFTP SSH key. It then reads the
 * storage and behaviour config and derives the compatibility-mode flag. It runs only when the
 * model has a serial connection with an initialised secure session. Every failure leaves as an
 * HttpException, with other exceptions wrapped as status 500, so callers catch a single type.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using System.Net;

namespace ElmeTia.ViewModel.Commands
{
    public class InitializeBasicDeviceDataCommand : RelayCommand<DeviceModel>
    {
        private readonly IDeviceCommandFactory commandFactory;

        public InitializeBasicDeviceDataCommand(IDeviceCommandFactory commandFactory)
        {
            this.commandFactory = commandFactory;
            canExecute = CanExecute;
            execute = Execute;
        }

        private bool CanExecute(DeviceModel device)
        {
            // A null device, a missing connection or a connection without an initialised secure
            // session disables the command.
            return device != null && device.SerialConnection != null && device.SerialConnection.SecureConnectionInitialized;
        }

        private void Execute(DeviceModel device)
        {
            // Enable serial before read parameters.
            device.SerialEnabled = true;

            try
            {
                // register basic auth
                string basicAuthPassword = commandFactory.MakeGenerateBasicAuthPassword(device.SerialConnection).Execute<GenerateBasicAuthPasswordData>(true).Body.basicAuthPass;
                // The generated password is kept on the model.
                device.BasicAuthPassword = basicAuthPassword;
                var sshKeyCommand = commandFactory.MakeSetSFTPSSHKey(device.SerialConnection);
                sshKeyCommand.Execute(true);

                // Register storage
                var storageConfig = commandFactory.MakeGetStorage(device).Execute<WrappedStorageConfigData>(true).Body.storage;
                // Storage and behaviour are read through the device model, unlike the two previous
                // commands, which take the serial connection directly.
                var behaviour = commandFactory.MakeGetBehaviour(device).Execute<WrappedBehaviourConfigData>(true).Body.behaviour;

                device.AutoDeletionEnabled = behaviour.clearStorageOnPower;
                device.MemorySize = storageConfig.size;
                // The memory size and emulation profile are both derived from the same storage
                // config read above.
                device.EmulationProfile = new USBEmulationProfile(storageConfig);

                // If either field is absent, the else branch sets compatibility mode off without
                // writing any config.
                if (behaviour.hddCompatibilityMode != null && behaviour.checkDiskOnPower != null )
                {
                    // We shouldn't be in compatibility mode.
                    if (behaviour.hddCompatibilityMode.Value && !behaviour.checkDiskOnPower.Value)
                    {
                        // A device with the HDD compatibility mode field true and disk checking on
                        // power false is treated as being in compatibility mode.
                        device.EnableCompatibilityMode = true;
                    }
                    else if (!behaviour.hddCompatibilityMode.Value && behaviour.checkDiskOnPower.Value)
                    {
                        // The opposite pairing, with compatibility false and checking true, is
                        // treated as not being in compatibility mode.
                        device.EnableCompatibilityMode = false;
                    }
                    else
                    {
                        // Default behaviour for devices with these fields
                        var modifiedBehaviour = new BehaviourConfigData()
                        {
                            clearStorageOnPower = behaviour.clearStorageOnPower,
                            hddCompatibilityMode = false, // We don't want to be in compatibility mode
                            checkDiskOnPower = true // .HDD disk only is supported in ECDevice.

                        };
                        // When both fields are true or both are false, the behaviour is rewritten
                        // to compatibility false and checking true while keeping
                        // clearStorageOnPower. EnableCompatibilityMode keeps its existing value in
                        // this branch.
                        commandFactory.MakeUpdateBehaviour(device, modifiedBehaviour).Execute(true);
                    }
                }
                else
                {
                    device.EnableCompatibilityMode = false;
                }
            }
            catch(HttpException)
            {
                // An existing HttpException is rethrown as is, so it is not wrapped a second time
                // by the handler below.
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other exception becomes a 500 HttpException that carries the original
                // message and keeps the original as its inner exception.
                throw new HttpException(HttpStatusCode.InternalServerError, ex.Message, ex);
            }
        }
    }
}
