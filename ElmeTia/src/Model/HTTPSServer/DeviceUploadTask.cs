/*
 * Pushes a design to a device in the background by raising the static FilePushedToDevice event on
 * a thread-pool task. The handler receives callbacks through which it reports state, total size,
 * per-file byte counts and file completion, and this task turns them into the overall
 * ProgressPercentage.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ElmeTia.Logging;

namespace ElmeTia.Model.HTTPSServer
{
    public class DeviceUploadTask : DeviceTaskBase
    {
        public static EventHandler<FilePushedToDeviceEventArgs> FilePushedToDevice;

        private long fileListByteSize;
        private readonly Object byteLock = new Object();
        private long totalBytesUploaded;
        private long lastFileBytesUploaded;

        private readonly Task _task;
        protected override Task task => _task;

        public DeviceUploadTask(MemoryStream fileContents, string fileName, string deviceID, DesignConversionOptions fileOptions)
        {
            var args = new FilePushedToDeviceEventArgs(fileContents, fileName, deviceID, fileOptions, ProgressChanged, UploadStateChanged, SetTotalFileSize, FileCompleted);
            _task = Task.Run(() => { FilePushedToDevice?.Invoke(this, args); });
        }

        private void SetTotalFileSize(long sizeInBytes)
        {
            if (sizeInBytes == 0)
            {
                throw new ArgumentException("Cannot upload empty files to the device");
            }
            totalBytesUploaded = 0;
            fileListByteSize = sizeInBytes;
        }

        private void FileCompleted()
        {
            lastFileBytesUploaded = 0;
        }

        private void ProgressChanged(ulong bytesUploaded)
        {
            lock (byteLock)
            {
                long signedBytesUploaded = (long)bytesUploaded;
                long byteChange = signedBytesUploaded - lastFileBytesUploaded;
                totalBytesUploaded += byteChange;
                lastFileBytesUploaded = signedBytesUploaded;
                // Per-file cumulative counts become a running total. With 1000 bytes in all,
                // reports of 200 and then 500 give 50%; FileCompleted resets the baseline, and a
                // report of 300 for the next file gives 80%. SetTotalFileSize must run first,
                // because a total of zero would divide by zero here.
                ProgressPercentage = (int)(totalBytesUploaded * 100 / fileListByteSize);
            }
        }
    }
}
