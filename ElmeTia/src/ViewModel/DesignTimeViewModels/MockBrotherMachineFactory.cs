/*
 * Builds BrotherMachine instances for design-time view models. Callers name only the fields they
 * want to vary, and every omitted field takes a fixed default.
 */
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using System.Net;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public static class MockBrotherMachineFactory
    {
        /// <summary>
        /// Creates a mock BrotherMachine with all required parameters and optional parameters with default values
        /// </summary>
        public static BrotherMachine Create(string name = null,
                                           string id = null,
                                           IPAddress ipAddress = null,
                                           MachineConnectionNetworkStatus? networkStatus = null,
                                           int? needlesCount = null,
                                           int? headsCount = null,
                                           string machineModel = null,
                                           string machineBrand = null,
                                           bool? rotateDesign = null,
                                           string firmwareVersion = null,
                                           int? memorySize = null,
                                           int? memoryAvailable = null,
                                           int? maxUploadSize = null,
                                           OutputFileTypeData outputFileType = null)
        {
            // Each parameter is nullable and ?? swaps null for a default. For example,
            // Create(headsCount: 2) gives a two-head machine with 6 needles and 102400 memory,
            // 81920 of it available. A null can never reach the constructor, even for string
            // fields, and a new PES output type object is made for each call that does not pass
            // one.
            return new BrotherMachine(
                name: name ?? "Mock Machine",
                id: id ?? "AA:BB:CC:DD:EE:FF",
                ipAddress: ipAddress ?? IPAddress.Parse("192.168.1.1"),
                networkStatus: networkStatus ?? MachineConnectionNetworkStatus.Disconnected,
                needlesCount: needlesCount ?? 6,
                headsCount: headsCount ?? 1,
                machineModel: machineModel ?? "PR1060X",
                machineBrand: machineBrand ?? "Brother",
                rotateDesign: rotateDesign ?? false,
                firmwareVersion: firmwareVersion ?? "1.82",
                memorySize: memorySize ?? 102400,
                memoryAvailable: memoryAvailable ?? 81920,
                maxUploadSize: maxUploadSize ?? 5000000,
                outputFileTypeData: outputFileType ?? new OutputFileTypeData("Brother (*.PES)", ".PES")
            );
        }
    }
}
