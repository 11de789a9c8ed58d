/*
 * Keeps one bindable list, Connections, that merges Brother machines, Happy machines and devices
 * from three managers, and exposes the window's commands for that list. The constructor builds the
 * commands, subscribes to the managers' collection-change events and to the license checker, fills
 * the list from their current contents and then starts device initialization. The change handlers
 * edit the list under a lock shared with WPF binding and restore a selection afterwards.
 * ConnectionCommands switches between a device command set and a machine command set according to
 * the selected entry. Dispose writes the devices back, destroys the device view models and
 * detaches the handlers.
 */
using ElmeTia.View;
using ElmeTia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Security;
using ElmeTia.Logging;
using ElmeTia.ViewModel.Commands;
using ElmeTia.Model.Product;

namespace ElmeTia.ViewModel
{
    public sealed class ManageMachineConnectionsViewModel : ObservableObject, IManageMachineConnectionsViewModel
    {
        private bool _isGridViewMode;
        private bool _licenseServerConnection;
        private IMachineConnectionViewModel _selectedConnection;
        /// <summary>
        /// These are two fixed command sets built in the constructor. ConnectionCommands picks
        /// deviceCommands when the selection is a device view model and machineCommands otherwise,
        /// including when nothing is selected.
        /// </summary>
        private readonly MachineConnectionCommands deviceCommands;
        private readonly MachineConnectionCommands machineCommands;

        private readonly IDeviceManager deviceManager;
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IHappyMachineManager happyMachineManager;
        private readonly IViewModelFactory viewModelFactory;
        private readonly IRelayCommandManager relayCommandManager;
        private readonly ILicenseChecker licenseChecker;
        private readonly IProdDiff prodDiff;

        public ObservableCollection<IMachineConnectionViewModel> Connections { get; }

        public IMachineConnectionViewModel SelectedConnection
        {
            get => _selectedConnection;
            set
            {
                SetProperty(ref _selectedConnection, value);
                // ConnectionCommands and EditConnectionCommand are derived from the selection, so
                // bindings are told to re-read them each time it is set.
                RaisePropertyChangedEvent(nameof(ConnectionCommands));
                RaisePropertyChangedEvent(nameof(EditConnectionCommand));
            }
        }

        public bool IsGridViewMode
        {
            get => _isGridViewMode;
            set => SetProperty(ref _isGridViewMode, value);
        }

        public bool CommercialMachinesSupported
        {
            // Read from the product feature set on each access; no change notification is raised
            // for it.
            get => prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES);
        }
        public bool LicenseServerConnection
        {
            get => _licenseServerConnection;
            set => SetProperty(ref _licenseServerConnection, value);
        }

        public MachineConnectionCommands ConnectionCommands
        {
            get => SelectedConnection is IDeviceViewModel ? deviceCommands : machineCommands;
        }

        public ICommand EditConnectionCommand => ConnectionCommands.EditConnectionCommand;
        public ICommand TestWindowCommand { get; }
        public ICommand HelpLinkCommand { get; }
        public ICommand AboutWindowCommand { get; }
        public ICommand ApplicationSettingsCommand { get; }
        public ICommand AddNewDeviceCommand { get; }
        public ICommand AddNewMachineCommand { get; }

        /// <summary>
        /// This lock is registered with EnableCollectionSynchronization for Connections, and both
        /// change handlers hold it while editing, so binding access to the collection and the
        /// handlers' edits do not overlap.
        /// </summary>
        private readonly object connectionsLock = new object();

        public ManageMachineConnectionsViewModel(
            IDeviceManager deviceManager,
            IViewModelFactory viewModelFactory,
            IRelayCommandManager relayCommandManager,
            ILicenseChecker licenseChecker,
            IBrotherMachineManager brotherMachineManager,
            IHappyMachineManager happyMachineManager,
            IProdDiff prodDiff)
        {
            // The view starts in grid mode, and HandleSwitchViewMode flips it.
            IsGridViewMode = true;

            this.deviceManager = deviceManager;
            this.brotherMachineManager = brotherMachineManager;
            this.happyMachineManager = happyMachineManager;
            this.viewModelFactory = viewModelFactory;
            this.relayCommandManager = relayCommandManager;
            this.licenseChecker = licenseChecker;
            this.prodDiff = prodDiff;

            TestWindowCommand = relayCommandManager.MakeCommand<OpenWindowCommand<ITestView>>(this);
            HelpLinkCommand = relayCommandManager.MakeCommand<OpenHelpLinkCommand>(this);
            AboutWindowCommand = relayCommandManager.MakeCommand<OpenWindowCommand<IAboutView>>(this);
            ApplicationSettingsCommand = relayCommandManager.MakeCommand<OpenWindowCommand<IApplicationSettingsView>>(this);
            AddNewDeviceCommand = relayCommandManager.MakeCommand<OpenWindowCommand<IDeviceSetupView>>(this);
            AddNewMachineCommand = relayCommandManager.MakeCommand<OpenWindowCommand<IMachineSetupView>>(this);

            ICommand removeDeviceCommand = relayCommandManager.MakeCommand<RemoveDeviceCommand>(this);
            ICommand editDeviceCommand = relayCommandManager.MakeCommand<EditDeviceCommand>(this);
            ICommand openDesignManagerCommand = relayCommandManager.MakeCommand<OpenManageDesignsCommand>(this);                        

            deviceCommands = new MachineConnectionCommands(removeDeviceCommand, editDeviceCommand, openDesignManagerCommand);

            ICommand removeMachineCommand = relayCommandManager.MakeCommand<RemoveMachineCommand>(this);
            ICommand editMachineCommand = relayCommandManager.MakeCommand<EditMachineCommand>(this);
            // The machine set fills the design-management slot with a NullCommand instead of
            // OpenManageDesignsCommand.
            ICommand dummyCommand = relayCommandManager.MakeCommand<NullCommand>(this);

            machineCommands = new MachineConnectionCommands(removeMachineCommand, editMachineCommand, dummyCommand);

            // The flag is seeded from the checker's current state, and
            // LicenseServerConnectionChanged keeps it in step afterwards.
            LicenseServerConnection = licenseChecker.LicenseServerConnectionExists;

            Connections = new ObservableCollection<IMachineConnectionViewModel>();
            // Synchronization is enabled before any handler is attached, so every edit the
            // handlers make already runs under the registered lock.
            BindingOperations.EnableCollectionSynchronization(Connections, connectionsLock);


            this.deviceManager.DevicesView.CollectionChanged += DevicesCollectionChanged;

            ((INotifyCollectionChanged)brotherMachineManager.Machines).CollectionChanged += MachinesCollectionChanged;
            ((INotifyCollectionChanged)happyMachineManager.Machines).CollectionChanged += MachinesCollectionChanged;

            licenseChecker.LicenseServerConnectionChanged += LicenseServerConnectionChanged;

            // The initial fill order is Brother machines, then Happy machines, then devices; later
            // additions are appended at the end.
            foreach (BrotherMachine machine in brotherMachineManager.Machines)
            {
                Connections.Add(new BrotherMachineViewModel(machine));
            }

            foreach (HappyMachine machine in happyMachineManager.Machines)
            {
                Connections.Add(new HappyMachineViewModel(machine));
            }

            foreach (object o in this.deviceManager.DevicesView)
            {
                // Device entries are built through the factory, unlike machine entries, which is
                // why every path that removes a device entry passes it to
                // viewModelFactory.Destroy.
                Connections.Add(viewModelFactory.CreateDeviceViewModel(o as DeviceModel));
            }

            // This is called only after the handlers are attached and the list is filled, so any
            // change it makes to DevicesView reaches DevicesCollectionChanged.
            this.deviceManager.InitDevicesAsync();
        }

        public void Dispose()
        {
            // Devices are written back before their view models are destroyed and before the
            // handlers are detached.
            deviceManager.WriteDevicesToDB();

            foreach (IMachineConnectionViewModel o in Connections)
            {
                // Only device entries go to the factory; machine view models were created with new
                // and are not passed to Destroy.
                if (o is IDeviceViewModel device)
                {
                    viewModelFactory.Destroy(device);
                }
            }

            // Each subscription made in the constructor is removed here, so the managers and the
            // license checker stop calling into this view model.
            licenseChecker.LicenseServerConnectionChanged -= LicenseServerConnectionChanged;

            ((INotifyCollectionChanged)brotherMachineManager.Machines).CollectionChanged -= MachinesCollectionChanged;
            ((INotifyCollectionChanged)happyMachineManager.Machines).CollectionChanged -= MachinesCollectionChanged;
            deviceManager.DevicesView.CollectionChanged -= DevicesCollectionChanged;

            // Releases the commands created through MakeCommand with this view model as their
            // owner.
            relayCommandManager.ReleaseCommands(this);
        }

        public void HandleSwitchViewMode()
        {
            IsGridViewMode = !IsGridViewMode;
        }

        private void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (connectionsLock)
            {
                // The selected entry's ID is captured before the edit, because the edit may
                // replace or remove the view model object that carried the selection.
                string selectedConnectionID = Connections.FirstOrDefault(connectionVM => connectionVM.IsSelected)?.ID;

                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
                {
                    foreach (DeviceModel model in e.NewItems)
                    {
                        Connections.Add(viewModelFactory.CreateDeviceViewModel(model));
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                {
                    foreach (object o in e.OldItems)
                    {
                        DeviceModel device = o as DeviceModel;
                        // Entries are matched by ID, not by reference, because the list holds view
                        // models while the event carries DeviceModel objects.
                        IMachineConnectionViewModel found = Connections.FirstOrDefault(c => device.ID == c.ID);

                        // A match that is not a device view model is left in place.
                        if (found is IDeviceViewModel foundDevice)
                        {
                            Connections.Remove(foundDevice);
                            viewModelFactory.Destroy(foundDevice);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // ToList takes a snapshot, because removing from Connections while enumerating
                    // it would throw. Only device entries are cleared and then rebuilt from the
                    // view; machine entries stay.
                    foreach (IMachineConnectionViewModel o in Connections.ToList())
                    {
                        if (o is IDeviceViewModel oldDevice)
                        {
                            Connections.Remove(oldDevice);
                            viewModelFactory.Destroy(oldDevice);
                        }
                    }

                    foreach (object o in deviceManager.DevicesView)
                    {
                        Connections.Add(viewModelFactory.CreateDeviceViewModel(o as DeviceModel));
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null)
                {
                    // OldItems[i] and NewItems[i] are paired by position. The new view model goes
                    // in at the old one's index, so the order of Connections is kept, and the old
                    // one is destroyed only after it has been swapped out.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        DeviceModel oldDevice = e.OldItems[i] as DeviceModel;
                        DeviceModel newDevice = e.NewItems[i] as DeviceModel;

                        IMachineConnectionViewModel connectionToReplace = Connections.FirstOrDefault(c => oldDevice.ID == c.ID);

                        if (connectionToReplace != null)
                        {
                            int index = Connections.IndexOf(connectionToReplace);
                            IDeviceViewModel newDeviceVM = viewModelFactory.CreateDeviceViewModel(newDevice);
                            Connections[index] = newDeviceVM;

                            viewModelFactory.Destroy(connectionToReplace as IDeviceViewModel);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    // Move throws inside the lock; the lock is released as the exception leaves,
                    // and the selection step below is skipped.
                    throw new NotImplementedException("Connections list doesn't handle NotifyCollectionChangedAction.Move");
                }

                // After the edit, the previously selected ID is selected again if it is still
                // listed, otherwise the first entry is. For example, with A, B and C listed and B
                // selected, removing B leaves A and C and selects A. If nothing was selected
                // before, the first entry is selected whenever the list is not empty.
                if (selectedConnectionID != null)
                {
                    IMachineConnectionViewModel stillHere =
                        Connections.FirstOrDefault(connection => selectedConnectionID == connection.ID);

                    if (stillHere != null)
                    {
                        stillHere.IsSelected = true;
                    }
                    else if (Connections.Count > 0)
                    {
                        Connections[0].IsSelected = true;
                    }
                }
                else if (Connections.Count > 0)
                {
                    Connections[0].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Shared by the Brother and Happy managers. Each item is handled by its runtime type, and
        /// objects of neither type are skipped.
        /// </summary>
        private void MachinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (connectionsLock)
            {
                string selectedConnectionID = Connections.FirstOrDefault(connectionVM => connectionVM.IsSelected)?.ID;

                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
                {
                    foreach (object o in e.NewItems)
                    {
                        BrotherMachine machine = o as BrotherMachine;
                        if (machine != null)
                        {
                            Connections.Add(new BrotherMachineViewModel(machine));
                        }
                        else
                        {
                            HappyMachine happyMachine = o as HappyMachine;
                            if (happyMachine != null)
                            {
                                Connections.Add(new HappyMachineViewModel(happyMachine));
                            }
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                {
                    foreach (object o in e.OldItems)
                    {
                        IMachineConnectionViewModel found = null;

                        BrotherMachine machine = o as BrotherMachine;
                        if (machine != null)
                        {
                            found = Connections.FirstOrDefault(c => machine.ID == c.ID);
                        }
                        else
                        {
                            HappyMachine happyMachine = o as HappyMachine;
                            if (happyMachine != null)
                            {
                                found = Connections.FirstOrDefault(c => happyMachine.ID == c.ID);
                            }
                        }

                        if (found != null)
                        {
                            // Machine view models came from new rather than from the factory, so
                            // removal only takes them out of the list.
                            Connections.Remove(found);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // A reset from either machine manager removes every Brother and Happy entry,
                    // whichever manager sent it, and adds none back; device entries stay.
                    foreach (IMachineConnectionViewModel o in Connections.ToList())
                    {
                        if (o is BrotherMachineViewModel || o is HappyMachineViewModel)
                        {
                            Connections.Remove(o);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // An ID and a new view model are set only when the old and new items are
                        // the same machine type, and a replacement keeps the entry's index.
                        string oldMachineID = null;
                        IMachineConnectionViewModel newMachineVM = null;

                        BrotherMachine bOldMachine = e.OldItems[i] as BrotherMachine;
                        if (bOldMachine != null)
                        {
                            BrotherMachine bNewMachine = e.NewItems[i] as BrotherMachine;
                            if (bNewMachine != null)
                            {
                                oldMachineID = bOldMachine.ID;
                                newMachineVM = new BrotherMachineViewModel(bNewMachine);
                            }
                        }
                        else
                        {
                            HappyMachine hOldMachine = e.OldItems[i] as HappyMachine;
                            if (hOldMachine != null)
                            {
                                HappyMachine hNewMachine = e.NewItems[i] as HappyMachine;
                                if (hNewMachine != null)
                                {
                                    oldMachineID = hOldMachine.ID;
                                    newMachineVM = new HappyMachineViewModel(hNewMachine);
                                }
                            }
                        }

                        IMachineConnectionViewModel connectionToReplace =
                            Connections.FirstOrDefault(c => oldMachineID == c.ID);

                        if (connectionToReplace != null)
                        {
                            int index = Connections.IndexOf(connectionToReplace);
                            Connections[index] = newMachineVM;
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    throw new NotImplementedException("Connections list doesn't handle NotifyCollectionChangedAction.Move");
                }

                // Selection is restored by the same rules as in DevicesCollectionChanged.
                if (selectedConnectionID != null)
                {
                    IMachineConnectionViewModel stillHere =
                        Connections.FirstOrDefault(connection => selectedConnectionID == connection.ID);

                    if (stillHere != null)
                    {
                        stillHere.IsSelected = true;
                    }
                    else if (Connections.Count > 0)
                    {
                        Connections[0].IsSelected = true;
                    }
                }
                else if (Connections.Count > 0)
                {
                    Connections[0].IsSelected = true;
                }
            }
        }

        private void LicenseServerConnectionChanged(object sender, LicenseServerConnectionChangedEventArgs e)
        {
            // The value is copied through the property setter, so bindings on
            // LicenseServerConnection are notified.
            LicenseServerConnection = e.ConnectionExists;
        }

        /// <summary>
        /// Groups the remove, edit and design-management commands for one kind of connection, so
        /// views bind to a single set that ConnectionCommands swaps according to the selection.
        /// </summary>
        public class MachineConnectionCommands
        {
            public ICommand RemoveConnectionCommand { get; }
            public ICommand EditConnectionCommand { get; }
            public ICommand ManageDesignsCommand { get; }

            public MachineConnectionCommands(
                ICommand removeConnectionCommand,
                ICommand editConnectionCommand,
                ICommand manageDesignsCommand)
            {
                this.RemoveConnectionCommand = removeConnectionCommand;
                this.EditConnectionCommand = editConnectionCommand;
                this.ManageDesignsCommand = manageDesignsCommand;
            }
        }
    }
}
