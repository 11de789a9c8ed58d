using System;

namespace ElmeTia.Model.SFTP
{
    /// <summary>
    /// Defines an API for an SFTP manager that keeps an open connection to a device.
    /// Useful for performing multiple consecutive file operations on a single device.
    /// </summary>
    public interface IPersistentSFTPManager : ISFTPManager, IDisposable
    {
        /// <summary>
        /// Gets the current working directory the SFTPManager is operating in.
        /// </summary>
        string WorkingDirectory { get; }
    }
}
