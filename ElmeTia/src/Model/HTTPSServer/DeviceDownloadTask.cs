using ElmeTia.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ElmeTia.Model.HTTPSServer
{
    /// <summary>
    /// Pulls files from a device through the FilePulledFromDevice handler and hands finished file
    /// groups to pollers through QueryContent.
    /// </summary>
    public class DeviceDownloadTask : DeviceTaskBase
    {
        public static EventHandler<FilePulledFromDeviceEventArgs> FilePulledFromDevice;

        //Concurrent Queue of completed Downloaded Filegroups
        private ConcurrentQueue<DownloadGroup> FileGroupsQueue { get; } = new ConcurrentQueue<DownloadGroup>();

        private long fileListByteSize;
        private readonly Object byteLock = new Object();
        private long totalBytesDownloaded;
        private long lastFileBytesDownloaded;
        private string currentDownloadFileName;

        private readonly Task _task;
        protected override Task task => _task;

        /// <summary>
        /// The task only counts as complete once the handler has returned and every queued group
        /// has been handed out by a query.
        /// </summary>
        public override bool IsCompleted => task.IsCompleted && FileGroupsQueue.IsEmpty;

        public DeviceDownloadTask(string deviceID, IEnumerable<string> fileNames)
        {
            currentDownloadFileName = "";
            var args = new FilePulledFromDeviceEventArgs(deviceID, fileNames, ProgressChanged, SetTotalFileSize, NextFileToDownload, FileCompleted, UploadStateChanged);
            _task = Task.Run(() => { FilePulledFromDevice?.Invoke(this, args); });
        }

        protected override string QueryContent()
        {
            // The state is read before dequeuing. Any pending group makes this reply
            // FileAccessReady, whatever State holds.
            var stateEnum = FileGroupsQueue.Count > 0 ? TaskState.FileAccessReady : this.State;

            //Dequeue all available filedownload groups. Serialize as batch and send to Query
            return new XDocument(
                        new XElement("Root",
                            new XElement("TaskState", (int)stateEnum),
                            new XElement("ProgressPercentage", ProgressPercentage),
                            new XElement("DownloadTargetFileName", currentDownloadFileName),
                            new XElement("FileGroups", FileGroupsQueue.DequeueAll().Select(contentGroup =>
                                new XElement("FileGroup",
                                    new XElement("Name", contentGroup.ParentName),
                                    new XElement("Content", contentGroup.ParentContent),
                                    new XElement("ChildFiles", contentGroup.Children.Select(childItem =>
                                        new XElement("Child",
                                            new XElement("Name", childItem.fileName),
                                            new XElement("Content", childItem.base64Content)))))))))
                    .ToString();
        }

        private void SetTotalFileSize(long sizeInBytes)
        {
            // Zero is rejected because ProgressChanged divides by this total.
            if (sizeInBytes == 0)
            {
                throw new ArgumentException("Cannot upload empty files to the device");
            }
            totalBytesDownloaded = 0;
            fileListByteSize = sizeInBytes;
        }

        private void NextFileToDownload(string name)
        {
            currentDownloadFileName = name;
        }

        private void FileCompleted(DownloadGroup fileGroup)
        {
            // The next file's byte count starts from zero again, so its first report counts in
            // full.
            lastFileBytesDownloaded = 0;
            FileGroupsQueue.Enqueue(fileGroup);
        }

        /// <summary>
        /// bytesDownloaded is cumulative for the current file only. SetTotalFileSize must have run
        /// first.
        /// </summary>
        private void ProgressChanged(ulong bytesDownloaded)
        {
            lock (byteLock)
            {
                long signedBytesDownloaded = (long)bytesDownloaded;
                //byteChange will represent the bytes sent in a downloadProgressChanged event call
                //it is also inconsistent across multiple downloads
                long byteChange = signedBytesDownloaded - lastFileBytesDownloaded;
                totalBytesDownloaded += byteChange;
                //must reset back to the total, as lastFileBytesDownloaded must represent only this downloadProgressChanged event
                lastFileBytesDownloaded = signedBytesDownloaded;
                // For example, with a 1000-byte total, reports of 200 and then 500 give a delta of
                // 300, a total of 500, and 50 percent.
                ProgressPercentage = (int)(totalBytesDownloaded * 100 / fileListByteSize);
            }
        }
    }
}
