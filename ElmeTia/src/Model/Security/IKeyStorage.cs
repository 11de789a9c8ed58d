/*
 * Supplies HTTPS certificates for devices and the hub, the SSH key pair, and removal of the stored
 * key container.
 */
using Renci.SshNet;
using System.Security.Cryptography.X509Certificates;

namespace ElmeTia.Model.Security
{
    public interface IKeyStorage
    {
        X509Certificate2 GetDeviceHTTPSCertificate(string deviceID);

        X509Certificate2 HubHTTPSCertificate { get; }
        PrivateKeyFile SSHPrivateKey { get; }
        string SSHPublicKey { get; }
        void DeleteKeyContainer();
    }
}
