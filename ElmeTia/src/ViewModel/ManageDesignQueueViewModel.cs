/*
 * Mirrors a design queue into an observable list of per-design view models for binding, and
 * exposes select-all and delete commands. A collection synchronizer keeps `Designs` in step with
 * the queue's `DesignsView`, creating a `DesignViewModel` for each model item. The synchronizer
 * also receives two callbacks: one records the name of the first selected design, and the other
 * reselects it or falls back to the top item. `RemoveOnPull` reads and writes straight through to
 * the queue, with no local copy.
 */
using ElmeTia.Model;
using ElmeTia.ViewModel.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ixsara.Collections;

namespace ElmeTia.ViewModel
{
    public sealed class ManageDesignQueueViewModel : ObservableObject, IManageDesignQueueViewModel
    {
        private readonly IDesignQueue designQueue;
        private readonly IRelayCommandManager relayCommandManager;
        /// <summary>
        /// Owns the link between the queue's view and `Designs`; it must be disposed to stop that
        /// link.
        /// </summary>
        private readonly CollectionSynchronizer<DesignFileItem, DesignViewModel> collectionSynchronizer;

        /// <summary>
        /// Name captured by StoreSelection and read by RestoreSelection; null means nothing was
        /// selected.
        /// </summary>
        private string selectedDesignName;

        #region Properties

        public ObservableCollection<DesignViewModel> Designs { get; }

        public IEnumerable<DesignViewModel> SelectedDesigns
        {
            // Evaluated lazily on each enumeration, so it reflects the current IsSelected flags
            // rather than a snapshot.
            get { return Designs.Where(design => design.IsSelected); }
        }

        public bool RemoveOnPull
        {
            get { return designQueue.RemoveOnPull; }
            set { designQueue.RemoveOnPull = value; }
        }

        public ICommand SelectAllCommand { get; }

        public ICommand DeleteCommand { get; }

        #endregion

        #region Constructor(s)

        public ManageDesignQueueViewModel(IDesignQueue designQueue, IRelayCommandManager relayCommandManager)
        {
            this.designQueue = designQueue;
            this.relayCommandManager = relayCommandManager;

            SelectAllCommand = relayCommandManager.MakeCommand<SelectAllCommand>(this);
            DeleteCommand = relayCommandManager.MakeCommand<RemoveFromDesignQueueCommand>(this);

            // Synchronize the design data between the design queue and this viewmodel.
            Designs = new ObservableCollection<DesignViewModel>();
            // The factory lambda wraps each queue item in a new view model, so selection state
            // lives only in these wrappers and must be stored and restored by name.
            collectionSynchronizer =
                new CollectionSynchronizer<DesignFileItem, DesignViewModel>(
                    designQueue.DesignsView,
                    Designs,
                    model => new DesignViewModel(model),
                    StoreSelection,
                    RestoreSelection
                );
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // The synchronizer is disposed before the commands are released.
            collectionSynchronizer.Dispose();
            relayCommandManager.ReleaseCommands(this);
        }

        #endregion

        private void StoreSelection()
        {
            // We now only need the first selected item, and delete does not
            // allow multiple selections anyway.
            selectedDesignName = SelectedDesigns.FirstOrDefault()?.Name;
        }

        private void RestoreSelection()
        {
            // If previously selected design is still present, select
            // it. Otherwise, just select the top design.
            if (selectedDesignName != null)
            {
                // Matching is by Name, so if two designs share a name only the first is
                // reselected.
                DesignViewModel design = Designs.FirstOrDefault(vm => selectedDesignName == vm.Name);
                if (design != null)
                {
                    design.IsSelected = true;
                }
                else if (Designs.Count > 0)
                {
                    // The stored design is gone, so the top entry is selected instead; with an
                    // empty list nothing is selected.
                    Designs[0].IsSelected = true;
                }
            }
            else if(Designs.Count > 0)
            {
                Designs[0].IsSelected = true;
            }
        }
    }
}
