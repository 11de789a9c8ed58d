/*
 * Immutable parameter objects that carry form values into the device configuration commands. Each
 * is filled only through its constructor and exposes get-only properties. Most also carry the
 * IDeviceViewModel of the target device. StorageConfigValues merges a MemorySizeValues and an
 * EmulateValues into one flat object, and ApplyStorageConfigCommand reads that object.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
    /// <summary>
    /// Holds the two auto-delete choices together with the device they apply to.
    /// </summary>
    public class DesignOptionsValues
    {
        public bool AutoDeleteOnPower { get; }
        public bool AutoDeleteOnPull { get; }

        public IDeviceViewModel DeviceVM { get; }

        public DesignOptionsValues(bool autoDeleteOnPower,
                                   bool autoDeleteOnPull,
                                   IDeviceViewModel deviceVM)
        {
            AutoDeleteOnPower = autoDeleteOnPower;
            AutoDeleteOnPull = autoDeleteOnPull;
            DeviceVM = deviceVM;
        }
    }

    /// <summary>
    /// Holds the device's name, output and machine settings together with the target device.
    /// </summary>
    public class DeviceConfigValues
    {
        public string DeviceName { get; }
        public string OutputFolder { get; }
        public OutputFileTypeData OutputFileType { get; }
        public string MachineModel { get; }
        public string MachineBrand { get; }
        /// <summary>
        /// The counts are stored as given; no range is checked here.
        /// </summary>
        public int HeadsCount { get; }
        public int NeedlesCount { get; }
        public bool RotateDesign { get; }

        public IDeviceViewModel DeviceVM { get; }

        public DeviceConfigValues(string deviceName,
                                  string outputFolder,
                                  OutputFileTypeData outputFileType,
                                  string machineModel,
                                  string machineBrand,
                                  int headsCount,
                                  int needlesCount,
                                  bool rotateDesign,
                                  IDeviceViewModel deviceVM)
        {
            DeviceName = deviceName;
            OutputFolder = outputFolder;
            OutputFileType = outputFileType;
            MachineBrand = machineBrand;
            MachineModel = machineModel;
            HeadsCount = headsCount;
            NeedlesCount = needlesCount;
            RotateDesign = rotateDesign;
            DeviceVM = deviceVM;
        }
    }

    /// <summary>
    /// Holds the SSID and security type only; the full network details are in WifiConfigValues.
    /// </summary>
    public class DeviceWifiConfigValues
    {
        public string NetworkSSID { get; }
        public WifiAuth SecurityType { get; }

        public IDeviceViewModel DeviceVM { get; }

        public DeviceWifiConfigValues(string networkSSID,
                                      WifiAuth securityType,
                                      IDeviceViewModel deviceVM)
        {
            NetworkSSID = networkSSID;
            SecurityType = securityType;
            DeviceVM = deviceVM;
        }
    }

    /// <summary>
    /// Has no device reference of its own; StorageConfigValues joins it to a device.
    /// </summary>
    public class EmulateValues
    {
        public bool ShouldEmulate { get; }
        /// <summary>
        /// ApplyStorageConfigCommand uses this flag only when ShouldEmulate is true, and it takes
        /// precedence over EmulateSandisk when both are set.
        /// </summary>
        public bool EmulateYEData { get; }
        public bool EmulateSandisk { get; }
        /// <summary>
        /// Holds the inverse of the requested serial state: true means the serial port should be
        /// off.
        /// </summary>
        public bool DisableSerial { get; }
        public bool EnableCompatibilityMode { get; }

        public EmulateValues(bool shouldEmulate,
                             bool emulateYEData,
                             bool emulateSandisk,
                             bool disableSerial,
                             bool enableCompatibilityMode)
        {
            ShouldEmulate = shouldEmulate;
            EmulateYEData = emulateYEData;
            EmulateSandisk = emulateSandisk;
            DisableSerial = disableSerial;
            EnableCompatibilityMode = enableCompatibilityMode;
        }
    }

    /// <summary>
    /// Holds the path of an update file and the device it is meant for.
    /// </summary>
    public class FirmwareUpdateValues
    {
        public string UpdateFilePath { get; }

        public IDeviceViewModel DeviceVM { get; }

        public FirmwareUpdateValues(string updateFilePath,
                                    IDeviceViewModel deviceVM)
        {
            UpdateFilePath = updateFilePath;
            DeviceVM = deviceVM;
        }
    }

    public class MemorySizeValues
    {
        /// <summary>
        /// ApplyStorageConfigCommand takes the first entry with IsSelected set, so at least one
        /// entry must be selected.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MemoryOption> MemoryOptions { get; }

        /// <summary>
        /// Read only when the selected option is custom, and converted at 10^6 bytes per MB, so 128
        /// means 128,000,000 bytes.
        /// </summary>
        public int CustomSizeMB { get; }

        public MemorySizeValues(System.Collections.Generic.IEnumerable<MemoryOption> memoryOptions,
                                int customSizeMB)
        {
            MemoryOptions = memoryOptions;
            CustomSizeMB = customSizeMB;
        }
    }

    /// <summary>
    /// Holds the Wi-Fi choice and the device settings of DeviceConfigValues in one object.
    /// </summary>
    public class SetupConfigValues
    {
        public string NetworkSSID { get; }
        public WifiAuth SecurityType { get; }
        public string DeviceName { get; }
        public string OutputFolder { get; }
        public OutputFileTypeData OutputFileType { get; }
        public bool RotateDesign { get; }
        public string MachineModel { get; }
        public string MachineBrand { get; }
        public int HeadsCount { get; }
        public int NeedlesCount { get; }

        public IDeviceViewModel DeviceVM { get; }

        public SetupConfigValues(string networkSSID,
                                 WifiAuth securityType,
                                 string deviceName,
                                 string outputFolder,
                                 OutputFileTypeData outputFileType,
                                 bool rotateDesign,
                                 string machineModel,
                                 string machineBrand,
                                 int headsCount,
                                 int needlesCount,
                                 IDeviceViewModel deviceVM)
        {
            NetworkSSID = networkSSID;
            SecurityType = securityType;
            DeviceName = deviceName;
            OutputFolder = outputFolder;
            OutputFileType = outputFileType;
            RotateDesign = rotateDesign;
            MachineBrand = machineBrand;
            MachineModel = machineModel;
            HeadsCount = headsCount;
            NeedlesCount = needlesCount;
            DeviceVM = deviceVM;
        }
    }

    public class StorageConfigValues
    {
        public System.Collections.Generic.IEnumerable<MemoryOption> MemoryOptions { get; }

        public int CustomSizeMB { get; }

        public bool ShouldEmulate { get; }
        public bool EmulateYEData { get; }
        public bool EmulateSandisk { get; }
        public bool DisableSerial { get; }
        public bool EnableCompatibilityMode { get; }

        public IDeviceViewModel DeviceVM { get; }

        /// <summary>
        /// Copies every value out of both parts, so a null memoryValues or emulateValues throws
        /// NullReferenceException here.
        /// </summary>
        public StorageConfigValues(MemorySizeValues memoryValues,
                                   EmulateValues emulateValues,
                                   IDeviceViewModel deviceVM)
        {
            MemoryOptions = memoryValues.MemoryOptions;
            CustomSizeMB = memoryValues.CustomSizeMB;
            ShouldEmulate = emulateValues.ShouldEmulate;
            EmulateYEData = emulateValues.EmulateYEData;
            EmulateSandisk = emulateValues.EmulateSandisk;
            DisableSerial = emulateValues.DisableSerial;
            EnableCompatibilityMode = emulateValues.EnableCompatibilityMode;
            DeviceVM = deviceVM;
        }
    }

    /// <summary>
    /// ApplyWifiConfigCommand reads the SSID, security type, credentials and hidden flag from
    /// NetworkConfig.
    /// </summary>
    public class WifiConfigValues
    {
        public IDeviceViewModel DeviceVM { get; }
        public NetworkInformationViewModel NetworkConfig { get; }

        public WifiConfigValues(IDeviceViewModel deviceVM,
                                NetworkInformationViewModel networkConfig)
        {
            DeviceVM = deviceVM;
            NetworkConfig = networkConfig;
        }
    }
}
