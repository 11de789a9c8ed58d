/*
 * Raises UpdateComplete with the given uuid, doing nothing when no handler is subscribed.
 */
namespace ElmeTia.Model
{
    public class DeviceUpdateTaskHandler : IDeviceUpdateTaskHandler
    {
        public event UpdateCompleteEventHandler UpdateComplete;

        public void InvokeUpdateComplete(string uuid)
        {
            UpdateComplete?.Invoke(this, new UpdateCompleteEventArgs(uuid));
        }
    }
}
