/*
 * Lets the user pick the device's memory size from fixed presets or enter a custom size in
 * megabytes. The preset list is built in the constructor, and the custom entry starts with the
 * device's current byte size. `_memorySize` holds the last value taken from the selection.
 * `CanApplyChanges` compares that value with what the current selection now resolves to.
 * `MemoryOptionUpdated` must be called after the selection or custom value changes to refresh
 * `_memorySize`.
 */
using ElmeTia.Model;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace ElmeTia.ViewModel
{
    public sealed class MemorySizeViewModel : ObservableObject, IMemorySizeViewModel
    {
        private int _customSize;
        /// <summary>
        /// Byte size of the last resolved selection; comparing against it decides whether changes
        /// can be applied.
        /// </summary>
        private int _memorySize;

        public ObservableCollection<MemoryOption> MemoryOptions { get; }

        public MemoryOption SelectedMemoryOption { get; set; }

        public IDeviceViewModel DeviceVM { get; }

        public int CustomSizeMB
        {
            get
            {
                return _customSize;
            }
            set
            {
                SetProperty(ref _customSize, value);
            }
        }

        public MemorySizeViewModel(IDeviceSelectionHandler selector)
        {
            DeviceVM = selector.SelectedDevice;

            // Created first so it can hold the device's current size. Because it is last in the
            // list, any exact preset match is found before it.
            MemoryOption customOption = new MemoryOption(DeviceVM.MemorySize, DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_CUSTOM_MEMORY_OPTION_LABEL), isCustom: true);

            MemoryOptions = new ObservableCollection<MemoryOption>()
            {
                new MemoryOption(MBtoB(80), "80 MB"),
                new MemoryOption(MBtoB(64), "64 MB"),
                new MemoryOption(MBtoB(32), "32 MB"),
                new MemoryOption(MBtoB(16), "16 MB"),
                new MemoryOption(MBtoB(8), "8 MB"),
                new MemoryOption(MBtoB(4), "4 MB"),
                new MemoryOption(MBtoB(2), "2 MB"),
                new MemoryOption(1440000, "Floppy (1.44 MB)"),
                customOption,
            };

            // For example, a device size of 16,000,000 matches the 16 MB preset. A size of
            // 33,000,000 matches only the custom entry, so the else branch runs.
            MemoryOption currentValue = MemoryOptions.FirstOrDefault(memoryOption => memoryOption.Bytes == DeviceVM.MemorySize);
            if(currentValue != null && !currentValue.IsCustom)
            {
                // Existing explicit value.
                currentValue.IsSelected = true;
                // With a preset selected, the custom field starts at 1 MB.
                CustomSizeMB = 1;
                _memorySize = currentValue.Bytes;
            }
            else
            {
                // Custom or no match.
                customOption.IsSelected = true;
                // For example, a device size of 33,000,000 gives CustomSizeMB 33, and the floppy
                // value of 1,440,000 rounds to 1.
                CustomSizeMB = BtoMB(customOption.Bytes);
                _memorySize = customOption.Bytes;
            }
        }

        #region Public Methods

        public bool CanApplyChanges()
        {
            // First throws if no option is selected.
            MemoryOption selectedOption = MemoryOptions.First(memoryOption => memoryOption.IsSelected);
            // For example, with the custom entry selected, CustomSizeMB at 40, and _memorySize at
            // 32,000,000, this returns true.
            return _memorySize != (selectedOption.IsCustom? MBtoB(CustomSizeMB) : selectedOption.Bytes);
        }

        public MemorySizeValues GetMemorySizeValues()
        {
            return new MemorySizeValues(MemoryOptions, CustomSizeMB);
        }

        public void MemoryOptionUpdated()
        {
            MemoryOption selectedOption = MemoryOptions.First(memoryOption => memoryOption.IsSelected);
            // Same resolution as CanApplyChanges; calling this afterwards makes CanApplyChanges
            // false until the selection changes again.
            _memorySize = selectedOption.IsCustom ? MBtoB(CustomSizeMB) : selectedOption.Bytes;
        }

        #endregion

        #region Private Methods

        private int MBtoB(int megabytes)
        {
            // Decimal megabytes: 80 becomes 80,000,000. An int holds this product only for values
            // up to 2147.
            return megabytes * 1000000;
        }

        private int BtoMB(int bytes)
        {
            // Rounds to the nearest whole megabyte, so 1,500,000 becomes 2 and 1,440,000 becomes
            // 1.
            return (int)Math.Round(bytes / 1000000.0);
        }

        #endregion
    }
}
