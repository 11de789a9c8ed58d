/*
 * Abstract base for the main window's view model. It exposes the application version, the
 * connection-management child view model, and four window commands. The constructor asks the
 * injected command manager to build each command for this instance. Dispose hands the same
 * instance back to that manager so those commands are released.
 */
using System.Windows;
using System.Windows.Input;
using ElmeTia.Utilities;
using ElmeTia.View;
using ElmeTia.ViewModel.Commands;
using ElmeTia.Resources;

namespace ElmeTia.ViewModel
{
    public abstract class MainWindowViewModel : ObservableObject, IMainWindowViewModel
    {
        #region Private Members

        /// <summary>
        /// The same manager that builds the commands in the constructor; Dispose needs it again to
        /// release them.
        /// </summary>
        private readonly IRelayCommandManager relayCommandManager;

        #endregion

        #region Properties

        public string ApplicationVersion
        {
            // Read on every access rather than cached.
            get { return CommonApp.VersionStr; }
        }

        public IManageMachineConnectionsViewModel ManageMachineConnectionsViewModel { get; }

        public ICommand InitializeWindowCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand TestWindowCommand { get; }

        public ICommand DeviceSearchCommand { get; }

        #endregion

        #region Constructors

        public MainWindowViewModel(IManageMachineConnectionsViewModel manageMachineConnectionsViewModel, IRelayCommandManager relayCommandManager)
        {
            this.relayCommandManager = relayCommandManager;
            ManageMachineConnectionsViewModel = manageMachineConnectionsViewModel;

            // Initialize commands.
            InitializeWindowCommand = relayCommandManager.MakeCommand<InitMainWindowCommand>(this);
            CloseCommand = relayCommandManager.MakeCommand<CloseMainWindowCommand>(this);
            // The command type is closed over the test view interface, so this command opens that
            // view's window.
            TestWindowCommand = relayCommandManager.MakeCommand<OpenWindowCommand<ITestView>>(this);
            DeviceSearchCommand = relayCommandManager.MakeCommand<DeviceSearchCommand>(this);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // Pairs with the MakeCommand calls in the constructor; skipping it leaves this
            // instance's commands registered with the manager.
            relayCommandManager.ReleaseCommands(this);
        }

        #endregion
    }
}
