/*
 * Backs a diagnostics page. It exposes the device view, the configured and discovered Brother and
 * Happy machine lists, logger settings, HTTP and serial test inputs, and a set of test commands
 * that the relay command manager creates with this object as owner. Four CollectionSynchronizer
 * instances link the managers' and discoverers' collections to observable collections here,
 * wrapping configured machines in view-models and passing discovered machines through unchanged.
 * The HTTP verb choices are CommandOperation items whose IsSelected changes are relayed as a
 * change of CurrentOperation. Dispose tears down the synchronizers, the operation handlers and the
 * commands, in the reverse of the order the constructor set them up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ixsara.Collections;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.ViewModel.Commands;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Product;
using Testing = ElmeTia.ViewModel.Commands.Testing;

namespace ElmeTia.ViewModel
{
    public sealed class TestViewModel : ObservableObject, IViewModel, ITestViewModel, IDisposable
    {
        private readonly IRelayCommandManager relayCommandManager;

        /// <summary>
        /// Held so that Dispose can release it. The constructor pairs it with the manager's
        /// Machines collection and BrotherMachines.
        /// </summary>
        private readonly CollectionSynchronizer<BrotherMachine, BrotherMachineViewModel> brotherMachinesSynchronizer;

        /// <summary>
        /// Source and target types are the same because discovered machines are not wrapped; the
        /// identity factory at construction places the same objects in both collections.
        /// </summary>
        private readonly CollectionSynchronizer<DiscoveredBrotherMachine, DiscoveredBrotherMachine> discoveredBrotherMachinesSynchronizer;

        private readonly CollectionSynchronizer<HappyMachine, HappyMachineViewModel> happyMachinesSynchronizer;

        private readonly CollectionSynchronizer<DiscoveredHappyMachine, DiscoveredHappyMachine> discoveredHappyMachinesSynchronizer;

        private readonly IProdDiff prodDiff;

        private string _serialEndpoint;

        private string _httpEndpoint;

        private string _commandBody;

        private string _loggerPassword;

        private LogLevel _selectedLogLevel;

        /// <summary>
        /// Returns the string of the first selected operation in list order, so if both GET and PUT
        /// were selected the result would be "GET". First throws InvalidOperationException when no
        /// operation is selected. The constructor marks PUT, so this starts as "PUT".
        /// </summary>
        public string CurrentOperation => CommandOperations.First(operation => operation.IsSelected).OperationString;

        public string SerialEndpoint
        {
            get
            {
                return _serialEndpoint;
            }
            set
            {
                SetProperty(ref _serialEndpoint, value);
            }
        }

        public string HTTPEndpoint
        {
            get
            {
                return _httpEndpoint;
            }
            set
            {
                SetProperty(ref _httpEndpoint, value);
            }
        }

        public string CommandBody
        {
            get
            {
                return _commandBody;
            }
            set
            {
                SetProperty(ref _commandBody, value);
            }
        }

        public string LoggerPassword
        {
            get
            {
                return _loggerPassword;
            }
            set
            {
                SetProperty(ref _loggerPassword, value);
            }
        }

        public LogLevel SelectedLogLevel
        {
            get
            {
                return _selectedLogLevel;
            }
            set
            {
                SetProperty(ref _selectedLogLevel, value);
            }
        }

        public bool HappyLANSupported { get; }

        /// <summary>
        /// Enum.GetValues builds a new array on each read, which gives the log-level picker every
        /// defined LogLevel.
        /// </summary>
        public Array LogLevels => Enum.GetValues(typeof(LogLevel));

        public ICollectionView Devices { get; }

        public ObservableCollection<BrotherMachineViewModel> BrotherMachines { get; }

        public ObservableCollection<DiscoveredBrotherMachine> DiscoveredBrotherMachines { get; }

        public ObservableCollection<HappyMachineViewModel> HappyMachines { get; }

        public ObservableCollection<DiscoveredHappyMachine> DiscoveredHappyMachines { get; }

        public List<CommandOperation> CommandOperations { get; }

        public ILEDControlViewModel LEDViewModel { get; }

        #region Commands
        public ICommand AppDataFolderCommand { get; }
        public ICommand ClearConsoleCommand { get; }
        public ICommand GarbageCollectionCommand { get; }
        public ICommand EmailLogCommand { get; }
        public ICommand SSDPSearchCommand { get; }
        public ICommand MountDeviceCommand { get; }
        public ICommand UnmountDeviceCommand { get; }
        public ICommand ClearDeviceStorageCommand { get; }
        public ICommand SFTPUploadCommand { get; }
        public ICommand SFTPListDirCommand { get; }
        public ICommand SerialTestCommand { get; }
        public ICommand HTTPTestCommand { get; }
        public ICommand QueueDesignsCommand { get; }
        public ICommand SearchForHubCommand { get; }
        public ICommand DownloadDesignsCommand { get; }
        public ICommand ResetLogger { get; }
        public ICommand UpdateLogger { get; }
        public ICommand ConfigureBrotherMachineCommand { get; }
        public ICommand RemoveMachineCommand { get; }
        public ICommand BrotherMachineChooseAndUploadFileCommand { get; }
        public ICommand SNMPDiscoveryCommand { get; }
        public ICommand ConfigureHappyMachineCommand { get; }
        public ICommand HappyMachineChooseAndUploadFileCommand { get; }
        #endregion

        public TestViewModel(IDeviceManager deviceManager, IBrotherMachineManager brotherMachineManager, IBrotherMachineDiscoverer brotherMachineDiscoverer, IHappyMachineManager happyMachineManager, IHappyMachineDiscoverer happyMachineDiscoverer, ILEDControlViewModel ledVM, IRelayCommandManager relayCommandManager, IProdDiff prodDiff)
        {
            this.relayCommandManager = relayCommandManager;
            this.prodDiff = prodDiff;

            // Read once at construction, so a feature change afterwards is not reflected.
            HappyLANSupported = prodDiff.HasFeature(ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER);

            // Every command is made with this view-model as owner, and Dispose uses that owner in
            // ReleaseCommands(this) to release them all together.
            AppDataFolderCommand = relayCommandManager.MakeCommand<Testing.OpenAppdataCommand>(this);
            ClearConsoleCommand = relayCommandManager.MakeCommand<Testing.ClearTextBoxCommand>(this);
            GarbageCollectionCommand = relayCommandManager.MakeCommand<Testing.RunGarbageCollectorCommand>(this);
            EmailLogCommand = relayCommandManager.MakeCommand<Testing.EmailLogCommand>(this);
            SSDPSearchCommand = relayCommandManager.MakeCommand<DeviceSearchCommand>(this);
            UnmountDeviceCommand = relayCommandManager.MakeCommand<Testing.UnmountDeviceCommand>(this);
            MountDeviceCommand = relayCommandManager.MakeCommand<Testing.MountDeviceCommand>(this);
            ClearDeviceStorageCommand = relayCommandManager.MakeCommand<Testing.ClearDeviceStorageCommand>(this);
            SFTPUploadCommand = relayCommandManager.MakeCommand<Testing.DeviceChooseAndUploadFileCommand>(this);
            SFTPListDirCommand = relayCommandManager.MakeCommand<Testing.ListDeviceFilesCommand>(this);
            SerialTestCommand = relayCommandManager.MakeCommand<Testing.TestDeviceSerialCommandCommand>(this);
            HTTPTestCommand = relayCommandManager.MakeCommand<Testing.TestECHTTPSCommandCommand>(this);
            QueueDesignsCommand = relayCommandManager.MakeCommand<Testing.QueueDesignsCommand>(this);
            SearchForHubCommand = relayCommandManager.MakeCommand<Testing.SearchForHubCommand>(this);
            DownloadDesignsCommand = relayCommandManager.MakeCommand<Testing.DownloadDesignsCommand>(this);
            ResetLogger = relayCommandManager.MakeCommand<Testing.ResetLoggerCommand>(this);
            UpdateLogger = relayCommandManager.MakeCommand<Testing.UpdateLoggerCommand>(this);
            ConfigureBrotherMachineCommand = relayCommandManager.MakeCommand<Testing.ConfigureBrotherMachineCommand>(this);
            RemoveMachineCommand = relayCommandManager.MakeCommand<RemoveMachineCommand>(this);
            BrotherMachineChooseAndUploadFileCommand = relayCommandManager.MakeCommand<Testing.BrotherMachineChooseAndUploadFileCommand>(this);
            SNMPDiscoveryCommand = relayCommandManager.MakeCommand<Testing.SNMPDiscoveryCommand>(this);
            ConfigureHappyMachineCommand = relayCommandManager.MakeCommand<Testing.ConfigureHappyMachineCommand>(this);
            HappyMachineChooseAndUploadFileCommand = relayCommandManager.MakeCommand<Testing.HappyMachineChooseAndUploadFileCommand>(this);

            // Only PUT starts selected, which gives CurrentOperation a value before the user makes
            // any choice.
            CommandOperations = new List<CommandOperation>
            {
                new CommandOperation("GET"),
                new CommandOperation("PUT", true),
                new CommandOperation("POST"),
                new CommandOperation("DELETE"),

            };
            // Each operation is subscribed so that a selection change on any item reaches
            // listeners of CurrentOperation.
            foreach (CommandOperation operation in CommandOperations)
            {
                operation.PropertyChanged += CommandOperationPropertyChanged;
            }

            LEDViewModel = ledVM;

            // Starting values for the editable test inputs; the user can overwrite them.
            HTTPEndpoint = "remount";
            SerialEndpoint = "configuration/wifi";
            CommandBody = string.Empty;

            Devices = deviceManager.DevicesView;

            // The configured-machine collections start empty before their synchronizer is built.
            // The discovered-machine collections at 570 and 576, by contrast, are first seeded
            // from the discoverer's current OnlineMachines.
            BrotherMachines = new ObservableCollection<BrotherMachineViewModel>();
            // The factory wraps each BrotherMachine in a new BrotherMachineViewModel, and the two
            // trailing arguments are passed as null.
            brotherMachinesSynchronizer = new CollectionSynchronizer<BrotherMachine, BrotherMachineViewModel>(brotherMachineManager.Machines, BrotherMachines, model => new BrotherMachineViewModel(model), null, null);

            DiscoveredBrotherMachines = new ObservableCollection<DiscoveredBrotherMachine>(brotherMachineDiscoverer.OnlineMachines);
            // The identity factory means the same DiscoveredBrotherMachine instances appear in
            // both the discoverer's collection and this one.
            discoveredBrotherMachinesSynchronizer = new CollectionSynchronizer<DiscoveredBrotherMachine, DiscoveredBrotherMachine>(brotherMachineDiscoverer.OnlineMachines, DiscoveredBrotherMachines, model => model, null, null);

            HappyMachines = new ObservableCollection<HappyMachineViewModel>();
            // Same arrangement as the Brother machines: the collection starts empty and each
            // HappyMachine is wrapped in a new HappyMachineViewModel.
            happyMachinesSynchronizer = new CollectionSynchronizer<HappyMachine, HappyMachineViewModel>(happyMachineManager.Machines, HappyMachines, model => new HappyMachineViewModel(model), null, null);

            DiscoveredHappyMachines = new ObservableCollection<DiscoveredHappyMachine>(happyMachineDiscoverer.OnlineMachines);
            discoveredHappyMachinesSynchronizer = new CollectionSynchronizer<DiscoveredHappyMachine, DiscoveredHappyMachine>(happyMachineDiscoverer.OnlineMachines, DiscoveredHappyMachines, model => model, null, null);
        }

        /// <summary>
        /// Releases everything the constructor attached to objects it does not own: the
        /// synchronizers, the handlers on each operation, and the commands.
        /// </summary>
        public void Dispose()
        {
            brotherMachinesSynchronizer.Dispose();
            discoveredBrotherMachinesSynchronizer.Dispose();
            happyMachinesSynchronizer.Dispose();
            discoveredHappyMachinesSynchronizer.Dispose();

            foreach (CommandOperation operation in CommandOperations)
            {
                operation.PropertyChanged -= CommandOperationPropertyChanged;
            }

            // Commands are released last, using the same owner they were created with.
            relayCommandManager.ReleaseCommands(this);
        }

        private void CommandOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes matter here; changes to any other property name are ignored.
            if (e.PropertyName == nameof(CommandOperation.IsSelected))
            {
                RaisePropertyChangedEvent(nameof(CurrentOperation));
            }
        }
    }
}
