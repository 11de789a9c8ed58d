/*
 * Drives the machine edit window. The factory creates the info and delete child view models for
 * one machine, and two apply commands are built. The window closes by setting WindowCloseTrigger
 * when apply-and-close or machine removal reports success. Dispose undoes the setup: it detaches
 * both completion handlers, releases the commands owned by this instance and destroys both child
 * view models.
 */
using ElmeTia.Model;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Product;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.MachineConfig;
using ElmeTia.Utilities;
using ElmeTia;
using DraneZa;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;

namespace ElmeTia.ViewModel
{
    public sealed class MachineEditViewModel : ObservableObject, IMachineEditViewModel
    {
        private readonly IViewModelFactory viewModelFactory;
        private readonly IRelayCommandManager relayCommandManager;

        private bool _showActionButtons;
        private int _selectedTabIndex;
        private bool _windowCloseTrigger;

        /// <summary>
        /// Index of the delete tab; the action buttons are shown only while this tab is selected.
        /// </summary>
        private const int deleteTabIndex = 1;

        public IMachineConnectionViewModel MachineVM { get; }
        public IMachineInfoViewModel MachineInfoVM { get; }
        public IDeleteMachineViewModel DeleteMachineVM { get; }

        public bool WindowCloseTrigger
        {
            get { return _windowCloseTrigger; }
            set { SetProperty(ref _windowCloseTrigger, value, "WindowCloseTrigger"); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                SetProperty(ref _selectedTabIndex, value, "SelectedTabIndex");
                // Recomputed on every set, so index 1 shows the buttons and any other index, for
                // example 0, hides them.
                ShowActionButtons = _selectedTabIndex == deleteTabIndex;
            }
        }

        public bool ShowActionButtons
        {
            get { return _showActionButtons; }
            set { SetProperty(ref _showActionButtons, value, "ShowActionButtons"); }
        }

        public ICommand ApplyChangesCommand { get; set; }
        public ApplyMachineConfigCommand ApplyChangesAndCloseCommand { get; set; }

        public MachineEditViewModel(
            IMachineConnectionViewModel machineVM,
            IViewModelFactory viewModelFactory,
            IRelayCommandManager relayCommandManager)
        {
            this.viewModelFactory = viewModelFactory;
            this.relayCommandManager = relayCommandManager;

            this.MachineInfoVM = viewModelFactory.CreateViewModel<IMachineInfoViewModel>(machineVM);
            this.DeleteMachineVM = viewModelFactory.CreateViewModel<IDeleteMachineViewModel>(machineVM);

            this.MachineVM = machineVM;
            // The two commands are separate ApplyMachineConfigCommand instances, and only the
            // second gets the closing handler below, so only it closes the window.
            this.ApplyChangesCommand = relayCommandManager.MakeCommand<ApplyMachineConfigCommand>(this);
            this.ApplyChangesAndCloseCommand = relayCommandManager.MakeCommand<ApplyMachineConfigCommand>(this);

            this.ApplyChangesAndCloseCommand.CommandCompleted += CloseWindowOnCommandSucceeded;
            // This subscription needs DeleteMachineVM, which is why the child view models are
            // created before the commands are wired.
            this.DeleteMachineVM.RemoveMachineCommand.CommandCompleted += CloseWindowOnCommandSucceeded;
        }

        public void Dispose()
        {
            this.DeleteMachineVM.RemoveMachineCommand.CommandCompleted -= CloseWindowOnCommandSucceeded;
            this.ApplyChangesAndCloseCommand.CommandCompleted -= CloseWindowOnCommandSucceeded;
            relayCommandManager.ReleaseCommands(this);
            viewModelFactory.Destroy(this.MachineInfoVM);
            viewModelFactory.Destroy(this.DeleteMachineVM);
        }

        private void CloseWindowOnCommandSucceeded(object sender, CommandCompletedEventArgs<bool> e)
        {
            // Only a true result closes the window. The trigger is never reset here, so once set
            // it stays true.
            if (e.ReturnValue)
            {
                WindowCloseTrigger = true;
            }
        }
    }

}
