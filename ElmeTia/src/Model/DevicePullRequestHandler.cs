/*
 * Serves pull requests: when a device reports a scanned barcode, the handler finds a queued design
 * whose file name matches the scanned text, converts it to the device's output format and pushes
 * the resulting files to the device over SFTP, using the status LED to signal progress and errors.
 * It subscribes to the listener's BarcodeRead event on construction and unsubscribes in Dispose.
 * Each request runs under a per-device lock taken from the device manager, and the design queue's
 * lock is held only while a design is chosen and, if RemoveOnPull is set, removed. If the upload
 * path fails and RemoveOnPull is set, the design is put back into the queue so it is not lost.
 */
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace ElmeTia.Model
{
    public class DevicePullRequestHandler : IDevicePullRequestHandler, IDisposable
    {
        #region instance

        private readonly IDeviceManager deviceManager;
        private readonly IDeviceListenerEventManager listenerEventManager;
        private readonly IDesignQueue designQueue;
        private readonly ISFTPManagerFactory sftpManagerFactory;
        private readonly IDeviceDesignTransferer designTransferer;
        private readonly IDesignConverter converter;
        private readonly ILEDManager ledManager;

        public DevicePullRequestHandler(ISFTPManagerFactory sftpManagerFactory, IDeviceManager deviceManager, IDesignQueue designQueue, 
            IDeviceListenerEventManager listenerEventManager, IDeviceDesignTransferer designTransferer, IDesignConverter converter, ILEDManager ledManager)
        {
            this.listenerEventManager = listenerEventManager;
            this.sftpManagerFactory = sftpManagerFactory;
            this.deviceManager = deviceManager;
            this.designQueue = designQueue;
            this.designTransferer = designTransferer;
            this.converter = converter;
            this.ledManager = ledManager;

            // Subscribing here means the instance starts serving requests as soon as it is built;
            // Dispose must be called to detach it, or the event manager keeps it alive and it
            // keeps handling barcodes.
            listenerEventManager.BarcodeRead += ServePullRequest;
        }

        public void Dispose()
        {
            listenerEventManager.BarcodeRead -= ServePullRequest;
        }

        /// <summary>
        /// Handles a device barcode notification and attempts to upload a design with a matching 
        /// name to the device if one exists.
        /// </summary>
        private void ServePullRequest(object sender, DeviceEventData eventData)
        {
            DeviceModel device = deviceManager.GetDevice(eventData.deviceId);

            if (device == null)
            {
                Log.Error("Received barcode event from an unknown device");
                return;
            }

            // GetOrAdd may build a throwaway object on each call, but only the first one stored
            // for a device ID is ever locked on, so concurrent pulls for the same device run one
            // after another.
            lock (deviceManager.DeviceLocks.GetOrAdd(device.ID, new object()))
            {
                DesignFileItem design = null;

                // Looking up and removing under one queue lock keeps two devices from both taking
                // the same design when RemoveOnPull is on.
                lock (designQueue.Lock)
                {
                    design = GetIdealDesignToUpload(device, eventData.supplemental);

                    if (design != null && designQueue.RemoveOnPull)
                    {
                        designQueue.Remove(design);
                    }
                }

                if (design == null)
                {
                    Log.Info("Received pull request for file " + eventData.supplemental + " which does not exist in the queue.");
                    // An orange flash tells the operator that the scanned name matched nothing in
                    // the queue.
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Orange);
                    return;
                }

                if (!TryConnectAndUpload(device, design))
                {
                    if (designQueue.RemoveOnPull)
                    {
                        // Only re-added when it was removed above, so a failed pull leaves the
                        // queue as it was before the request.
                        designQueue.AddDesign(design);
                    }
                }
            }
        }

        /// <summary>
        /// Connects to the device and attempts to upload a pull request to the device
        /// </summary>
        private bool TryConnectAndUpload(DeviceModel device, DesignFileItem design)
        {
            // The using block disposes the wrapper on every return path below, including the early
            // failures.
            using (BackgroundSFTPManagerDestructionWrapper wrapper = new BackgroundSFTPManagerDestructionWrapper(sftpManagerFactory))
            {
                ISFTPManager sftpManager;
                try
                { 
                   sftpManager = wrapper.CreateManager(device);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                    return false;
                }


                // Yellow flashing marks a transfer in progress; if the LED cannot even be set, the
                // pull is abandoned without touching the error LED.
                if (!ledManager.SetStatusLED(device, LEDMode.flash, LEDColors.Yellow))
                {
                    return false;
                }

                // With AutoDeletionOnPull the device's root files are cleared before the new
                // design is sent; a failed delete shows a red error flash and then restores the
                // LED configuration saved before the yellow flash.
                if (device.AutoDeletionOnPull && !sftpManager.DeleteRootFiles(device))
                {
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red);
                    ledManager.ApplyPreviousConfig(device);
                    return false;
                }

                if (!ConvertAndUpload(device, sftpManager, design))
                {
                    ledManager.SetStatusErrorLED(device, LEDMode.flash, LEDColors.Red);
                    ledManager.ApplyPreviousConfig(device);
                    return false;
                }


                Log.Info("Successfully served pull request from device (Tag " + device.ID + "). File name: " + design.Name);
                // The overall result is whatever restoring the LED configuration returns, so a
                // failed restore makes the caller treat the pull as failed and requeue the design
                // even though the files were sent.
                return ledManager.ApplyPreviousConfig(device);
            }
        }

        private bool ConvertAndUpload(DeviceModel device, ISFTPManager sftpManager, DesignFileItem design)
        {
            // The target extension and rotation both come from the device's own settings.
            DesignConversionOptions designConversionOptions = new DesignConversionOptions(device.OutputFileType.Extension, device.RotateDesign);

            // Convert the design if needed.
            string resultingDirectory = converter.ConvertDesign(design.Name, designConversionOptions, design.Contents);

            // A null directory is how the converter signals failure; nothing is uploaded in that
            // case.
            if (resultingDirectory == null)
            {
                Log.Error("Failed to convert design file to format (" + device.OutputFileType.Description + ")");
                return false;
            }

            try
            {
                // Disposed when the try block exits, including the early return on a failed
                // upload, after every file stream opened below has been closed.
                using var fileAutoDeleter = new FileAutoDeleter(resultingDirectory);

                // Every file the converter produced is sent in turn and the loop stops at the
                // first failed upload; files already sent stay on the device.
                foreach (string filePath in Directory.GetFiles(resultingDirectory))
                {

                    // Handle upload over SFTP.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                    {
                        // Can't use a background task here because the File auto deleter would delete the directory from under us.
                        if (!designTransferer.Upload(device, fileStream, Path.GetFileName(filePath), sftpManager, null, true))
                        {
                            Log.Error("Failed to upload design to device (Tag " + device.ID + ")");
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the actual design file
        /// </summary>
        private DesignFileItem GetIdealDesignToUpload(DeviceModel device, string fileNameWithoutExtension)
        {
            // For scanned text "ROSE" on a device whose output extension is ".DST", this looks up
            // "ROSE.DST" first and, if that is not queued, falls back to "ROSE.EMB".
            DesignFileItem design = designQueue.GetDesignFromFileName(fileNameWithoutExtension + device.OutputFileType.Extension);

            design ??= designQueue.GetDesignFromFileName(fileNameWithoutExtension + ".EMB");

            return design;
        }

        #endregion
    }
}
