/*
 * View model that yields the device's output folder as processed text.
 */
namespace ElmeTia.ViewModel
{
    public interface IDeviceOutputFolderViewModel : IViewModel
    {
        string GetProcessedOutFolderString();
    }
}
