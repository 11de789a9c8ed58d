using ElmeTia.ViewModel.Commands.DeviceConfig;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Same check, values and update trio as IMemorySizeViewModel, applied to emulation settings.
    /// </summary>
    public interface IEmulateViewModel : IViewModel
    {
        /// <summary>
        /// Checks if the settings configured are legal - if the model is valid.
        /// </summary>
        bool CanApplyChanges();

        EmulateValues GetEmulateValues();

        void EmulateUpdated();
    }
}
