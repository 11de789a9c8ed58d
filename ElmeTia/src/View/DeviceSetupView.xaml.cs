/*
 * Shows the device setup wizard as a modal dialog and makes two wizard steps depend on view-model
 * commands. Before the wizard moves to network selection, or leaves the device options page, the
 * matching command runs. If the command cannot execute, or reports failure before Execute returns,
 * that step is cancelled. The view model passed to the constructor serves both as the data context
 * and as the source of these commands.
 */
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;

using System;
using System.Windows;

using Xceed.Wpf.Toolkit.Core;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for DeviceSetupView.xaml
    /// </summary>
    public partial class DeviceSetupView : Window, IDeviceSetupView {
        public DeviceSetupView(IDeviceSetupViewModel viewModel) {
            InitializeComponent();
            DataContext = viewModel;
            deviceSetupVM = viewModel;
        }

        /// <summary>
        /// Displays window using <see cref="Window.ShowDialog()" />
        /// </summary>
        public void ShowWindow() {
            ShowDialog();
        }

        private void NextEventHandler(object sender, CancelRoutedEventArgs e) {
            SetupWizard wizard = sender as SetupWizard;
            if (wizard == null || wizard.CurrentPage == null) {
                return;
            }

            // The test looks at the next page's name, so the device is initialised while leaving
            // whichever page comes before network selection.
            if (wizard.CurrentPage.NextPage?.Name == "SelectNetworkPage") {
                ExecuteWithCancel(
                    deviceSetupVM.InitialiseUnconfiguredDeviceCommand,
                    deviceSetupVM.DeviceSetupContext,
                    e);
            } else if (wizard.CurrentPage.Name == "DeviceOptionsPage") {
                // Combines the options entered on this page with the network chosen earlier, which
                // is held in the setup context.
                DeviceSetupValues setupValues = new DeviceSetupValues(
                    deviceSetupVM.DeviceOptionsVM,
                    deviceSetupVM.DeviceSetupContext.SelectedNetwork);

                ExecuteWithCancel(deviceSetupVM.ConnectCommand, setupValues, e);
            }
        }

        private void ExecuteWithCancel<T>(
            CallbackRelayCommand<T> command,
            object commandArgs,
            CancelRoutedEventArgs e) {
            if (command.CanExecute(commandArgs)) {
                // Cancels the wizard step when the command reports that it did not succeed.
                void CancelStepOnFailure(object cmdSender, CommandCompletedEventArgs<bool> cmdCompletedArgs) {
                    if (!cmdCompletedArgs.ReturnValue) {
                        e.Cancel = true;
                    }
                }

                // The handler is removed as soon as Execute returns, so only a completion reported
                // during Execute can cancel the step; a later report has no effect.
                command.CommandCompleted += CancelStepOnFailure;
                command.Execute(commandArgs);
                command.CommandCompleted -= CancelStepOnFailure;
            } else {
                e.Cancel = true;
            }
        }

        private readonly IDeviceSetupViewModel deviceSetupVM;
    }
}
