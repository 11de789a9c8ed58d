using System.Net;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Typed factory for Brother machine clients. Clients from Create are passed back to Destroy.
    /// </summary>
    public interface IBrotherHttpsClientFactory
    {
        IBrotherHttpsClient Create(string brotherMachineID, IPAddress brotherMachineIP);

        void Destroy(IBrotherHttpsClient brotherHttpsClient);
    }
}
