using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Same check, values and update trio as IEmulateViewModel, applied to memory size.
    /// </summary>
    public interface IMemorySizeViewModel : IViewModel
    {
        /// <summary>
        /// Checks if the settings configured are legal - if the model is valid.
        /// </summary>
        bool CanApplyChanges();

        MemorySizeValues GetMemorySizeValues();

        void MemoryOptionUpdated();
    }
}
