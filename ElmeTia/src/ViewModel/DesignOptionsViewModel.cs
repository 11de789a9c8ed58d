/*
 * Edits two design deletion options for the device selected at construction, and applies them only
 * when they differ from the device model. KeepDesignsOnPower is held as the inverse of the
 * device's auto deletion flag. ApplyChanges inverts it back when building the values passed to the
 * apply command. Whether the options and the design queue are available depends on product
 * features queried from prodDiff.
 */
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    public sealed class DesignOptionsViewModel : ObservableObject, IDesignOptionsViewModel
    {
        private readonly IRelayCommandManager relayCommandManager;
        private readonly Model.Product.IProdDiff prodDiff;

        private bool _pullAutoDelete;
        private bool _keepDesignsOnPower;

        public IDeviceViewModel DeviceVM { get; }

        public bool PullAutoDelete
        {
            get => _pullAutoDelete;
            set => SetProperty(ref _pullAutoDelete, value, nameof(PullAutoDelete));
        }

        public bool KeepDesignsOnPower
        {
            get => _keepDesignsOnPower;
            set => SetProperty(ref _keepDesignsOnPower, value, nameof(KeepDesignsOnPower));
        }

        public bool DesignQueueEnabled => prodDiff.HasFeature(Model.Product.ProductFeature.FEATURE_EMBROIDERY_CONNECT_DESIGN_QUEUE);

        public bool IsAvailable => prodDiff.HasFeature(Model.Product.ProductFeature.FEATURE_EMBROIDERY_CONNECT_DESIGN_OPTIONS);

        public ICallbackRelayCommand<DesignOptionsValues, bool> ApplyAllCommand { get; }

        public DesignOptionsViewModel(IDeviceSelectionHandler selector, IRelayCommandManager relayCommandManager, Model.Product.IProdDiff prodDiff)
        {
            DeviceVM = selector.SelectedDevice;
            this.relayCommandManager = relayCommandManager;
            this.prodDiff = prodDiff;

            ApplyAllCommand = relayCommandManager.MakeCommand<ApplyAllDesignOptionsCommand>(this);

            // Inverted because enabled auto deletion means designs are not kept, so true becomes
            // false here.
            KeepDesignsOnPower = !DeviceVM.AutoDeletionEnabled;
            PullAutoDelete = DeviceVM.AutoDeletionOnPull;
        }

        public void Dispose()
        {
            relayCommandManager.ReleaseCommands(this);
        }

        public bool CanApplyChanges()
        {
            // Because KeepDesignsOnPower is stored inverted, equality with AutoDeletionEnabled
            // means it changed. Example: model true with KeepDesignsOnPower false is unchanged;
            // the user ticking it gives true == true, so there are changes.
            return DeviceVM.Model.AutoDeletionEnabled == KeepDesignsOnPower || DeviceVM.Model.AutoDeletionOnPull != PullAutoDelete;
        }

        public bool ApplyChanges()
        {
            DesignOptionsValues values = new DesignOptionsValues(!KeepDesignsOnPower, PullAutoDelete, DeviceVM);

            // With nothing to change, the method reports success without running the command.
            if (!CanApplyChanges())
            {
                return true;
            }

            return relayCommandManager.RunCallbackCommand<ApplyDesignOptionsCommand, DesignOptionsValues>(values);
        }
    }
}
