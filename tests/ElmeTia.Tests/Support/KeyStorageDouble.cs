using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Security;
using Renci.SshNet;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Stands for the program's KeyStorage until it is in the build: the hub certificate from the
    /// native engine, a fresh RSA key pair as the hub's SSH key, device certificates from the
    /// native engine as PEM.
    /// </summary>
    public class KeyStorageDouble : IKeyStorage
    {
        private readonly INativeInteropInterface interopInterface;

        public KeyStorageDouble(INativeInteropInterface interopInterface)
        {
            this.interopInterface = interopInterface;
            HubHTTPSCertificate = X509CertificateLoader.LoadPkcs12(interopInterface.GetHTTPServerCertificate(), null);
            using var rsa = RSA.Create(2048);
            SSHPrivateKey = new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(rsa.ExportRSAPrivateKeyPem())));
            var key = rsa.ExportParameters(false);
            SSHPublicKey = "ssh-rsa " + Convert.ToBase64String(SshString(Encoding.ASCII.GetBytes("ssh-rsa"))
                .Concat(SshString(Mpint(key.Exponent))).Concat(SshString(Mpint(key.Modulus))).ToArray());
        }

        public X509Certificate2 HubHTTPSCertificate { get; }
        public PrivateKeyFile SSHPrivateKey { get; }
        public string SSHPublicKey { get; }

        public X509Certificate2 GetDeviceHTTPSCertificate(string deviceID) => X509Certificate2.CreateFromPem(interopInterface.GetDeviceHTTPSCertificate(deviceID));

        public void DeleteKeyContainer()
        {
        }

        /// <summary>A length-prefixed field of the SSH wire format (RFC 4251).</summary>
        private static byte[] SshString(byte[] data)
        {
            var length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            return length.Concat(data).ToArray();
        }

        /// <summary>An unsigned big-endian number as an SSH mpint: a zero byte before a set top bit.</summary>
        private static byte[] Mpint(byte[] number) => number[0] >= 0x80 ? new byte[] { 0 }.Concat(number).ToArray() : number;
    }
}
