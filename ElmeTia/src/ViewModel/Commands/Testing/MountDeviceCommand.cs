/*
 * Sends the remount command built by the factory for the device and logs success at debug level.
 * Only HttpException is caught and logged; any other exception leaves the async handler.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class MountDeviceCommand : RelayCommandAsync<DeviceModel>
    {
        private readonly IDeviceCommandFactory commandFactory;

        public MountDeviceCommand(IDeviceCommandFactory commandFactory)
        {
            this.commandFactory = commandFactory;
            canExecute = HasParam;
            execute = MountDevice;
        }

        private async Task MountDevice(DeviceModel device)
        {
            try
            {
                // The request is awaited, so the success message follows only a completed request.
                await commandFactory.MakeRemount(device).ExecuteAsync();
                Log.Debug("Device mount request succeeded");
            }
            catch (HttpException ex)
            {
                Log.Exception(ex, "Failed to remount device");
            }
        }
    }
}
