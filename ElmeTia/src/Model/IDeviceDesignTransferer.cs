/*
 * Disposable uploader that sends a design stream to a remote path on a device through an SFTP
 * manager.
 */
using System;
using System.IO;
using ElmeTia.Model.SFTP;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    public interface IDeviceDesignTransferer : IDisposable
    {
        bool Upload(DeviceModel device, Stream fileStream, string remotePath, ISFTPManager sftpManager,
            Action<ulong> progressCallback = null, bool forceOverwrite = true);
    }
}
