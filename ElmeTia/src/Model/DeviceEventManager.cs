/*
 * Declares the device-listener event delegate and a hub locator contract with search and a located
 * event.
 */
using System;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    public delegate void DeviceListenerEventHandler(object sender, Model.DeviceAPI.DeviceEventData e);

    public interface IHubLocator
    {
        event EventHandler HubLocated;

        System.Threading.Tasks.Task<bool> SearchForHubAsync();

        void BeginBackgroundSearch();
    }
}
