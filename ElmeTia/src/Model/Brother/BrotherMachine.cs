/*
 * An observable model of one machine. Its identity, hardware, upload-format and upload-size data
 * are set once through the long constructor and have private setters. The IP address, network
 * status, memory figures and firmware version have public setters that go through SetProperty.
 * StorageUsed is computed from the two memory values, so both memory setters also raise a change
 * for it. With builds a new instance that copies every value and replaces only the arguments
 * passed as non-null. A private parameterless constructor serves deserialization.
 */
using ElmeTia.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace ElmeTia.Model.Brother
{
    public class BrotherMachine : ObservableObject
    {
        /// <summary>
        /// Backing fields for the properties whose setters go through SetProperty.
        /// </summary>
        private MachineConnectionNetworkStatus _networkStatus;
        private IPAddress _ipAddress;
        private int _memorySize;
        private int _memoryAvailable;
        private string _firmwareVersion;

        // General hardware info
        public string Name { get; private set; }
        public string ID { get; private set; } // <- Serial number in Brother
        public IPAddress IPAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }
        public MachineConnectionNetworkStatus NetworkStatus
        {
            get => _networkStatus;
            set => SetProperty(ref _networkStatus, value);
        }
        public int NeedlesCount { get; private set; }
        public int HeadsCount { get; private set; }
        public String MachineModel { get; private set; }
        public String MachineBrand { get; private set; }

        // Usable hardware info
        public OutputFileTypeData OutputFileType { get; private set; }
        public bool RotateDesign { get; private set; }

        // Memory functionality
        public int MaxUploadSize { get; private set; }
        public int MemorySize
        {
            get => _memorySize;
            set
            {
                // StorageUsed has no setter of its own, so listeners only see it change through
                // this extra notification. It is raised even when the value is unchanged.
                SetProperty(ref _memorySize, value);
                RaisePropertyChangedEvent(nameof(StorageUsed));
            }
        }
        public int MemoryAvailable
        {
            get => _memoryAvailable;
            set
            {
                SetProperty(ref _memoryAvailable, value);
                RaisePropertyChangedEvent(nameof(StorageUsed));
            }
        }
        /// <summary>
        /// For example, MemorySize 1000 and MemoryAvailable 250 give 0.75. Because the arithmetic
        /// is in double, a MemorySize of 0 yields NaN or infinity instead of throwing.
        /// </summary>
        public double StorageUsed => (double)(MemorySize - MemoryAvailable) / MemorySize;
        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set => SetProperty(ref _firmwareVersion, value);
        }

        /// <summary>
        /// A default constructor to support deserialization
        /// </summary>
        private BrotherMachine()
        {
            // A deserialized instance therefore starts with no address and disconnected until
            // these properties are set.
            IPAddress = null;
            NetworkStatus = MachineConnectionNetworkStatus.Disconnected;
        }

        /// <summary>
        /// Return a new BrotherMachine with a given selection of its properties changed from this
        /// instance.
        /// </summary>
        public BrotherMachine With(
            string machineModel = null,
            string machineBrand = null,
            bool? rotateDesign = null,
            int? headsCount = null,
            int? needlesCount = null,
            OutputFileTypeData outputFileType = null)
        {
            // A null or omitted argument keeps the current value, so With cannot set a field to
            // null. Name, ID, address, status, firmware and memory values are always copied
            // unchanged; for example, With(headsCount: 2) returns a copy that differs only in
            // HeadsCount.
            return new BrotherMachine(
                name: Name,
                id: ID,
                ipAddress: IPAddress,
                networkStatus: NetworkStatus,
                needlesCount: needlesCount ?? NeedlesCount,
                headsCount: headsCount ?? HeadsCount,
                machineModel: machineModel ?? MachineModel,
                machineBrand: machineBrand ?? MachineBrand,
                rotateDesign: rotateDesign ?? RotateDesign,
                firmwareVersion: FirmwareVersion,
                memorySize: MemorySize,
                memoryAvailable: MemoryAvailable,
                maxUploadSize: MaxUploadSize,
                outputFileTypeData: outputFileType ?? OutputFileType
            );
        }

        /// <summary>
        /// Use the long, annoying constructor
        /// </summary>
        public BrotherMachine(
            string name,
            string id,
            IPAddress ipAddress,
            MachineConnectionNetworkStatus networkStatus,
            int needlesCount,
            int headsCount,
            string machineModel,
            string machineBrand,
            bool rotateDesign,
            string firmwareVersion,
            int memorySize,
            int memoryAvailable,
            int maxUploadSize,
            OutputFileTypeData outputFileTypeData)
        {
            Name = name;
            ID = id;
            IPAddress = ipAddress;
            NetworkStatus = networkStatus;
            NeedlesCount = needlesCount;
            HeadsCount = headsCount;
            MachineModel = machineModel;
            MachineBrand = machineBrand;
            RotateDesign = rotateDesign;
            FirmwareVersion = firmwareVersion;
            MemorySize = memorySize;
            MemoryAvailable = memoryAvailable;
            MaxUploadSize = maxUploadSize;
            OutputFileType = outputFileTypeData.Clone();
        }
    }
}
