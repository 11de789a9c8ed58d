using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElmeTia.Model.Database;
using ElmeTia.Model.Interop;
using ElmeTia.Resources;
using Renci.SshNet;

namespace ElmeTia.Model.Security
{
    /// <summary>
    /// Certificates come from the native engine. The SSH key pair is made once: its public key is
    /// kept in the database's key row, and its private key in a per-user key file named after the
    /// row's container (protected for the current user on Windows).
    /// </summary>
    public class KeyStorage : IKeyStorage
    {
        private const int SSHKeySize = 2048;

        private readonly IDatabase database;
        private readonly INativeInteropInterface interopInterface;
        private readonly object keyLock = new object();
        private X509Certificate2 hubCertificate;
        private KeyDbValues keyValues;

        public KeyStorage(IDatabase database, INativeInteropInterface interopInterface)
        {
            this.database = database;
            this.interopInterface = interopInterface;
        }

        /// <summary>
        /// The native engine answers with the certificate as PEM text; it throws LicensingException
        /// for a device it has no certificate for.
        /// </summary>
        public X509Certificate2 GetDeviceHTTPSCertificate(string deviceID)
        {
            return X509Certificate2.CreateFromPem(interopInterface.GetDeviceHTTPSCertificate(deviceID));
        }

        /// <summary>
        /// Loaded with its private key, as the HTTPS server needs it.
        /// </summary>
        public X509Certificate2 HubHTTPSCertificate
        {
            get
            {
                lock (keyLock)
                {
                    return hubCertificate ??= X509CertificateLoader.LoadPkcs12(interopInterface.GetHTTPServerCertificate(), null);
                }
            }
        }

        /// <summary>
        /// A new instance on each call, so a client that disposes it leaves the next one intact.
        /// </summary>
        public PrivateKeyFile SSHPrivateKey
        {
            get
            {
                string keyFilePath = KeyFilePath(GetKeyValues().ContainerName);
                byte[] stored = File.ReadAllBytes(keyFilePath);
                byte[] pem = OperatingSystem.IsWindows() ? ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser) : stored;
                return new PrivateKeyFile(new MemoryStream(pem));
            }
        }

        /// <summary>
        /// In the OpenSSH form "ssh-rsa AAAA...", as the device installs it.
        /// </summary>
        public string SSHPublicKey => GetKeyValues().SSHPublicKey;

        /// <summary>
        /// Removes the private key file. The database row is left as it is.
        /// </summary>
        public void DeleteKeyContainer()
        {
            lock (keyLock)
            {
                if (database.HasKeyValues())
                {
                    File.Delete(KeyFilePath(database.GetKeyValues().ContainerName));
                }
                keyValues = null;
            }
        }

        /// <summary>
        /// The first call without a key row generates the key pair and adds the row.
        /// </summary>
        private KeyDbValues GetKeyValues()
        {
            lock (keyLock)
            {
                if (keyValues != null)
                {
                    return keyValues;
                }
                if (database.HasKeyValues())
                {
                    return keyValues = database.GetKeyValues();
                }

                using var rsa = RSA.Create(SSHKeySize);
                var newValues = new KeyDbValues
                {
                    ContainerName = "SSHKey-" + Guid.NewGuid().ToString("N"),
                    SSHPublicKey = ToOpenSSHPublicKey(rsa.ExportParameters(false))
                };
                byte[] pem = Encoding.ASCII.GetBytes(rsa.ExportRSAPrivateKeyPem());
                File.WriteAllBytes(KeyFilePath(newValues.ContainerName),
                    OperatingSystem.IsWindows() ? ProtectedData.Protect(pem, null, DataProtectionScope.CurrentUser) : pem);
                database.AddKeyValues(newValues);
                return keyValues = newValues;
            }
        }

        private static string KeyFilePath(string containerName)
        {
            return Path.Combine(CommonApp.ApplicationDataFolder, containerName + ".key");
        }

        /// <summary>
        /// The SSH wire form: the strings "ssh-rsa", e and n, each with a big-endian length.
        /// </summary>
        private static string ToOpenSSHPublicKey(RSAParameters parameters)
        {
            using var blob = new MemoryStream();
            void Write(byte[] data)
            {
                var length = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
                blob.Write(length);
                blob.Write(data);
            }
            // An integer whose top bit is set gets a leading zero, so it stays positive.
            byte[] PositiveInteger(byte[] value)
            {
                if ((value[0] & 0x80) == 0)
                {
                    return value;
                }
                var padded = new byte[value.Length + 1];
                value.CopyTo(padded, 1);
                return padded;
            }

            Write(Encoding.ASCII.GetBytes("ssh-rsa"));
            Write(PositiveInteger(parameters.Exponent));
            Write(PositiveInteger(parameters.Modulus));
            return "ssh-rsa " + Convert.ToBase64String(blob.ToArray());
        }
    }
}
