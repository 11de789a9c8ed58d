/*
 * Backs the device file-browser screen. The constructor builds twelve commands through the command
 * manager, each bound to this instance. It then wraps the currently selected device in a
 * `ManageDesignsDeviceViewModel` and calls `InitConnection` right away. That call creates the SFTP
 * manager under a wait cursor and loads the first directory listing before the constructor
 * returns. `Dispose` tears down the device view model, which destroys its SFTP manager if one was
 * created, and then releases the commands.
 */
using ElmeTia.Model.SFTP;
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.ManageDevices;
using System;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    public sealed class ManageDeviceDesignsViewModel : ObservableObject, IManageDeviceDesignsViewModel, IViewModel, IDisposable
    {
        private readonly IRelayCommandManager relayCommandManager;

        /// <summary>
        /// Holds the per-device SFTP view model that this class disposes.
        /// </summary>
        private ManageDesignsDeviceViewModel _device;

        #region Properties

        public ManageDesignsDeviceViewModel Device
        {
            get
            {
                return _device;
            }
            set
            {
                // SetProperty raises PropertyChanged only when a different instance is assigned.
                SetProperty(ref _device, value);
            }
        }

        public ICommand RefreshCommand { get; }

        public ICommand SelectAllCommand { get; }

        public ICommand TextBoxFocusedCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand NewFolderCommand { get; }

        public ICommand EditFileNameCommand { get; }

        public ICommand ChangeDirectoryCommand { get; }

        public ICommand RenameCommand { get; }

        public ICommand CancelEditCommand { get; }

        public ICommand DragEnterCommand { get; }

        public ICommand DragLeaveCommand { get; }

        public ICommand DropCommand { get; }

        #endregion

        public ManageDeviceDesignsViewModel(IDeviceSelectionHandler selector, ISFTPManagerFactory sftpManagerFactory, IRelayCommandManager relayCommandManager, IWaitCursorFactory waitCursorFactory)
        {
            this.relayCommandManager = relayCommandManager;

            SelectAllCommand = relayCommandManager.MakeCommand<SelectAllCommand>(this);
            TextBoxFocusedCommand = relayCommandManager.MakeCommand<SelectTextBoxContentsCommand>(this);
            RefreshCommand = relayCommandManager.MakeCommand<RefreshDeviceFileListCommand>(this);
            DeleteCommand = relayCommandManager.MakeCommand<DeleteSelectedDeviceFilesCommand>(this);
            NewFolderCommand = relayCommandManager.MakeCommand<CreateNewFolderOnDeviceCommand>(this);
            EditFileNameCommand = relayCommandManager.MakeCommand<EditDeviceFileNameCommand>(this);
            ChangeDirectoryCommand = relayCommandManager.MakeCommand<ChangeDeviceDirectoryCommand>(this);
            RenameCommand = relayCommandManager.MakeCommand<RenameDeviceFileCommand>(this);
            CancelEditCommand = relayCommandManager.MakeCommand<CancelDeviceFileEditCommand>(this);
            DragEnterCommand = relayCommandManager.MakeCommand<DeviceFileDragEnterCommand>(this);
            DragLeaveCommand = relayCommandManager.MakeCommand<DeviceFileDragLeaveCommand>(this);
            DropCommand = relayCommandManager.MakeCommand<DeviceFileDropCommand>(this);

            // Reads `selector.SelectedDevice` once, so later selection changes do not affect this
            // screen.
            Device = new ManageDesignsDeviceViewModel(selector.SelectedDevice.Model, sftpManagerFactory, waitCursorFactory);
            // Runs synchronously, so constructing this view model blocks until the connection and
            // the first listing finish.
            Device.InitConnection();
        }

        public void Dispose()
        {
            // The device is disposed before the commands are released.
            Device.Dispose();
            relayCommandManager.ReleaseCommands(this);
        }
    }
}
