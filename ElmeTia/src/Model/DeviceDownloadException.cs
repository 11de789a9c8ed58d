using System;

namespace ElmeTia.Model
{
    /// <summary>
    /// Wraps all exceptions occurring when downloading a design to a device
    /// </summary>
    [Serializable]
    public class DeviceDownloadException : Exception
    {
        /// <summary>
        /// Only a message is kept, with no inner exception attached.
        /// </summary>
        public DeviceDownloadException(string message) : base(message) { }
    }
}
