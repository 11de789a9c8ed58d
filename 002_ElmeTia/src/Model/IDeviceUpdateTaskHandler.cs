using ElmeTia.Model;
using ElmeTia.Model.DataAccess;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Logging;
using ElmeTia.Model.ServerAPI;

namespace ElmeTia.Model
{
    public interface IDeviceUpdateTaskHandler
    {
        event UpdateCompleteEventHandler UpdateComplete;
        /// <summary>
        /// Raises UpdateComplete for the given uuid.
        /// </summary>
        void InvokeUpdateComplete(string uuid);
    }
}
