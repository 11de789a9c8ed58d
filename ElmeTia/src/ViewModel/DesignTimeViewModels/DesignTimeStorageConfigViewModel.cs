/*
 * Design-time storage config exposing a sample memory size view model.
 */
namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeStorageConfigViewModel : DesignTimeViewModel
    {
        public DesignTimeMemorySizeViewModel MemorySizeViewModel { get; } = new DesignTimeMemorySizeViewModel();
    }
}
