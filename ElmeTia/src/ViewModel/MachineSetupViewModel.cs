/*
 * Backs the add-machine window. It lists the machines both discoverers see online, leaving out any
 * whose MAC address matches a machine ID from either manager. The user picks a row and an output
 * file type, then runs SetupMachineCommand. There is one file type list per machine kind, and the
 * list shown switches to match the kind of the selected row. The discoverers' collections are
 * watched, so new machines are appended and updated ones replaced in place. After a successful
 * setup the row is removed, and the window closes when no rows remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ElmeTia.Model.Brother;
using ElmeTia.Model;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Product;
using ElmeTia.View;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.MachineConfig;
using ElmeTia.ViewModel;
using ElmeTia.Utilities;
using DraneZa;
using System.Windows.Input;
namespace ElmeTia.ViewModel
{
    internal sealed class MachineSetupViewModel : ObservableObject, IMachineSetupViewModel
    {
        private IDiscoveredMachineViewModel _selectedMachine;
        private IOutputFileTypeListViewModel _outputFileTypeViewModel;
        private readonly IViewModelFactory viewModelFactory;
        private readonly IRelayCommandManager relayCommandManager;
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IHappyMachineManager happyMachineManager;
        private readonly IBrotherMachineDiscoverer BrotherMachineDiscoverer;
        private readonly IHappyMachineDiscoverer happyMachineDiscoverer;
        private readonly IProdDiff prodDiff;
        /// <summary>
        /// Both lists are created once and reused; OutputFileTypeListViewModel points at the one
        /// that matches the selected row.
        /// </summary>
        private readonly IOutputFileTypeListViewModel outputFileTypeListViewModelHappy;
        private readonly IOutputFileTypeListViewModel outputFileTypeListViewModelBrother;
        /// <summary>
        /// IDs of machines already configured in either manager; rebuilt on every discoverer
        /// change, so machines configured after construction are excluded too.
        /// </summary>
        private HashSet<string> configuredMachinesIds;

        public SetupMachineCommand SetupMachineCommand { get; set; }
        public ICommand HelpLinkCommand { get; }
        public ICommand MachineConnectionHelpCommand { get; }

        public IOutputFileTypeListViewModel OutputFileTypeListViewModel
        {
            get { return _outputFileTypeViewModel; }
            set { SetProperty(ref _outputFileTypeViewModel, value, "OutputFileTypeListViewModel"); }
        }

        /// <summary>
        /// Checked against the product features on each read, not cached.
        /// </summary>
        public bool CommercialMachinesSupported => prodDiff.HasFeature(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES);

        public IDiscoveredMachineViewModel SelectedMachine
        {
            get { return _selectedMachine; }
            set
            {
                // The value is stored before the list switch, so the switch sees it. Null clears
                // the selection but leaves the last list shown.
                SetProperty(ref _selectedMachine, value, "SelectedMachine");
                if(value != null)
                {
                    // Picks the list for the row's kind; for example, a
                    // DiscoveredHappyMachineViewModel shows the happy list.
                    switch (_selectedMachine)
                    {
                        case DiscoveredBrotherMachineViewModel _:
                            OutputFileTypeListViewModel = this.outputFileTypeListViewModelBrother;
                            break;
                        case DiscoveredHappyMachineViewModel _:
                            OutputFileTypeListViewModel = this.outputFileTypeListViewModelHappy;
                            break;
                    }
                    // Pushes the row's remembered file type into the list. If the list then raises
                    // PropertyChanged for SelectedOutputFileType,
                    // OutputFileTypeListViewModel_PropertyChanged writes the same value back to
                    // the row.
                    this.OutputFileTypeListViewModel.SelectedOutputFileType = value.OutputFileTypeVM;
                }

                // IsMachineSelected is computed from the field, so it needs its own notification
                // whenever the selection changes.
                RaisePropertyChangedEvent("IsMachineSelected");
            }
        }

        public bool IsMachineSelected { get { return _selectedMachine != null; } }

        private bool _windowCloseTrigger;
        public bool WindowCloseTrigger
        {
            get { return _windowCloseTrigger; }
            set { SetProperty(ref _windowCloseTrigger, value, "WindowCloseTrigger"); }
        }

        public ObservableCollection<IDiscoveredMachineViewModel> DiscoveredMachines { get; set; }

        public MachineSetupViewModel(IBrotherMachineDiscoverer brotherMachineDiscoverer, IBrotherMachineManager brotherMachineManager, IHappyMachineDiscoverer happyMachineDiscoverer, IHappyMachineManager happyMachineManager, IViewModelFactory viewModelFactory, IRelayCommandManager relayCommandManager, IProdDiff prodDiff)
        {
            this.viewModelFactory = viewModelFactory;
            this.relayCommandManager = relayCommandManager;
            this.brotherMachineManager = brotherMachineManager;
            this.happyMachineManager = happyMachineManager;
            this.prodDiff = prodDiff;
            SetupMachineCommand = relayCommandManager.MakeCommand<SetupMachineCommand>(this);
            SetupMachineCommand.CommandCompleted += SetupMachineCommandCompleted;
            HelpLinkCommand = relayCommandManager.MakeCommand<OpenHelpLinkCommand>(this);
            MachineConnectionHelpCommand = relayCommandManager.MakeCommand<OpenWindowCommand<IMachineConnectionHelpView>>(this);
            // Both lists start with OutputFileTypeData.Empty; new rows copy each list's current
            // SelectedOutputFileType when they are built.
            this.outputFileTypeListViewModelBrother = viewModelFactory.CreateOutputFileTypeListViewModel(MachineConnectionType.BrotherMachine, OutputFileTypeData.Empty);
            this.outputFileTypeListViewModelHappy = viewModelFactory.CreateOutputFileTypeListViewModel(MachineConnectionType.HappyMachine, OutputFileTypeData.Empty);
            // No list is shown until a machine is selected.
            OutputFileTypeListViewModel = null;             
            BrotherMachineDiscoverer = brotherMachineDiscoverer;
            this.happyMachineDiscoverer = happyMachineDiscoverer;
            // A union of the IDs from both managers, so a machine configured under either kind is
            // left out; repeated IDs collapse in the set.
            configuredMachinesIds = new HashSet<string>(brotherMachineManager.Machines.Select(machine => machine.ID));
            configuredMachinesIds.UnionWith(happyMachineManager.Machines.Select(machine => machine.ID));
            // Initial rows come from the brother-type discoverer first, then the happy-type one.
            // Each row is filtered by configured ID and gets its list's current file type. Only
            // later additions also skip IDs that are already shown.
            DiscoveredMachines = new ObservableCollection<IDiscoveredMachineViewModel>(brotherMachineDiscoverer.OnlineMachines.Where((discoveredMachine) => !configuredMachinesIds.Contains(discoveredMachine.MACAddress))
                .Select(discoveredMachine => new DiscoveredBrotherMachineViewModel(discoveredMachine, outputFileTypeListViewModelBrother.SelectedOutputFileType)).Cast<IDiscoveredMachineViewModel>()
                .Concat(happyMachineDiscoverer.OnlineMachines.Where((discoveredMachine) => !configuredMachinesIds.Contains(discoveredMachine.MACAddress))
                .Select(discoveredMachine => new DiscoveredHappyMachineViewModel(discoveredMachine, outputFileTypeListViewModelHappy.SelectedOutputFileType)).Cast<IDiscoveredMachineViewModel>()));

            ((INotifyCollectionChanged)brotherMachineDiscoverer.OnlineMachines).CollectionChanged += HandleUpdateRealDiscoveredMachineList;
            ((INotifyCollectionChanged)happyMachineDiscoverer.OnlineMachines).CollectionChanged += HandleUpdateRealDiscoveredMachineList;
            // The casts above throw InvalidCastException unless both OnlineMachines collections
            // implement INotifyCollectionChanged; both feed one handler.
            outputFileTypeListViewModelBrother.PropertyChanged += OutputFileTypeListViewModel_PropertyChanged;
            outputFileTypeListViewModelHappy.PropertyChanged += OutputFileTypeListViewModel_PropertyChanged;
        }

        /// <summary>
        /// Undoes each constructor subscription, so the discoverers and lists stop calling into
        /// this instance after the window is gone.
        /// </summary>
        public void Dispose()
        {
            relayCommandManager.ReleaseCommands(this);
            viewModelFactory.Destroy(this.outputFileTypeListViewModelBrother);
            viewModelFactory.Destroy(this.outputFileTypeListViewModelHappy);
            ((INotifyCollectionChanged)BrotherMachineDiscoverer.OnlineMachines).CollectionChanged -= HandleUpdateRealDiscoveredMachineList;
            ((INotifyCollectionChanged)happyMachineDiscoverer.OnlineMachines).CollectionChanged -= HandleUpdateRealDiscoveredMachineList;
            outputFileTypeListViewModelBrother.PropertyChanged -= OutputFileTypeListViewModel_PropertyChanged;
            outputFileTypeListViewModelHappy.PropertyChanged -= OutputFileTypeListViewModel_PropertyChanged;
        }

        /// <summary>
        /// Handles a change in either discoverer's online collection. The configured ID set is
        /// rebuilt first, so the filters use the current configuration. Add wraps each item by its
        /// concrete type and appends it unless its ID is configured or already listed. Replace
        /// swaps the matching row in place. Move throws, and other actions such as Remove or Reset
        /// leave the rows unchanged.
        /// </summary>
        public void HandleUpdateRealDiscoveredMachineList(object sender, NotifyCollectionChangedEventArgs e)
        {
            configuredMachinesIds = new HashSet<string>(this.brotherMachineManager.Machines.Select(machine => machine.ID));
            configuredMachinesIds.UnionWith(this.happyMachineManager.Machines.Select(machine => machine.ID));
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // Items of neither discovered type leave newVM null and are skipped.
                    IDiscoveredMachineViewModel newVM = null;
                    if(item is DiscoveredBrotherMachine discoveredBrotherMachine)
                    {
                        newVM = new DiscoveredBrotherMachineViewModel(discoveredBrotherMachine, outputFileTypeListViewModelBrother.SelectedOutputFileType);
                    }
                    else if (item is DiscoveredHappyMachine discoveredHappyMachine)
                    {
                        newVM = new DiscoveredHappyMachineViewModel(discoveredHappyMachine , outputFileTypeListViewModelHappy.SelectedOutputFileType);
                    }
                    // add discovered machine unless it is already configured or displayed.
                    if (newVM != null && !configuredMachinesIds.Contains(newVM.ID) && !DiscoveredMachines.Any((discoveredMachine) => discoveredMachine.ID == newVM.ID))
                    {
                        // A machine whose MAC address already has a row is ignored, so the
                        // existing row and its file type choice are kept.
                        DiscoveredMachines.Add(newVM);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null && e.OldItems != null)
            {
                // this is for when machine's state gets updated
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    // Each pair at the same index must be the same kind with an equal MAC address;
                    // any other pair throws InvalidOperationException, and the remaining pairs are
                    // not processed.
                    string machineID = null;
                    // we can assume that up front that new and old items will match:
                    IDiscoveredMachineViewModel newVM = null;
                    if (e.OldItems[i] is DiscoveredBrotherMachine discoveredBrotherMachine && e.NewItems[i] is DiscoveredBrotherMachine discoveredBrotherMachine2 && discoveredBrotherMachine.MACAddress == discoveredBrotherMachine2.MACAddress)
                    {
                        machineID = discoveredBrotherMachine.MACAddress;
                        // The replacement row takes the list's current file type, not the old
                        // row's choice.
                        newVM = new DiscoveredBrotherMachineViewModel(discoveredBrotherMachine2, outputFileTypeListViewModelBrother.SelectedOutputFileType);
                    }
                    else if (e.OldItems[i] is DiscoveredHappyMachine discoveredHappyMachine && e.NewItems[i] is DiscoveredHappyMachine discoveredHappyMachine2 && discoveredHappyMachine.MACAddress == discoveredHappyMachine2.MACAddress)
                    {
                        machineID = discoveredHappyMachine.MACAddress;
                        newVM = new DiscoveredHappyMachineViewModel(discoveredHappyMachine2, outputFileTypeListViewModelHappy.SelectedOutputFileType);
                    }
                    else
                    {
                        throw new InvalidOperationException("Invalid replace operation for discovered machines");
                    }
                    // Captured before the swap, so the comparison below uses the ID that was
                    // selected before the replacement.
                    var selection = SelectedMachine?.ID;
                    var oldVM = DiscoveredMachines.FirstOrDefault((IDiscoveredMachineViewModel c) => machineID == c.ID);
                    // A replace for a machine that has no row, for example one left out because it
                    // is configured, is ignored rather than added.
                    if (oldVM != null)
                    {
                        var index = DiscoveredMachines.IndexOf(oldVM);
                        // Assigning by index raises a Replace notification and keeps the row at
                        // the same position.
                        DiscoveredMachines[index] = newVM;
                        if (selection != null && selection == newVM.ID)
                        {
                            // if an item was replaced, and it was also selected, we need to update that it is still selected                  
                            SelectedMachine = newVM;
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                throw new NotImplementedException("Move for discovered machines view model not implemented");
            }
        }

        /// <summary>
        /// Runs for either list, but always writes the selection of the list currently shown to the
        /// selected row. Other property names are ignored, and nothing happens when no row is
        /// selected.
        /// </summary>
        private void OutputFileTypeListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // synchronize *SelectedOutputFileType* for each list
            if (this.SelectedMachine != null && e.PropertyName == "SelectedOutputFileType")
            { // when the user selects a different output filetype for that list
                // performed for each list (both the one in settings and the second one in design after adding machine)
                this.SelectedMachine.OutputFileTypeVM = this.OutputFileTypeListViewModel.SelectedOutputFileType;
                // now when we want to add a machine, it will be already marked with selected file type appropriate for it
            }
        }

        /// <summary>
        /// On a true result, shows a connection message, removes the row that was set up, then
        /// either closes the window when the list is empty or selects the first remaining row.
        /// Selecting that row also switches the shown file type list to its kind. A false result
        /// changes nothing.
        /// </summary>
        private void SetupMachineCommandCompleted(object sender, CommandCompletedEventArgs<bool> commandCompletedEventArgs)
        {
            if (commandCompletedEventArgs.ReturnValue)
            {
                // The name is read before the removal below, while SelectedMachine still refers to
                // the row that was set up.
                MessageBox.ShowMessageBox(ResManager.GetFormattedString(StrKeys.IDS_MACHINE_CONNECTED_MESSAGE, new object[] { SelectedMachine.MachineName }),
                    ResManager.GetString(StrKeys.IDS_MACHINE_CONNECTED_CAPTION));
                DiscoveredMachines.Remove(SelectedMachine);
                if (!DiscoveredMachines.Any())
                    WindowCloseTrigger = true;
                else
                {
                    // select first machine from list
                    SelectedMachine = DiscoveredMachines.First();
                }
            }
        }
    }
}
