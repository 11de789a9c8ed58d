/*
 * Design-time data for the memory size picker. It offers a fixed list of options from 80 MB down
 * to a 1.44 MB floppy plus a custom entry, with 32 MB preselected. DeviceVM is never assigned and
 * stays null.
 */
using System.Collections.ObjectModel;
using ElmeTia.Model;
using DraneZa;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeMemorySizeViewModel : DesignTimeViewModel
    {
        public ObservableCollection<MemoryOption> MemoryOptions { get; }

        public IDeviceViewModel DeviceVM { get; }

        public int CustomSizeMB { get; set; }

        public DesignTimeMemorySizeViewModel()
        {
            CustomSizeMB = 5;
            // Sizes are in decimal bytes, so 80000000 is labelled "80 MB" and 1440000 is the 1.44
            // MB floppy. The last entry is flagged custom with a localised label.
            MemoryOptions = new ObservableCollection<MemoryOption>()
            {
                new MemoryOption(80000000, "80 MB", false),
                new MemoryOption(64000000, "64 MB", false),
                new MemoryOption(32000000, "32 MB", false) { IsSelected = true },
                new MemoryOption(16000000, "16 MB", false),
                new MemoryOption(8000000, "8 MB", false),
                new MemoryOption(4000000, "4 MB", false),
                new MemoryOption(2000000, "2 MB", false),
                new MemoryOption(1440000, "Floppy (1.44 MB)", false),
                new MemoryOption(3000000, ResManager.GetString(StrKeys.IDS_CUSTOM_MEMORY_OPTION_LABEL), isCustom:true)
            };
        }
    }
}
