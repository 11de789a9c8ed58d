using System.Net.Sockets;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Typed factory for Happy machine clients. Clients from either Create are passed back to
    /// Destroy.
    /// </summary>
    public interface IHappyMachineClientFactory
    {
        IHappyMachineClient Create(TcpClient client);
        IHappyMachineClient Create(DiscoveredHappyMachine discoveredHappyMachine);

        void Destroy(IHappyMachineClient happyMachineClient);
    }
}
