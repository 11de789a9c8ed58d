/*
 * Raises UpdateComplete when asked, for the update named by a uuid string.
 */
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    public interface IDeviceUpdateTaskHandler
    {
        event UpdateCompleteEventHandler UpdateComplete;
        void InvokeUpdateComplete(string uuid);
    }
}
