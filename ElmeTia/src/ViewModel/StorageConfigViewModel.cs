/*
 * Combines the memory-size and emulation sub-view-models into one storage-configuration page for
 * the device that was selected at construction. ApplyChanges gathers both sets of values, together
 * with that device, into one StorageConfigValues and runs ApplyStorageConfigCommand through the
 * relay command manager. Only when the command reports success are both sub-view-models told that
 * their values were applied.
 */
namespace ElmeTia.ViewModel
{
    public sealed class StorageConfigViewModel : ObservableObject, IViewModel, IStorageConfigViewModel
    {
        private readonly Commands.IRelayCommandManager relayCommandManager;

        public IMemorySizeViewModel MemorySizeViewModel { get; }

        public IEmulateViewModel EmulateViewModel { get; }

        public IDeviceViewModel DeviceVM { get; }

        public StorageConfigViewModel(IMemorySizeViewModel memorySizeViewModel, IEmulateViewModel emulateViewModel, IDeviceSelectionHandler selector, Commands.IRelayCommandManager relayCommandManager)
        {
            MemorySizeViewModel = memorySizeViewModel;
            EmulateViewModel = emulateViewModel;
            // The selected device is captured once, so a later change of selection is not seen by
            // this page.
            DeviceVM = selector.SelectedDevice;
            this.relayCommandManager = relayCommandManager;
        }

        public bool CanApplyChanges()
        {
            // only one on each page have to be true
            return MemorySizeViewModel.CanApplyChanges() || EmulateViewModel.CanApplyChanges();
        }

        public bool ApplyChanges()
        {

            Commands.DeviceConfig.MemorySizeValues newMemSize = MemorySizeViewModel.GetMemorySizeValues();
            Commands.DeviceConfig.EmulateValues newEmulateModel = EmulateViewModel.GetEmulateValues();

            Commands.DeviceConfig.StorageConfigValues newStorageValues = new Commands.DeviceConfig.StorageConfigValues(newMemSize, newEmulateModel, DeviceVM);
            // The command runs synchronously through RunCallbackCommand, and its bool result
            // decides the follow-up below.
            bool success = relayCommandManager.RunCallbackCommand<Commands.DeviceConfig.ApplyStorageConfigCommand, Commands.DeviceConfig.StorageConfigValues>(newStorageValues);
            // On failure neither update call runs, so both sub-view-models keep whatever state
            // they had before the attempt.
            if(success)
            {
                MemorySizeViewModel.MemoryOptionUpdated();
                EmulateViewModel.EmulateUpdated();
            }
            return success;
        }
    }
}
