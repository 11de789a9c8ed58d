namespace ElmeTia.Model
{
    /// <summary>
    /// Registered when the product lacks the design-queue feature: barcode reads are not
    /// subscribed to, so no design is pulled.
    /// </summary>
    public class NullDevicePullRequestHandler : IDevicePullRequestHandler
    {
    }
}
