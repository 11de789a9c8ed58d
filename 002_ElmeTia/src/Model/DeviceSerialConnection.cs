using System.Management;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
    public interface IConnectionFactory
    {
        IDeviceSerialConnection CreateSerialConnection(string COMPort);
    }
    public interface IDeviceSerialConnection
    {
        string COMPort { get; }
        byte[] CommunicationSessionKey { get; set; }
        bool SecureConnectionInitialized { get; }

        /// <summary>
        /// attempts sets how many times initialisation is tried.
        /// </summary>
        System.Threading.Tasks.Task<GetInfoData> InitializeAsync(IDeviceCommandFactory commandFactory, int attempts);
        void StartEncryptedSession(IDeviceCommandFactory commandFactory, string deviceId);
    }
}
