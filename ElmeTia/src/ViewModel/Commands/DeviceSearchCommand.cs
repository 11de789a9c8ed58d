/*
 * Starts a new device search by resetting the device manager's device list. It is disabled while
 * the manager reports a search in progress. As a UIRelayCommandAsync, it awaits the reset through
 * Dispatcher.TheDispatcher.
 */
using System.Threading.Tasks;
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands
{
    public class DeviceSearchCommand : UIRelayCommandAsync<object>
    {
        private readonly IDeviceManager deviceManager;

        public DeviceSearchCommand(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
            execute = SearchForDevices;
            canExecute = CanSearch;
        }

        private bool CanSearch(object param)
        {
            return !deviceManager.IsSearching;
        }

        private async Task SearchForDevices(object param)
        {
            await deviceManager.ResetDeviceListAsync();
        }
    }
}
