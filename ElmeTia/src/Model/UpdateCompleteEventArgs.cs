using System;

namespace ElmeTia.Model
{
    public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteEventArgs e);

    /// <summary>
    /// Names the device whose firmware update has finished.
    /// </summary>
    public class UpdateCompleteEventArgs : EventArgs
    {
        public string UpdatedDeviceUUID { get; }

        public UpdateCompleteEventArgs(string uuid)
        {
            UpdatedDeviceUUID = uuid;
        }
    }
}
