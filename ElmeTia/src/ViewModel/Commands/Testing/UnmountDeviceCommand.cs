/*
 * Sends the unmount command built by the factory for the device and logs success at debug level.
 * Only HttpException is caught and logged as a failed unmount; other exceptions leave the async
 * handler.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class UnmountDeviceCommand : RelayCommandAsync<DeviceModel>
    {
        private readonly IDeviceCommandFactory commandFactory;

        public UnmountDeviceCommand(IDeviceCommandFactory commandFactory)
        {
            this.commandFactory = commandFactory;
            canExecute = HasParam;
            execute = UnmountDevice;
        }

        private async Task UnmountDevice(DeviceModel device)
        {
            try
            {
                // The request is awaited, so the success message is logged only after it completes
                // without error.
                await commandFactory.MakeUnmount(device).ExecuteAsync();
                Log.Debug("Device unmount request succeeded");
            }
            catch (HttpException ex)
            {
                Log.Exception(ex, "Failed to unmount device");
            }
        }
    }
}
