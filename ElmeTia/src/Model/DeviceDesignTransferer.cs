/*
 * Handles four kinds of request-handler events: converting a design and uploading it to a device
 * over SFTP, adding a design to the design queue, listing every file on a device, and downloading
 * chosen files from a device. The constructor subscribes the handlers and Dispose removes them.
 * The three device handlers share one pattern. Each takes a per-device lock, looks the device up,
 * opens an SFTP manager through a wrapper disposed at the end, flashes the status LED yellow,
 * reports progress and a final TaskState through callbacks on the event args, and restores the
 * previous LED config in a finally block. Failures become TaskState values and error LED colours
 * instead of reaching the event raiser; only the queue handler throws.
 */
using ElmeTia.Logging;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Interop;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace ElmeTia.Model
{
    public class DeviceDesignTransferer : IDeviceDesignTransferer
    {
        private readonly IDeviceManager deviceManager;
        private readonly IESRequestHandler requestHandler;
        private readonly IDesignQueue designQueue;
        private readonly ISFTPManagerFactory sftpManagerFactory;
        private readonly IDesignConverter converter;
        private readonly ILEDManager ledManager;
        private readonly INativeInteropInterface interopInterface;

        public DeviceDesignTransferer(
            IESRequestHandler requestHandler,
            IDeviceManager deviceManager,
            IDesignQueue designQueue, 
            ISFTPManagerFactory sftpManagerFactory,
            IDesignConverter converter,
            ILEDManager ledManager,
            INativeInteropInterface interopInterface)
        {
            this.deviceManager = deviceManager;
            this.requestHandler = requestHandler;
            this.designQueue = designQueue;
            this.sftpManagerFactory = sftpManagerFactory;
            this.converter = converter;
            this.ledManager = ledManager;
            this.interopInterface = interopInterface;

            // These subscriptions keep this instance reachable from requestHandler and keep it
            // handling events until Dispose detaches them.
            this.requestHandler.FilePushedToDevice += PushToDevice;
            this.requestHandler.FilePushedToQueue += PushToDesignQueue;
            this.requestHandler.FileSystemReadFromDevice += ReadFromDevice;
            this.requestHandler.FilePulledFromDevice += PullFromDevice;
        }

        /// <summary>
        /// Removes exactly the four handlers added in the constructor; the injected dependencies
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            requestHandler.FilePushedToQueue -= PushToDesignQueue;
            requestHandler.FilePushedToDevice -= PushToDevice;
            requestHandler.FileSystemReadFromDevice -= ReadFromDevice;
            requestHandler.FilePulledFromDevice -= PullFromDevice;
        }

        /// <summary>
        /// Returns true when the file was written and false when any other failure was logged.
        /// SftpFileOverwriteException and SftpExceededStorageException are left to propagate, so
        /// PushToDevice can turn them into FileExists and StorageFull.
        /// </summary>
        public bool Upload(
            DeviceModel device,
            Stream fileStream,
            string fileName,
            ISFTPManager sftpManager,
            Action<ulong> progressCallback = null,
            bool forceOverwrite = true)
        {
            try
            {
                // A null or empty OutputFolder skips the folder check, and the remote path is then
                // just fileName.
                if (!string.IsNullOrEmpty(device.OutputFolder))
                {
                    if (!sftpManager.PathExists(device, device.OutputFolder))
                    {
                        sftpManager.CreateDirectory(device, device.OutputFolder);
                    }
                }

                // The path is plain concatenation with no separator added: OutputFolder "designs/"
                // and fileName "a.dst" give "designs/a.dst".
                sftpManager.UploadFile(
                    device,
                    fileStream,
                    device.OutputFolder + fileName,
                    progressCallback,
                    forceOverwrite);

                return true;
            }
            catch (Exception exception) when (!(exception is SftpFileOverwriteException ||
                                                exception is SftpExceededStorageException))
            {
                Log.Exception(exception, "SFTP failure when uploading design to device (Tag " + device.ID + ").");
                return false;
            }
        }

        private void PushToDevice(object sender, FilePushedToDeviceEventArgs e)
        {
            // GetOrAdd hands out one lock object per device ID. Push, read and pull requests for
            // the same device therefore run one at a time, while different devices proceed in
            // parallel. The new object is only stored on the first call for an ID.
            lock (deviceManager.DeviceLocks.GetOrAdd(e.DeviceID, new object()))
            {
                var device = deviceManager.GetDevice(e.DeviceID);
                // A missing device or one with no network connection ends the request as
                // ServerError before any SFTP or LED work. The finally block is never entered
                // here.
                if (device == null || device.NetworkConnection == null)
                {
                    Log.Error("Failed to convert and upload design (" + e.FileName +
                        ") sent from ES to device (Tag " + e.DeviceID + "): Device not found.");
                    e.UploadStateCallback(TaskState.ServerError);
                    return;
                }

                try
                {
                    using (var backgroundSFTPManager = new BackgroundSFTPManagerDestructionWrapper(sftpManagerFactory))
                    {
                        var sftpManager = backgroundSFTPManager.CreateManager(device);

                        // Yellow flashing at 500/500 marks the transfer in progress; the finally
                        // block restores the prior LED state.
                        ledManager.SetStatusLED(device, LEDMode.flash, LEDColors.Yellow, 500, 500);

                        // False covers both a failed conversion and an upload failure that Upload
                        // caught and logged.
                        if (ConvertAndUpload(device, sftpManager, e))
                        {
                            e.UploadStateCallback(TaskState.Succeeded);
                            Log.Info(
                            "Successfully pushed design (" + e.FileName + ") from ES to device (Tag " + device.ID + ")");
                        }
                        else
                        {
                            e.UploadStateCallback(TaskState.ServerError);
                            ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red, 500, 500);
                        }
                    }
                }
                catch (SftpFileOverwriteException)
                {
                    Log.Info("Upload failed: file already exists on device.");
                    e.UploadStateCallback(TaskState.FileExists);
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Orange, 500, 500);
                }
                catch (SftpExceededStorageException)
                {
                    Log.Info("Upload failed: Not enough storage space on device.");
                    e.UploadStateCallback(TaskState.StorageFull);
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red, 500, 500);
                }
                catch (Exception exception)
                {
                    Log.Exception(exception, "Failed to convert and upload design (" + e.FileName +
                    ") sent from ES to device (Tag " + device.ID + ")");
                    e.UploadStateCallback(TaskState.ServerError);
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red, 500, 500);
                }
                finally
                {
                    // Runs after success and after every caught error, so the LED config is
                    // restored once the error LED has been set.
                    ledManager.ApplyPreviousConfig(device);
                }
            }
        }

        /// <summary>
        /// Converts the design into a temporary directory and uploads each file produced, stopping
        /// at the first failed upload. Only when every file is sent and the pusher supplied its own
        /// options does it copy those options onto the device model.
        /// </summary>
        private bool ConvertAndUpload(DeviceModel device, ISFTPManager sftpManager, FilePushedToDeviceEventArgs e)
        {
            // Without explicit options, the device's current extension and rotation drive the
            // conversion, and the device config is left unchanged at the end.
            var options = e.FileOptions ?? new DesignConversionOptions(
                device.OutputFileType.Extension, device.RotateDesign);

            var conversionDirectory = converter.ConvertDesign(
                e.FileName,
                options,
                e.FileContents);

            // A null directory is the converter's failure signal; nothing has been sent yet.
            if (conversionDirectory == null)
            {
                Log.Error("Failed to convert design file to format (" + device.OutputFileType.Description + ")");
                return false;
            }

            // Ties the conversion directory to this block, so it is handed to FileAutoDeleter's
            // disposal on the early false return and on exceptions too.
            using (new FileAutoDeleter(conversionDirectory))
            {
                // Only top-level files are listed; subfolders of the conversion output are not
                // uploaded.
                var outputFilePaths = Directory.GetFiles(conversionDirectory);

                // Uploading and the total byte count are reported before the first byte is sent,
                // so the per-file progress callbacks can be measured against that total.
                e.UploadStateCallback(TaskState.Uploading);
                e.TotalFileSizeCallback(CalculateFilesSize(outputFilePaths));

                foreach (var outputFile in outputFilePaths)
                {
                    using (var fileStream = new FileStream(outputFile, FileMode.Open))
                    {
                        if (!Upload(
                            device,
                            fileStream,
                            Path.GetFileName(outputFile),
                            sftpManager,
                            e.ProgressCallback,
                            forceOverwrite: true))
                        {
                            // Files uploaded before this failure stay on the device.
                            return false;
                        }

                        e.FileUploadCompletedCallback();
                        Log.Info("Successfully uploaded " + outputFile + " to device (Tag " + device.ID + ")");
                    }
                }

                // Explicit options become the device's new defaults. An extension that matches no
                // known output type still updates RotateDesign and keeps the old OutputFileType.
                if (e.FileOptions != null)
                {
                    var outputFileType = GetOutputFileTypeDataFromExtension(
                        e.FileOptions.OutputFileExtension);

                    if (!outputFileType.Equals(OutputFileTypeData.Empty))
                    {
                        // A clone keeps the device from sharing the instance held in the interop
                        // type list.
                        device.OutputFileType = outputFileType.Clone();
                    }
                    device.RotateDesign = e.FileOptions.RotateDesign;

                    Log.Info("Applied device config after design push:\n" +
                    $"Output file type: {device.OutputFileType.Description}" + "\n" +
                    $"Rotate design: {device.RotateDesign}");
                }
            }

            return true;
        }

        /// <summary>
        /// Sums the on-disk lengths; an empty array yields 0.
        /// </summary>
        private long CalculateFilesSize(string[] filePaths)
        {
            long totalSize = 0;
            foreach (var filePath in filePaths)
            {
                totalSize += new FileInfo(filePath).Length;
            }

            return totalSize;
        }

        /// <summary>
        /// Rejects work by throwing HttpException. A name already in the queue gives 409 Conflict,
        /// and AddDesign returning false gives 500. It takes no device lock and touches no device.
        /// </summary>
        private void PushToDesignQueue(object sender, FilePushedToQueueEventArgs e)
        {
            if (designQueue.ContainsDesignWithName(e.FileName))
            {
                throw new HttpException(HttpStatusCode.Conflict,
                    "File already exists in design queue");
            }

            var addedToQueue = designQueue.AddDesign(
                e.FileContents, e.FileName, e.DateModified);

            if (!addedToQueue)
            {
                throw new HttpException(HttpStatusCode.InternalServerError,
                    "Failed to add design to design queue");
            }
        }

        /// <summary>
        /// Matches the extension with exact, case-sensitive string equality against the
        /// EmbroideryConnectDevice output types, taking the first hit. No hit returns the Empty
        /// sentinel instead of null.
        /// </summary>
        private OutputFileTypeData GetOutputFileTypeDataFromExtension(string extension)
        {
            var fileType = interopInterface.GetOutputFileTypes(MachineConnectionType.EmbroideryConnectDevice).FirstOrDefault(oft => oft.Extension == extension);
            if (fileType == null)
            {
                return OutputFileTypeData.Empty;
            }

            return fileType;
        }

        /// <summary>
        /// Walks the device tree level by level. Each pass reports and removes the plain files,
        /// then replaces the remaining directories with their combined contents. The loop ends when
        /// a level is empty. Example: root holds a.dst and folder D, which holds b.dst. Pass one
        /// reports a.dst and the list becomes [b.dst]; pass two reports b.dst and the list becomes
        /// empty.
        /// </summary>
        private void ReadFromDevice(object sender, FileSystemReadFromDeviceEventArgs e)
        {
            lock (deviceManager.DeviceLocks.GetOrAdd(e.DeviceID, new object()))
            {
                var device = deviceManager.GetDevice(e.DeviceID);
                if (device == null || device.NetworkConnection == null)
                {
                    Log.Error("Failed to read designs from device (Tag " + e.DeviceID + "): Device not found.");
                    e.ReadStateCallback(TaskState.ServerError);
                    return;
                }

                try
                {
                    using (var backgroundSFTPManager = new BackgroundSFTPManagerDestructionWrapper(sftpManagerFactory))
                    {
                        // Downloading is reported before the SFTP manager is even created, so a
                        // connection failure moves straight from Downloading to ServerError.
                        e.ReadStateCallback(TaskState.Downloading);
                        ledManager.SetStatusLED(device, LEDMode.flash, LEDColors.Yellow, 500, 500);

                        var sftpManager = backgroundSFTPManager.CreateManager(device);
                        var unprocessedFiles = sftpManager.ListRootDirectory(device);
                        while (unprocessedFiles.Count != 0)
                        {
                            // RemoveAll leaves only directories in the list, and those are the
                            // entries expanded on the next line.
                            unprocessedFiles.RemoveAll(sftpFile =>
                            {
                                if (!sftpFile.IsDirectory)
                                {
                                    var (name, lastWriteTime, fileSize) = GetDeviceFileDetails(sftpFile);

                                    e.DeviceContentsCallback(name, lastWriteTime, fileSize);
                                    return true;
                                }
                                return false;
                            });

                            unprocessedFiles = unprocessedFiles
                                .SelectMany(sftpFile => sftpManager.ListDirectory(device, sftpFile.FullName))
                                .ToList();
                        }

                        e.ReadStateCallback(TaskState.Succeeded);
                    }
                }
                catch (Exception exception)
                {
                    // Logged with an empty message, so only the exception itself identifies the
                    // failure. No error LED is set on this path.
                    Log.Exception(exception, "");
                    e.ReadStateCallback(TaskState.ServerError);
                }
                finally
                {
                    ledManager.ApplyPreviousConfig(device);
                }
            }
        }

        /// <summary>
        /// Strips a leading "/virtual" (8 characters) only when it starts the path:
        /// "/virtual/designs/a.dst" becomes "/designs/a.dst", while "/data/virtual/x" is returned
        /// unchanged.
        /// </summary>
        private string GetNameWithoutVirtual(string original)
        {
            if (original.IndexOf("/virtual") == 0)
            {
                return original.Remove(0, 8);
            }

            return original;
        }

        private (string name, string lastWriteTime, string fileSize) GetDeviceFileDetails(ISftpFile sftpFile)
        {
            var name = GetNameWithoutVirtual(sftpFile.FullName);
            // The time is taken in UTC; "T" and "Z" are literal characters in this custom format,
            // and the size is written as a decimal byte count.
            var lastWriteTime = sftpFile.Attributes.LastWriteTimeUtc.ToString("yyyyMMddTHH:mm:ssZ");
            var fileSize = sftpFile.Attributes.Size.ToString();

            return (name, lastWriteTime, fileSize);
        }

        /// <summary>
        /// Follows the same lock, lookup, LED and callback pattern as PushToDevice. A
        /// DeviceDownloadException is logged with its own message, and any other failure with a
        /// generic one.
        /// </summary>
        private void PullFromDevice(object sender, FilePulledFromDeviceEventArgs e)
        {
            lock (deviceManager.DeviceLocks.GetOrAdd(e.DeviceID, new object()))
            {
                var device = deviceManager.GetDevice(e.DeviceID);
                if (device == null || device.NetworkConnection == null)
                {
                    Log.Error("Failed to pull design from device (Tag " + e.DeviceID +
                        "): Device not found.");
                    e.DownloadStateCallback(TaskState.ServerError);
                    return;
                }

                try
                {
                    using (var backgroundSFTPManager = new BackgroundSFTPManagerDestructionWrapper(sftpManagerFactory))
                    {
                        var sftpManager = backgroundSFTPManager.CreateManager(device);

                        ledManager.SetStatusLED(device, LEDMode.flash, LEDColors.Yellow, 500, 500);
                        DownloadFile(device, sftpManager, e);

                        e.DownloadStateCallback(TaskState.Succeeded);
                    }
                }
                catch (DeviceDownloadException ex)
                {
                    Log.Exception(ex, ex.Message);
                    e.DownloadStateCallback(TaskState.ServerError);
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red, 500, 500);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Failed to download designs from device (Tag " + device.ID + ")");
                    e.DownloadStateCallback(TaskState.ServerError);
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red, 500, 500);
                }
                finally
                {
                    ledManager.ApplyPreviousConfig(device);
                }
            }
        }

        private void DownloadFile(DeviceModel device, ISFTPManager sftpManager, FilePulledFromDeviceEventArgs e)
        {
            e.DownloadStateCallback(TaskState.Downloading);

            // This query is not materialized. The Sum and the foreach each enumerate it, so
            // CreateDerivedManager runs once per name for the size total and again for the
            // downloads.
            var downloadManagers = e.FileNames.Select(name => CreateDerivedManager(name, device, sftpManager));
            e.TotalFileSizeCallback(downloadManagers.Sum(manager => manager.DownloadSizeInBytes));

            foreach (var downloadManager in downloadManagers)
            {
                // The target callback gets only the file part of ParentFileName, and it is sent
                // before that file's download starts.
                var fileName = Path.GetFileName(downloadManager.ParentFileName);
                e.FileDownloadTargetCallback(fileName);

                var downloadedGroup = downloadManager.Download(e.ProgressCallback);
                e.FileDownloadCompletedCallback(downloadedGroup);
                Log.Info($"Successfully downloaded {fileName} from device (Tag {device.ID})");
            }
        }

        /// <summary>
        /// A name ending in ".EXP", compared case-insensitively, gets the EXP-specific manager;
        /// every other extension, or none, uses the base DownloadManager.
        /// </summary>
        private DownloadManager CreateDerivedManager(string name, DeviceModel device, ISFTPManager sftpManager)
        {
            if (Path.GetExtension(name).Equals(".EXP", StringComparison.OrdinalIgnoreCase))
                return new EXPDownloadManager(name, device, sftpManager);

            return new DownloadManager(name, device, sftpManager);
        }
    }
}
