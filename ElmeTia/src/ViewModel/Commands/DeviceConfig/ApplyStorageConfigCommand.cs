/*
 * Sends a device's storage settings to the device in three steps: serial port, then emulation
 * profile and memory size, then compatibility mode. Each step compares the requested value with
 * the DeviceModel and does nothing when they match. On a change it may ask the user to confirm,
 * sends a device command under a wait cursor, and only after success writes the new value into the
 * model and saves it to the database. The first step that is declined or gets an HttpException
 * stops the run and reports failure, and steps already done stay applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeTia.Logging;
using DraneZa;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
    public class ApplyStorageConfigCommand : CallbackRelayCommand<StorageConfigValues>
    {
        /// <summary>
        /// Stores the DeviceModel after each successful device update, so the saved copy matches
        /// what the device accepted.
        /// </summary>
        private readonly IDatabase database;

        /// <summary>
        /// Builds the serial, storage and behaviour commands that are sent to the device.
        /// </summary>
        private readonly IDeviceCommandFactory commandFactory;

        /// <summary>
        /// Each device call runs inside a using block over a wait cursor from this factory, which
        /// ends the cursor when the block exits, including on an error.
        /// </summary>
        private readonly IWaitCursorFactory waitCursorFactory;

        public ApplyStorageConfigCommand(IDatabase database, IDeviceCommandFactory commandFactory, IWaitCursorFactory waitCursorFactory)
        {
            this.database = database;
            this.commandFactory = commandFactory;
            this.waitCursorFactory = waitCursorFactory;
            execute = Apply;
        }

        /// <summary>
        /// The steps run in this fixed order, and NotifyCommandCompleted is called once per run:
        /// false at the first failing step, true only when all three return true. A serial change
        /// that went through is not undone when a later step is declined or fails.
        /// </summary>
        public void Apply(StorageConfigValues values)
        {

            // The form holds the inverse flag, so DisableSerial = true asks for the serial port to
            // be turned off.
            if (!ApplySerialEnabled(!values.DisableSerial, values.DeviceVM.Model))
            {
                NotifyCommandCompleted(false);
                return;
            }

            if (!ApplyEmulationAndMemorySize(values.ShouldEmulate,
                                             values.EmulateYEData,
                                             values.EmulateSandisk,
                                             values.MemoryOptions,
                                             values.CustomSizeMB,
                                             values.DeviceVM.Model))
            {
                NotifyCommandCompleted(false);
                return;
            }

            if (!ApplyBehaviourConfig(values.EnableCompatibilityMode, values.DeviceVM.Model))
            {
                NotifyCommandCompleted(false);
                return;
            }

            NotifyCommandCompleted(true);
        }

        /// <summary>
        /// Returns true when nothing changed or the update went through. Returns false when the
        /// user declines the warning or the device call throws HttpException.
        /// </summary>
        private bool ApplyBehaviourConfig(bool enableCompatibilityMode,
                                          DeviceModel deviceModel)
        {
            if (enableCompatibilityMode != deviceModel.EnableCompatibilityMode)
            {
                if (MessageBox.ShowConfirmation(ResManager.GetString(StrKeys.IDS_WARN_FILES_LOST_COMPAT_MODE),
                                                ResManager.GetString(StrKeys.IDS_CONFIRM),
                                                System.Windows.MessageBoxResult.Yes) != System.Windows.MessageBoxResult.Yes)
                {
                    return false;
                }

                using (waitCursorFactory.CreateWaitCursor())
                {
                    // clearStorageOnPower is copied from the model's current AutoDeletionEnabled,
                    // so this request keeps that setting unchanged. Disk checking at power-on is
                    // requested exactly when compatibility mode is off: enabling sends (hdd true,
                    // check false), and disabling sends (false, true).
                    BehaviourConfigData behaviourConfig = new BehaviourConfigData
                    {
                        clearStorageOnPower = deviceModel.AutoDeletionEnabled,
                        hddCompatibilityMode = enableCompatibilityMode,
                        checkDiskOnPower = !enableCompatibilityMode
                    };

                    try
                    {
                        commandFactory.MakeUpdateBehaviour(deviceModel, behaviourConfig).Execute(true);
                    }
                    catch (HttpException e)
                    {
                        Log.Exception(e, "");
                        MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED, e.Message));
                        return false;
                    }

                    // The model is updated only after the device accepted the command, so after an
                    // HttpException both the model and the database keep the old value.
                    deviceModel.EnableCompatibilityMode = enableCompatibilityMode;
                    database.InsertOrUpdateDevice(deviceModel);

                    Log.Info($"Set EnableCompatibilityMode to {deviceModel.EnableCompatibilityMode} for device (Tag {deviceModel.ID})");
                }
            }

            return true;
        }

        /// <summary>
        /// Emulation profile and memory size are compared separately, but any change to either
        /// sends one combined storage command.
        /// </summary>
        private bool ApplyEmulationAndMemorySize(bool shouldEmulate,
                                                 bool emulateYEData,
                                                 bool emulateSandisk,
                                                 IEnumerable<MemoryOption> memoryOptions,
                                                 int customSizeMB,
                                                 DeviceModel deviceModel)
        {
            // The profile is chosen by precedence. With shouldEmulate false the default profile is
            // used whatever the other flags say. YEData wins over SanDisk when both are set, and
            // shouldEmulate with neither set also falls back to the default.
            USBEmulationProfile emulationProfile = USBEmulationProfile.DefaultEmulationProfile;
            if (shouldEmulate)
            {
                if (emulateYEData)
                {
                    emulationProfile = USBEmulationProfile.YEDataEmulationProfile;
                }
                else if (emulateSandisk)
                {
                    emulationProfile = USBEmulationProfile.SanDiskEmulationProfile;
                }
            }

            // First throws InvalidOperationException when no option is marked selected, so the
            // options must hold at least one selected entry.
            MemoryOption selectedOption = memoryOptions.First(memoryOption => memoryOption.IsSelected);
            // A custom entry converts the typed megabytes, for example 256 becomes 256,000,000
            // bytes; a preset uses its own byte count.
            int memorySize = selectedOption.IsCustom ? MBtoB(customSizeMB) : selectedOption.Bytes;
            bool memorySizeChanged = memorySize != deviceModel.MemorySize;
            bool emulationProfileChanged = !emulationProfile.Equals(deviceModel.EmulationProfile);

            if (memorySizeChanged || emulationProfileChanged)
            {
                // The data-loss warning is shown only when the size changes; a change of the
                // emulation profile alone proceeds without asking.
                if (memorySizeChanged && MessageBox.ShowConfirmation(ResManager.GetString(StrKeys.IDS_WARN_FILES_LOST_MEMORY_SIZE),
                                                                     ResManager.GetString(StrKeys.IDS_CONFIRM),
                                                                     System.Windows.MessageBoxResult.Yes) != System.Windows.MessageBoxResult.Yes)
                {
                    return false;
                }

                using (waitCursorFactory.CreateWaitCursor())
                {
                    // The size is always sent, even when only the profile changed; it then carries
                    // the unchanged current size.
                    WrappedStorageConfigData wrappedStorageConfig = new WrappedStorageConfigData
                    {
                        storage = new StorageConfigData
                        {
                            size = memorySize
                        }
                    };
                    // Vendor and product identity fields are filled only for a profile change and
                    // are left at their defaults otherwise.
                    if (emulationProfileChanged)
                    {
                        wrappedStorageConfig.storage.vid = emulationProfile.VendorID;
                        wrappedStorageConfig.storage.pid = emulationProfile.ProductID;
                        wrappedStorageConfig.storage.manufacturer = emulationProfile.Manufacturer;
                        wrappedStorageConfig.storage.productName = emulationProfile.ProductName;
                    }

                    try
                    {
                        // Only the inner storage object is passed to the factory; the wrapper
                        // serves just to build it.
                        commandFactory.MakeUpdateStorage(deviceModel, wrappedStorageConfig.storage).Execute(true);
                    }
                    catch (HttpException e)
                    {
                        Log.Exception(e, "");
                        MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED, e.Message));
                        return false;
                    }

                    if (memorySizeChanged)
                    {
                        deviceModel.MemorySize = memorySize;
                    }
                    if (emulationProfileChanged)
                    {
                        deviceModel.EmulationProfile = emulationProfile;
                    }
                    database.InsertOrUpdateDevice(deviceModel);

                    // Both values are logged after any change, including the one that stayed the
                    // same.
                    Log.Info($"Set memory size to {deviceModel.MemorySize} for device (Tag {deviceModel.ID})\n" +
                             $"Set emulation mode to {deviceModel.EmulationProfile.Manufacturer} for device (Tag {deviceModel.ID})");
                }
            }

            return true;
        }

        /// <summary>
        /// Enabling the serial port goes ahead without a prompt. Only switching it off asks for
        /// confirmation.
        /// </summary>
        private bool ApplySerialEnabled(bool isEnabled,
                                        DeviceModel deviceModel)
        {
            if (isEnabled != deviceModel.SerialEnabled)
            {
                string warningMessage = ResManager.GetString(StrKeys.IDS_DISABLE_SERIAL_WARNING);
                if (!isEnabled && MessageBox.ShowConfirmation(warningMessage,
                                                              ResManager.GetString(StrKeys.IDS_CONFIRM),
                                                              System.Windows.MessageBoxResult.Yes) != System.Windows.MessageBoxResult.Yes)
                {
                    return false;
                }

                using (waitCursorFactory.CreateWaitCursor())
                {
                    try
                    {
                        commandFactory.MakeUpdateSerial(deviceModel, isEnabled).Execute(true);
                    }
                    catch (HttpException e)
                    {
                        Log.Exception(e, "");
                        MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED, e.Message));
                        return false;
                    }
                }
                // This runs after the using block, so the wait cursor has ended before the model
                // is saved.
                deviceModel.SerialEnabled = isEnabled;
                database.InsertOrUpdateDevice(deviceModel);

                Log.Info($"Set Serial Enabled to {deviceModel.SerialEnabled} for device (Tag {deviceModel.ID})");
            }

            return true;
        }

        /// <summary>
        /// Uses decimal megabytes (10^6 bytes): 4 gives 4,000,000.
        /// </summary>
        private int MBtoB(int megabytes)
        {
            return megabytes * 1000000; // B = MB * 10^6
        }
    }
}
