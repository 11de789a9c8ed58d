namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Waits for one device's firmware update; created by
    /// IViewModelFactory.CreateUpdatingProgressViewModel. WindowCloseTrigger turns true when the
    /// update completes or times out.
    /// </summary>
    public interface IUpdatingProgressViewModel : IViewModel
    {
        bool WindowCloseTrigger { get; }
    }
}
