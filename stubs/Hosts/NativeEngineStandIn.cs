// Stand-in for the native engine (ECNativeInterface.dll), which is not rebuilt: a managed
// INativeInteropInterface for tests. Its licence calls always refuse. A design conversion copies
// the file, as the renderer is not rebuilt, and writes the companion files a test names beside it
// (a renderer writes, for example, a header beside some formats). Certificates are made here: the
// hub's own, and one per device that a test registers with AddDeviceCertificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElmeTia.Model;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Product;
using ElmeTia.Model.Security;

namespace ElmeTia.Stubs.Hosts
{
    public class NativeEngineStandIn : INativeInteropInterface
    {
        private readonly Dictionary<string, string> deviceCertificates = new Dictionary<string, string>();
        private readonly HashSet<ProductFeature> features;
        private readonly byte[] hubCertificate = Certificates.CreateSelfSigned("hub").Export(X509ContentType.Pfx);

        public NativeEngineStandIn(params ProductFeature[] features)
        {
            this.features = new HashSet<ProductFeature>(features);
        }

        /// <summary>The design software's credentials that VerifyECHTTPCredentials accepts.</summary>
        public byte[] ClientUserName { get; set; } = Guid.NewGuid().ToByteArray();
        public byte[] ClientPassword { get; set; } = Encoding.UTF8.GetBytes("design-software-secret");

        /// <summary>
        /// Files each conversion also writes beside its output, with the output's base name: the
        /// extension (for example ".HP1") and the bytes the test gives.
        /// </summary>
        public Dictionary<string, byte[]> CompanionFiles { get; } = new Dictionary<string, byte[]>();

        public void AddDeviceCertificate(string deviceTag, X509Certificate2 certificate)
        {
            deviceCertificates[deviceTag] = certificate.ExportCertificatePem();
        }

        public void Load()
        {
        }

        public void InitializeSecurity()
        {
            throw new InteropException((uint)InteropError.INTEROP_E_FILE_CHECKSUM_MISMATCH, "The licence check refuses.");
        }

        public void InitializeDeviceLicensing(string deviceTag)
        {
            throw new LicensingException((uint)InteropError.INTEROP_E_DEVICE_LIC_NO_CONNECTION, "No licence for " + deviceTag);
        }

        public void QueryDeviceLicenseStatus(string deviceTag)
        {
            throw new LicensingException((uint)InteropError.INTEROP_E_DEVICE_LIC_NO_CONNECTION, "No licence for " + deviceTag);
        }

        public bool CheckLicenseServerConnection()
        {
            return false;
        }

        public string GetDeviceHTTPSCertificate(string deviceTag)
        {
            if (!deviceCertificates.TryGetValue(deviceTag, out var certificate))
            {
                throw new LicensingException((uint)InteropError.INTEROP_E_DEVICE_LIC_DISABLED);
            }
            return certificate;
        }

        public uint ConvertDesign(string inputFilePath, string outputFilePath, bool rotateDesign)
        {
            File.Copy(inputFilePath, outputFilePath, true);
            foreach (var companion in CompanionFiles)
            {
                File.WriteAllBytes(Path.ChangeExtension(outputFilePath, companion.Key), companion.Value);
            }
            return 0;
        }

        public byte[] ProcessECSerialRequest(string plainText, string deviceID)
        {
            return Encoding.UTF8.GetBytes(plainText);
        }

        public string ProcessECSerialResponse(byte[] encryptedBytes)
        {
            return Encoding.UTF8.GetString(encryptedBytes);
        }

        public bool VerifyECHTTPCredentials(byte[] userName, byte[] password, HTTPAPIVersion apiVersion)
        {
            return userName.SequenceEqual(ClientUserName) && password.SequenceEqual(ClientPassword);
        }

        public byte[] GetHTTPServerCertificate()
        {
            return hubCertificate;
        }

        public List<OutputFileTypeData> GetOutputFileTypes(MachineConnectionType machineConnectionType)
        {
            switch (machineConnectionType)
            {
                case MachineConnectionType.BrotherMachine:
                    return new List<OutputFileTypeData> { new OutputFileTypeData("Brother PES", ".PES") };
                case MachineConnectionType.HappyMachine:
                    return new List<OutputFileTypeData> { new OutputFileTypeData("Happy TAP", ".TAP") };
                default:
                    return new List<OutputFileTypeData>
                    {
                        new OutputFileTypeData("Brother PES", ".PES"),
                        new OutputFileTypeData("Tajima DST", ".DST"),
                        new OutputFileTypeData("Melco EXP", ".EXP"),
                    };
            }
        }

        public bool HasFeature(ProductFeature featureId)
        {
            return features.Contains(featureId);
        }

        public string GetEmbroideryHubServerName()
        {
            return "Hub stand-in";
        }

        public string GetEmbroideryHubTitle()
        {
            return "Hub stand-in";
        }

        public string GetOnlineHelpURL()
        {
            return "https://help.invalid/{0}/{1}";
        }

        public string GetProductRegistryCompanyName()
        {
            return "Stand-in";
        }

        public string GetDeviceOEM()
        {
            return "Stand-in";
        }

        public void Dispose()
        {
        }
    }

    public static class Certificates
    {
        /// <summary>A self-signed RSA certificate with its private key, usable by an SSL server.</summary>
        public static X509Certificate2 CreateSelfSigned(string name)
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
        }
    }
}
