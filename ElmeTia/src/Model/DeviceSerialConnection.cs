/*
 * Defines how a serial device connection is created and initialised, and implements one for a COM
 * port. InitializeAsync asks the device for its info through a command from the given factory and
 * retries on failure. StartEncryptedSession then fetches a session key and marks the connection
 * secure.
 */
using System;
using System.Management;
using System.Threading.Tasks;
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

        System.Threading.Tasks.Task<GetInfoData> InitializeAsync(IDeviceCommandFactory commandFactory, int attempts);
        void StartEncryptedSession(IDeviceCommandFactory commandFactory, string deviceId);
    }

    /// <summary>
    /// A device on a USB serial port. The session key is set by StartEncryptedSession.
    /// </summary>
    public class DeviceSerialConnection : IDeviceSerialConnection
    {
        public string COMPort { get; }
        public byte[] CommunicationSessionKey { get; set; }
        public bool SecureConnectionInitialized { get; private set; }

        public DeviceSerialConnection(string COMPort)
        {
            this.COMPort = COMPort;
        }

        public async Task<GetInfoData> InitializeAsync(IDeviceCommandFactory commandFactory, int attempts)
        {
            // attempts is the total number of tries, with no delay between them. With attempts =
            // 3, failures on tries 1 and 2 are logged and retried, and a third failure is thrown.
            // With attempts of 1 or less, the first failure is thrown without being logged.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return (await commandFactory.MakeGetInfo(this).ExecuteAsync<GetInfoData>()).Body;
                }
                catch (Exception e) when (attempt < attempts)
                {
                    Log.Exception(e, $"Serial initialisation of {COMPort} failed (attempt {attempt} of {attempts}).");
                }
            }
        }

        public void StartEncryptedSession(IDeviceCommandFactory commandFactory, string deviceId)
        {
            var response = commandFactory.MakeGetSessionKey(this, deviceId).Execute<GetSessionKeyResponse>();
            // The key arrives base64-encoded. Invalid base64 throws FormatException before
            // SecureConnectionInitialized is set, so the flag stays false.
            CommunicationSessionKey = Convert.FromBase64String(response.Body.sessionKey);
            SecureConnectionInitialized = true;
        }
    }
}
