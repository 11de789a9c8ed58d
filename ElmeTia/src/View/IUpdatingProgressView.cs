namespace ElmeTia.View
{
    /// <summary>
    /// Progress window waiting for one device's firmware update; created by
    /// IViewFactory.CreateUpdatingProgressView.
    /// </summary>
    public interface IUpdatingProgressView : IView
    {
    }
}
