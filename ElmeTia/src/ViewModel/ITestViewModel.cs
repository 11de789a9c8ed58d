/*
 * Declares everything the debug test window binds to, in three groups: values the user edits,
 * collections the window lists, and commands. Only SerialEndpoint, HTTPEndpoint, CommandBody,
 * LoggerPassword and SelectedLogLevel can be assigned through the interface; every other member is
 * get-only. The LED settings sit apart in their own ILEDControlViewModel, reached through
 * LEDViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using ElmeTia.Model.Brother;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.Happy;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Test window (debug builds): raw device commands, logger settings, live machine lists and the
    /// diagnostic commands.
    /// </summary>
    public interface ITestViewModel : IViewModel, IDisposable
    {
        /// <summary>
        /// The HTTP verb of the selected CommandOperations entry.
        /// </summary>
        string CurrentOperation { get; }

        string SerialEndpoint { get; set; }

        string HTTPEndpoint { get; set; }

        string CommandBody { get; set; }

        string LoggerPassword { get; set; }

        LogLevel SelectedLogLevel { get; set; }

        /// <summary>
        /// The same get-only flag that IMachineConnectionHelpViewModel exposes.
        /// </summary>
        bool HappyLANSupported { get; }

        /// <summary>
        /// Typed as Array, not as a list of LogLevel, so the items a binding sees are untyped.
        /// </summary>
        Array LogLevels { get; }

        ICollectionView Devices { get; }

        /// <summary>
        /// Brother and Happy machines each get two lists: view models of machines the program
        /// holds, and the discovered-machine model objects from ElmeTia.Model.
        /// </summary>
        ObservableCollection<BrotherMachineViewModel> BrotherMachines { get; }

        ObservableCollection<DiscoveredBrotherMachine> DiscoveredBrotherMachines { get; }

        ObservableCollection<HappyMachineViewModel> HappyMachines { get; }

        ObservableCollection<DiscoveredHappyMachine> DiscoveredHappyMachines { get; }

        /// <summary>
        /// The source of CurrentOperation.
        /// </summary>
        List<CommandOperation> CommandOperations { get; }

        ILEDControlViewModel LEDViewModel { get; }

        /// <summary>
        /// Every command is a plain ICommand, so the interface fixes neither the parameter type nor
        /// any result.
        /// </summary>
        ICommand AppDataFolderCommand { get; }
        ICommand ClearConsoleCommand { get; }
        ICommand GarbageCollectionCommand { get; }
        ICommand EmailLogCommand { get; }
        ICommand SSDPSearchCommand { get; }
        ICommand MountDeviceCommand { get; }
        ICommand UnmountDeviceCommand { get; }
        ICommand ClearDeviceStorageCommand { get; }
        ICommand SFTPUploadCommand { get; }
        ICommand SFTPListDirCommand { get; }
        ICommand SerialTestCommand { get; }
        ICommand HTTPTestCommand { get; }
        ICommand QueueDesignsCommand { get; }
        ICommand SearchForHubCommand { get; }
        ICommand DownloadDesignsCommand { get; }
        ICommand ResetLogger { get; }
        ICommand UpdateLogger { get; }
        ICommand ConfigureBrotherMachineCommand { get; }
        ICommand RemoveMachineCommand { get; }
        ICommand BrotherMachineChooseAndUploadFileCommand { get; }
        ICommand SNMPDiscoveryCommand { get; }
        ICommand ConfigureHappyMachineCommand { get; }
        ICommand HappyMachineChooseAndUploadFileCommand { get; }
    }
}
