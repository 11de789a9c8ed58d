/*
 * Downloads a file from a device over SFTP into memory and wraps it in a DownloadGroup. The base
 * class fetches only the named file. The EXP variant also fetches a sibling .inf file when one
 * exists on the device and returns it as a child of the same group.
 */
using ElmeTia.Logging;
using ElmeTia.Model.SFTP;
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeTia.Utilities;
using Renci.SshNet.Sftp;
using System.IO;

namespace ElmeTia.Model.HTTPSServer
{
    public class DownloadManager
    {
        protected DeviceModel Device { get; }

        protected ISFTPManager SFTPManager { get; }

        public long DownloadSizeInBytes
        {
            get; protected set;
        }

        private readonly string extendedFileName;
        public string ParentFileName => extendedFileName;

        public DownloadManager(string fullName, DeviceModel device, ISFTPManager sftpManager)
        {
            extendedFileName = fullName;
            Device = device;
            SFTPManager = sftpManager;
            // The size is read once at construction and is 0 for a missing path; it covers only
            // the parent file.
            DownloadSizeInBytes = GetFileSizeInBytes(fullName);
        }

        public virtual DownloadGroup Download(Action<ulong> progressCallback) => 
            new DownloadGroup(DownloadFile(extendedFileName, progressCallback));

        protected (string, byte[]) DownloadFile(string name, Action<ulong> progressCallback)
        {
            using var fileContent = new MemoryStream();

            if (!SFTPManager.DownloadFile(Device, name, fileContent, progressCallback))
            {
                throw new DeviceDownloadException($"Failed to download file {name} from Device {Device.Name} (Tag {Device.ID})");
            }
                
            // Only the file name without its directory is kept, and the bytes are copied out
            // before the stream is disposed at method exit.
            return (Path.GetFileName(name), fileContent.ToArray());
        }

        protected long GetFileSizeInBytes(string fullFileName)
        {
            // Swallow any access errors if the file can't be found. We'll show the error later during the download.
            return SFTPManager.PathExists(Device, fullFileName) ? SFTPManager.GetFile(Device, fullFileName).Attributes.Size : 0;
        }
    }

    public class EXPDownloadManager: DownloadManager
    {
        private readonly List<string> childFileNames;

        public EXPDownloadManager(string fullName, DeviceModel device, ISFTPManager sftpManager) 
            : base(fullName, device, sftpManager)
        {
            childFileNames = new List<string>();
            // For a parent /d/rose.exp this checks for /d/rose.inf.
            var infFile = Path.ChangeExtension(fullName, ".inf");
            if (sftpManager.PathExists(device, infFile))
            {
                childFileNames.Add(infFile);
            }
        }

        public override DownloadGroup Download(Action<ulong> progressCallback)
        {
            // The parent is downloaded first while the arguments are built. The children are
            // downloaded when DownloadGroup's constructor enumerates the Select, and every file
            // reports through the same callback, whose byte count restarts for each file.
            return (childFileNames.Count != 0) 
                ? new DownloadGroup(DownloadFile(ParentFileName, progressCallback), childFileNames.Select(name => DownloadFile(name, progressCallback))) 
                : base.Download(progressCallback);
        }
    }
}
