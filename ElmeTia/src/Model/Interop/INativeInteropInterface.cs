using System;
using System.Collections.Generic;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Product;

namespace ElmeTia.Model.Interop
{
    /// <summary>
    /// The native engine: security and device licensing, certificates, design conversion, serial
    /// crypto, feature flags and product strings.
    /// </summary>
    public interface INativeInteropInterface : IDisposable
    {
        void InitializeSecurity();

        /// <summary>
        /// Loads the native library; call before any other member.
        /// </summary>
        void Load();

        void InitializeDeviceLicensing(string deviceTag);

        string GetDeviceHTTPSCertificate(string deviceTag);

        /// <summary>
        /// Returns the native status code; 0 means success.
        /// </summary>
        uint ConvertDesign(string inputFilePath, string outputFilePath, bool rotateDesign);

        byte[] ProcessECSerialRequest(string plainText, string deviceID);

        string ProcessECSerialResponse(byte[] encryptedBytes);

        bool VerifyECHTTPCredentials(byte[] userName, byte[] password, HTTPAPIVersion apiVersion);

        byte[] GetHTTPServerCertificate();

        /// <summary>
        /// Throws LicensingException when the device has no valid license.
        /// </summary>
        void QueryDeviceLicenseStatus(string deviceTag);

        List<OutputFileTypeData> GetOutputFileTypes(MachineConnectionType machineConnectionType);

        bool HasFeature(ProductFeature featureId);

        bool CheckLicenseServerConnection();

        string GetEmbroideryHubServerName();

        string GetEmbroideryHubTitle();

        string GetOnlineHelpURL();

        string GetProductRegistryCompanyName();

        string GetDeviceOEM();
    }
}
