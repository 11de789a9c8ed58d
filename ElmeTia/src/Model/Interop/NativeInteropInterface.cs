using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using DraneZa;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.Security;
using ElmeTia.Model.HTTPSServer;
using ElmeTia.Model.Product;

namespace ElmeTia.Model.Interop
{
    /// <summary>
    /// Wraps the native engine DLL. Output file types and feature flags are cached per instance
    /// after the first successful native call and are never refreshed.
    /// </summary>
    public class NativeInteropInterface : INativeInteropInterface
    {
        private IntPtr nativeInterfaceHandle = IntPtr.Zero;
        private readonly Dictionary<MachineConnectionType, List<OutputFileTypeData>> outputFileTypeDict = new Dictionary<MachineConnectionType, List<OutputFileTypeData>>();
        private readonly Dictionary<ProductFeature, bool> featureCache = new Dictionary<ProductFeature, bool>();


        #region Public Methods
        // BEGIN INativeInteropInterface Interface

        /// <summary>
        /// Releases resources, Frees native interop handles.
        /// </summary>
        public void Dispose()
        {
            // UnloadInterface runs before FreeLibrary; reversing them would call into a library
            // whose handle has already been released.
            NativeMethods.UnloadInterface();
            NativeMethods.FreeLibrary(nativeInterfaceHandle);
        }

        /// <summary>
        /// Initializes the Native Security for the Interop.
        /// </summary>
        public void InitializeSecurity()
        {
            var securityResult = NativeMethods.InitializeInterface();

            // Checked before the generic non-zero test so this code gets the sign-in message
            // instead of the hex error.
            if (securityResult == (uint)InteropError.INTEROP_E_FILE_CHECKSUM_MISMATCH)
            {
                // If a check sum mismatch occurs, the msi file may be corrupted or that the user is not logged into ixsara.
                throw new InteropException(securityResult, ResManager.GetString(StrKeys.IDS_USER_NOT_SIGNED_IN));
            }

            if (securityResult != 0)
            {
                // X8 pads to eight hex digits, e.g. status 5 prints as 0x00000005.
                throw new InteropException(securityResult, $"Failed to initialize native engine. Error: 0x{securityResult:X8}");
            }
        }

        /// <summary>
        /// Loads the Native Interface Dll for Interop.
        /// </summary>
        public void Load()
        {
            // Only a file name is given, so Windows resolves it through its standard DLL search
            // order.
            nativeInterfaceHandle = NativeMethods.LoadLibrary("ECNativeInterface.dll");
            // LoadLibrary signals failure with a null handle.
            if (nativeInterfaceHandle == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Initializes the Device Licensing Addition to the Provided Device Tag.
        /// </summary>
        public void InitializeDeviceLicensing(string deviceTag)
        {
            var result = NativeMethods.InitializeDeviceLicensing(deviceTag);
            if (result == (uint)InteropError.INTEROP_NO_ERROR)
                return;

            string errorMessage;
            // Disabled and no-connection codes get their own messages; any other non-zero code is
            // reported with its hex value.
            switch (result)
            {
                case (uint)InteropError.INTEROP_E_DEVICE_LIC_DISABLED:
                    errorMessage = ResManager.GetFormattedString(StrKeys.IDS_LICENSE_FAILURE_DISABLED, deviceTag);
                    break;
                case (uint)InteropError.INTEROP_E_DEVICE_LIC_NO_CONNECTION:
                    errorMessage = ResManager.GetFormattedString(StrKeys.IDS_LICENSE_FAILURE_NO_CONNECTION_FOR_DEVICE, deviceTag);
                    break;
                default:
                    errorMessage = ResManager.GetFormattedString(StrKeys.IDS_LICENSE_FAILURE_GENERIC, deviceTag, result.ToString("X8"));
                    break;
            }

            throw new LicensingException(result, errorMessage);
        }

        /// <summary>
        /// Returns a string of the HTTP server certificate from the specified device
        /// </summary>
        public string GetDeviceHTTPSCertificate(string deviceTag)
        {
            var output = IntPtr.Zero;
            // The output BSTR becomes this method's to free, on both the failure and the success
            // path.
            var status = NativeMethods.GetDeviceHTTPSCertificate(deviceTag, ref output);

            if (status != 0)
            {
                // Freed before throwing so a failed call with partial output does not leak the
                // string.
                if (output != IntPtr.Zero)
                    Marshal.FreeBSTR(output);

                throw new LicensingException(status);
            }

            // The managed copy must be made before FreeBSTR; swapping these lines would read freed
            // memory.
            var certificate = Marshal.PtrToStringBSTR(output);
            Marshal.FreeBSTR(output);

            return certificate;
        }

        /// <summary>
        /// Converts the input design to either PES or PCS based upon the given file extension. Will also rotate the design
        /// if rotateDesign is true.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="outputFilePath"></param>
        /// <returns></returns>
        public uint ConvertDesign(string inputFilePath, string outputFilePath, bool rotateDesign)
        {
            // Returns the raw native status; nothing here throws, so callers must check the value.
            return NativeMethods.ConvertDesign(inputFilePath, outputFilePath, rotateDesign);
        }

        /// <summary>
        /// Takes a plain text message and the device's id and returns the result of encrypting the combination
        /// </summary>
        /// <param name="plainText">Text to encrypt</param>
        /// <param name="deviceID">Device Id string</param>
        /// <returns>Encrypted data</returns>
        /// <exception cref="CryptographicException">Exception thrown if the native call fails for any reason</exception>
        public byte[] ProcessECSerialRequest(string plainText, string deviceID)
        {
            IntPtr outputData = IntPtr.Zero;
            int outputLength = 0;
            // The length passed is the UTF-8 byte count, not the character count, e.g. "é" is one
            // character but 2 bytes.
            byte[] bytesToEncrypt = Encoding.UTF8.GetBytes(plainText);

            // The output buffer is released with FreeHGlobal on both the failure and the success
            // path.
            uint status = NativeMethods.ProcessECSerialRequest(bytesToEncrypt, bytesToEncrypt.Length, ref outputData, ref outputLength, deviceID);

            if (status != 0)
            {
                if (outputData != IntPtr.Zero)
                    Marshal.FreeHGlobal(outputData);

                throw new CryptographicException($"Failed to encrypt data. Error: 0x{status:X8}");
            }

            // Exactly outputLength bytes are copied before the buffer is freed; a length of zero
            // yields an empty array.
            byte[] encryptedData = new byte[outputLength];
            Marshal.Copy(outputData, encryptedData, 0, encryptedData.Length);
            Marshal.FreeHGlobal(outputData);

            return encryptedData;
        }

        /// <summary>
        /// Takes an encrypted message and returns the resulting plain text message after decryption
        /// </summary>
        /// <param name="encryptedBytes">Packet to decrypt</param>
        /// <returns>Decrypted string data</returns>
        /// <exception cref="CryptographicException">Exception thrown if the native call fails for any reason</exception>
        public string ProcessECSerialResponse(byte[] encryptedBytes)
        {
            IntPtr outputData = IntPtr.Zero;
            int outputLength = 0;

            // A null array throws on Length before any native call is made.
            uint status = NativeMethods.ProcessECSerialResponse(encryptedBytes, encryptedBytes.Length, ref outputData, ref outputLength);

            if (status != 0)
            {
                if (outputData != IntPtr.Zero)
                    Marshal.FreeHGlobal(outputData);

                throw new CryptographicException($"Failed to Decrypt data. Error: 0x{status:X8}");
            }

            byte[] decryptedBytes = new byte[outputLength];
            Marshal.Copy(outputData, decryptedBytes, 0, decryptedBytes.Length);
            Marshal.FreeHGlobal(outputData);

            // Decrypted bytes are read as UTF-8, the same encoding ProcessECSerialRequest uses for
            // its input.
            string plainText = Encoding.UTF8.GetString(decryptedBytes);
            return plainText;
        }

        /// <summary>
        /// Takes a basic auth user name and password and determines whether it is valid or not
        /// </summary>
        /// <param name="userName">UTF-8 encoded byte array representing user name</param>
        /// <param name="password">UTF-8 encoded byte array representing password</param>
        /// <returns>true = user name and password match, false = mismatch</returns>
        /// <exception cref="CryptographicException">Thrown if the credentials could not be checked for validity</exception>
        public bool VerifyECHTTPCredentials(byte[] userName, byte[] password, HTTPAPIVersion apiVersion)
        {
            // Both arrays must be non-null, and their lengths are byte counts; apiVersion is
            // passed as its integer enum value.
            uint result = NativeMethods.VerifyECHTTPCredentials(userName, userName.Length, password, password.Length, (int)apiVersion);

            // Only a credential mismatch maps to false; every other status throws so it cannot be
            // mistaken for a rejected login.
            switch (result)
            {
                case (uint)InteropError.INTEROP_NO_ERROR:
                    // input strings match expected
                    return true;
                case (uint)InteropError.INTEROP_E_INVALID_BASIC_AUTH_CREDENTIALS:
                    // Input strings do not match expected
                    return false;
                default:
                    throw new CryptographicException($"Failed to verify basic auth on HTTP request. Error: 0x{result:X8}");

            }

        }

        /// <summary>
        /// Gets the current X509 Certificate for the HTTP server as a byte array containing the encoded form of the cert
        /// </summary>
        /// <exception cref="CryptographicException">Exception thrown if the native call fails for any reason</exception>
        public byte[] GetHTTPServerCertificate()
        {
            var certData = IntPtr.Zero;
            var certLength = 0;
            var status = NativeMethods.GetHTTPServerCertificate(ref certData, ref certLength);

            if (status != 0)
                throw new CryptographicException($"Failed to retrieve certificate. Error: 0x{status:X8}");

            // certLength bytes of the encoded certificate are copied, then the native buffer is
            // released.
            var certificate = new byte[certLength];
            Marshal.Copy(certData, certificate, 0, certificate.Length);
            Marshal.FreeHGlobal(certData);

            return certificate;
        }

        /// <summary>
        /// Determines whether or not the given device has a valid ECS license.
        /// </summary>
        /// <exception cref="LicensingException">Thrown if the device does not have a valid License.</exception>
        public void QueryDeviceLicenseStatus(string deviceTag)
        {
            var result = NativeMethods.QueryDeviceLicenseStatus(deviceTag);
            if (result == (uint)InteropError.INTEROP_NO_ERROR)
                return;

            // Unlike InitializeDeviceLicensing, a no-connection code here falls into the generic
            // message with its hex code.
            var errorMessage = result == (uint)InteropError.INTEROP_E_DEVICE_LIC_DISABLED
                ? ResManager.GetFormattedString(StrKeys.IDS_LICENSE_FAILURE_DISABLED, deviceTag)
                : ResManager.GetFormattedString(StrKeys.IDS_LICENSE_FAILURE_GENERIC, deviceTag, result.ToString("X8"));

            throw new LicensingException(result, errorMessage);
        }

        /// <summary>
        /// Returns the list of output file types supported by the design engine for the specified machine connection type.
        /// </summary>
        public List<OutputFileTypeData> GetOutputFileTypes(MachineConnectionType machineConnectionType)
        {
            // Lazy load the data from the interop please... :)
            var outputFileTypes = outputFileTypeDict.GetValueOrDefault(machineConnectionType);
            // Null means not fetched yet; an empty list from a successful call is cached and never
            // queried again.
            if (outputFileTypes == null)
            {
                outputFileTypes = new List<OutputFileTypeData>();
                IntPtr outputFileTypeArray = IntPtr.Zero;
                Int32 outputFileTypeCount = 0;

                var result = NativeMethods.GetOutputFileTypes(ref outputFileTypeArray, ref outputFileTypeCount, (int)machineConnectionType);
                // A failed call throws before anything is cached, so the next call retries.
                if (result != (uint)InteropError.INTEROP_NO_ERROR)
                    throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

                for (var i = 0; i < outputFileTypeCount; i++)
                {
                    // Calculate the offset of this OutputFileType within the memory we received from the native interop call.
                    var outputFileTypeOffset = new IntPtr(outputFileTypeArray.ToInt64() + (i * Marshal.SizeOf(typeof(UnsafeOutputFileType))));

                    // Retrieve the structure at the offset.
                    var outputFileType = Marshal.PtrToStructure<UnsafeOutputFileType>(outputFileTypeOffset);

                    // Convert the string from the native code into a friendly and safe .NET string.
                    var extension = outputFileType.extension;

                    // Add this output file type to our C# collection.
                    outputFileTypes.Add(new OutputFileTypeData(outputFileType.description, string.IsNullOrEmpty(extension) ? "" : "." + extension));

                    // Free any resources attached to this UnsafeOutputFileType instance.
                    Marshal.DestroyStructure<UnsafeOutputFileType>(outputFileTypeOffset);
                }

                //Free the pointer after we don’t need it anymore  
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outputFileTypeArray);
                // Cached only after every entry has been read and the native array freed.
                outputFileTypeDict[machineConnectionType] = outputFileTypes;
            }

            return outputFileTypes;
        }

        /// <summary>
        /// Determines whether the product has the specified feature or not.
        /// </summary>
        public bool HasFeature(ProductFeature featureId)
        {
            // Each feature is queried natively once; both true and false results are kept for the
            // life of this instance.
            if (featureCache.ContainsKey(featureId))
                return featureCache[featureId];

            var isSupported = false;
            var result = NativeMethods.HasFeature((Int32)featureId, ref isSupported);
            // Failures throw and are not cached, so a later call asks again.
            if (result != (uint)InteropError.INTEROP_NO_ERROR)
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            // Add cannot hit a duplicate key for single-threaded callers, because the ContainsKey
            // check above returned early.
            featureCache.Add(featureId, isSupported);
            return isSupported;
        }

        /// <summary>
        /// Determines whether it can connect to a license server and generate an authentication token.
        /// </summary>
        public bool CheckLicenseServerConnection()
        {
            var connectionExists = false;
            // The out flag reports whether the connection and token succeeded; a non-zero status
            // throws instead of returning false.
            var result = NativeMethods.CheckLicenseServerConnection(ref connectionExists);
            if (result != (uint)InteropError.INTEROP_NO_ERROR)
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return connectionExists;
        }

        /// <summary>
        /// Gets the name of the embroidery hub server.
        /// </summary>
        public string GetEmbroideryHubServerName()
        {
            string serverName = null;
            var result = NativeMethods.GetEmbroideryHubServerName(ref serverName);
            // A null or empty string counts as failure even with a success status; the message
            // then carries status 0.
            if (result != (uint)InteropError.INTEROP_NO_ERROR || string.IsNullOrEmpty(serverName))
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return serverName;
        }

        /// <summary>
        /// Gets the title of the embroidery hub.
        /// </summary>
        public string GetEmbroideryHubTitle()
        {
            string titleText = null;
            var result = NativeMethods.GetEmbroideryHubTitle(ref titleText);
            if (result != (uint)InteropError.INTEROP_NO_ERROR || string.IsNullOrEmpty(titleText))
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return titleText;
        }

        /// <summary>
        /// Gets the URL for the online help page.
        /// </summary>
        public string GetOnlineHelpURL()
        {
            string onlineHelpUrl = null;
            var result = NativeMethods.GetOnlineHelpURL(ref onlineHelpUrl);
            if (result != (uint)InteropError.INTEROP_NO_ERROR || string.IsNullOrEmpty(onlineHelpUrl))
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return onlineHelpUrl;
        }

        /// <summary>
        /// Gets the name stored in the registry for the embroidery connect company.
        /// </summary>
        public string GetProductRegistryCompanyName()
        {
            string companyName = null;
            var result = NativeMethods.GetProductRegistryCompanyName(ref companyName);
            if (result != (uint)InteropError.INTEROP_NO_ERROR || string.IsNullOrEmpty(companyName))
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return companyName;
        }

        /// <summary>
        /// Gets the device OEM tag for the SSDP discovery string.
        /// </summary>
        public string GetDeviceOEM()
        {
            string deviceOEM = null;
            var result = NativeMethods.GetDeviceOEM(ref deviceOEM);
            if (result != (uint)InteropError.INTEROP_NO_ERROR || string.IsNullOrEmpty(deviceOEM))
                throw new InteropException(result, ResManager.GetFormattedString(StrKeys.IDS_INTEROP_ERROR, result));

            return deviceOEM;
        }
        // END INativeInteropInterface Interface
        #endregion
    }
}
