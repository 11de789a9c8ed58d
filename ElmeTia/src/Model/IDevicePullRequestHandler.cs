namespace ElmeTia.Model
{
    /// <summary>
    /// Serves devices' barcode pull requests from the design queue.
    /// </summary>
    public interface IDevicePullRequestHandler
    {
    }
}
