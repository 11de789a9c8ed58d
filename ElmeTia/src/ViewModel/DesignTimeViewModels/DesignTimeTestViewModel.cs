/*
 * Design-time data for a test view. It fills lists of sample devices, Brother and Happy machines
 * with their discovered counterparts, HTTP operations, an LED control view model and logger
 * settings. The machine view models are built from entries in the discovered lists, so the two
 * stay consistent.
 */
using System;
using System.Collections.Generic;
using ElmeTia.Model;
using System.Net;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeTestViewModel : DesignTimeViewModel
    {
        public List<DeviceModel> Devices { get; }

        public List<BrotherMachineViewModel> BrotherMachines { get; }
        public List<DiscoveredBrotherMachine> DiscoveredBrotherMachines { get; }
        public List<HappyMachineViewModel> HappyMachines { get; }
        public List<DiscoveredHappyMachine> DiscoveredHappyMachines { get; }

        public List<CommandOperation> CommandOperations { get; }

        public LEDControlViewModel LEDViewModel { get; }

        /// <summary>
        /// A new array is built on each access, ordered by the enum's underlying values, so
        /// LogLevels[0] below selects the lowest-valued level.
        /// </summary>
        public LogLevel[] LogLevels => (LogLevel[])Enum.GetValues(typeof(LogLevel));
        public string LoggerPassword { get; set; }
        public LogLevel SelectedLogLevel { get; set; }

        public DesignTimeTestViewModel()
        {
            LoggerPassword = "Mock password";
            SelectedLogLevel = LogLevels[0];

            LEDViewModel = new LEDControlViewModel();

            // Both sample devices share the same ID. The first has a network connection and no
            // update in progress. The second has no connection, is updating and has a queued
            // auto-deletion value of true.
            Devices = new List<DeviceModel>()
            {
                new DeviceModel("0123456789")
                {
                    // The network connection is given an address, a password and an empty X509
                    // certificate.
                    NetworkConnection = new DeviceNetworkConnection("10.0.0.4", "testpass", new System.Security.Cryptography.X509Certificates.X509Certificate2()),
                    FirmwareVersion = "0.3.2",
                    NetworkSSID = "44AE9F0F11",
                    Name = "My ECDevice",
                    OutputFileType = new OutputFileTypeData("Brother (*.PES)",".PES"),
                    MachineStatus = "Stopped",
                    MemorySize = 4000000,
                    StorageUsed = 0.2,
                    AutoDeletionEnabled = true,
                    EmulationProfile = USBEmulationProfile.DefaultEmulationProfile,
                    IsUpdating = false,
                    QueuedAutoDeletionEnabledValue = null,
                },
                new DeviceModel("0123456789")
                {
                    NetworkConnection = null,
                    FirmwareVersion = "0.3.3",
                    Name = "My other ECDevice",
                    OutputFileType = new OutputFileTypeData("Bernina (*.EXP)",".EXP"),
                    MachineStatus = "Stopped",
                    MemorySize = 1440000,
                    StorageUsed = 0.95,
                    AutoDeletionEnabled = false,
                    EmulationProfile = USBEmulationProfile.YEDataEmulationProfile,
                    IsUpdating = true,
                    QueuedAutoDeletionEnabledValue = true
                }
            };

            DiscoveredBrotherMachines = new List<DiscoveredBrotherMachine>()
            {
                new DiscoveredBrotherMachine("Mock12345", "59:DD:EB:3D:08:E4", IPAddress.Parse("203.0.113.5"), "Brother", "PR10", 21, 50000, 1000000, 5000000, "99.9"),
                new DiscoveredBrotherMachine("Brother Fake", "00:00:00:00:00:00", IPAddress.Parse("203.0.113.5"), "Fake" , "PR680W", 9999, 1, 1000000, 5000000, "-1.0.0"),
                new DiscoveredBrotherMachine("PRJX1080", "11:22:33:44:55:FF", IPAddress.Parse("203.0.113.7"), "OEM" ,"Innov-is", 3, 48963, 1000000, 5000000, "1.8.2")
            };

            // Brother view models are built from the first two discovered entries by copying their
            // fields by index, so the third discovered machine appears only in the discovered
            // list.
            BrotherMachines = new List<BrotherMachineViewModel>()
            {
                new BrotherMachineViewModel(MockBrotherMachineFactory.Create(DiscoveredBrotherMachines[0].Name, DiscoveredBrotherMachines[0].MACAddress , DiscoveredBrotherMachines[0].IPAddress, MachineConnectionNetworkStatus.Connected, DiscoveredBrotherMachines[0].NeedlesCount, null, DiscoveredBrotherMachines[0].MachineModel, DiscoveredBrotherMachines[0].MachineBrand, null, DiscoveredBrotherMachines[0].FirmwareVersion, DiscoveredBrotherMachines[0].MemorySize, DiscoveredBrotherMachines[0].MemoryAvailable, DiscoveredBrotherMachines[0].MaxUploadSize, null)),
                new BrotherMachineViewModel(MockBrotherMachineFactory.Create(DiscoveredBrotherMachines[1].Name, DiscoveredBrotherMachines[1].MACAddress , DiscoveredBrotherMachines[1].IPAddress, MachineConnectionNetworkStatus.Connected, DiscoveredBrotherMachines[1].NeedlesCount, null, DiscoveredBrotherMachines[1].MachineModel, DiscoveredBrotherMachines[1].MachineBrand, null, DiscoveredBrotherMachines[1].FirmwareVersion, DiscoveredBrotherMachines[1].MemorySize, DiscoveredBrotherMachines[1].MemoryAvailable, DiscoveredBrotherMachines[1].MaxUploadSize, null)),
            };

            DiscoveredHappyMachines = new List<DiscoveredHappyMachine>()
            {
                new DiscoveredHappyMachine("Mock12345", "59:DD:EB:3D:08:E4", IPAddress.Parse("203.0.113.5"), "Sad", 21),
                new DiscoveredHappyMachine("Happy Fake", "00:00:00:00:00:00", IPAddress.Parse("203.0.113.5"), "Not happy", 9999),
                new DiscoveredHappyMachine("HCS3-Blah", "11:22:33:44:55:FF", IPAddress.Parse("203.0.113.7"), "HCS3", 7)
            };

            // Happy view models mirror the first two discovered machines, the first connected and
            // the second disconnected, both with an empty output file type.
            HappyMachines = new List<HappyMachineViewModel>()
            {
                new HappyMachineViewModel(new HappyMachine(DiscoveredHappyMachines[0].Name, DiscoveredHappyMachines[0].MACAddress, MachineConnectionNetworkStatus.Connected, DiscoveredHappyMachines[0].IPAddress, DiscoveredHappyMachines[0].NeedlesCount, 2, DiscoveredHappyMachines[0].MachineModel, false, OutputFileTypeData.Empty)),
                new HappyMachineViewModel(new HappyMachine(DiscoveredHappyMachines[1].Name, DiscoveredHappyMachines[1].MACAddress, MachineConnectionNetworkStatus.Disconnected, DiscoveredHappyMachines[1].IPAddress, DiscoveredHappyMachines[1].NeedlesCount, 100, DiscoveredHappyMachines[1].MachineModel, false, OutputFileTypeData.Empty)),
            };

            // Four HTTP method names, where only GET is created with the flag set to true.
            CommandOperations = new List<CommandOperation>()
            {
                new CommandOperation("GET", true),
                new CommandOperation("PUT", false),
                new CommandOperation("POST", false),
                new CommandOperation("DELETE", false),
            };
        }
    }
}
