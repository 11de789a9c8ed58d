/*
 * Lists the serial port names of attached USB composite devices that match a known emulation
 * profile. SetupAPI enumerates present devices in the USB setup class; each device's bus-reported
 * description and the VID and PID parsed from its instance ID are checked against
 * USBEmulationProfile.KnownProfiles, and a match yields its child instance IDs. Each child ID is
 * then looked up in WMI's Win32_SerialPort to collect port names. The second namespace adds a
 * DynamicProxy interceptor that releases device commands through their typed factory after a call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using System.Text;
using ElmeTia.Logging;

namespace ElmeTia.Model.DeviceDiscovery
{
    internal class USBDeviceFinder
    {
        /// <summary>
        /// One matching composite device: its bus description and the instance IDs of its child
        /// devices.
        /// </summary>
        public struct USBDeviceInfo
        {
            public string BusDescription;
            public List<string> ChildDeviceIDs;
        }

        // Size in bytes
        private const int utf16CharSize = 2;
        /// <summary>
        /// Fixed buffer for the description and for the first instance-ID attempt.
        /// </summary>
        private const int bufferSize = 1024;

        /// <summary>
        /// Not readonly because it is passed by ref to the native call, which C# rejects for a
        /// static readonly field outside the static constructor.
        /// </summary>
        private static NativeMethods.DEVPROPKEY DeviceBusReportedDeviceDescDEVPKEY;

        private static NativeMethods.DEVPROPKEY DeviceChildrenDEVPKEY;

        /// <summary>
        /// Win32 ERROR_INSUFFICIENT_BUFFER, compared with the last error to decide whether to retry
        /// with a larger buffer.
        /// </summary>
        private const int ErrorInsufficientBuffer = 122;

        static USBDeviceFinder()
        {
            DeviceBusReportedDeviceDescDEVPKEY = new NativeMethods.DEVPROPKEY
            {
                fmtid = new Guid("{540b947e-8b40-45bc-a8a2-6a0b894cbda2}"),
                pid = 4
            };

            DeviceChildrenDEVPKEY = new NativeMethods.DEVPROPKEY
            {
                fmtid = new Guid("{4340A6C5-93FA-4706-972C-7B648008A5A7}"),
                pid = 9
            };
        }

        public static List<string> GetConnectedDevicePorts()
        {
            List<string> serialPorts = new List<string>();
            List<USBDeviceInfo> ecDevices = GetECUSBCompositeDevices();

            foreach (USBDeviceInfo parentDevice in ecDevices)
            {
                foreach (string childDeviceid in parentDevice.ChildDeviceIDs)
                {
                    // The WQL string literal needs backslashes and quotes escaped, so a child ID
                    // such as USB\VID_1234&PID_5678\1 is sent as USB\\VID_1234&PID_5678\\1.
                    string modifiedPnPDeviceID = childDeviceid.Replace(@"\", @"\\").Replace("\"", "\\\"");

                    ManagementObjectCollection collection;
                    using (var searcher = new ManagementObjectSearcher
                        (@"SELECT * From Win32_SerialPort WHERE PnPDeviceID = """ + modifiedPnPDeviceID + @""""))
                    {
                        collection = searcher.Get();
                    }
                    foreach (var device in collection)
                    {
                        // DeviceID of a Win32_SerialPort is its port name, for example COM3.
                        serialPorts.Add(device.GetPropertyValue("DeviceID").ToString());
                    }
                }
            }

            return serialPorts;
        }

        private static List<USBDeviceInfo> GetECUSBCompositeDevices()
        {
            Guid[] classGuids = GetClassGUIDs("USB");
            List<USBDeviceInfo> deviceInfo = new List<USBDeviceInfo>();

            for (int i = 0; i < classGuids.Length; i++)
            {
                // DIGCF_PRESENT limits the set to attached devices; a return of -1 is
                // INVALID_HANDLE_VALUE.
                IntPtr hDeviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref classGuids[i], null, IntPtr.Zero, NativeMethods.DiGetClassFlags.DIGCF_PRESENT);
                if (hDeviceInfoSet == new IntPtr(-1))
                {
                    throw new Exception("Failed to get USB device information set");
                }

                try
                {
                    uint memberIndex = 0;
                    while (true)
                    {
                        // SetupAPI requires cbSize to hold the structure size before the call.
                        var deviceInfoData = new NativeMethods.SP_DEVINFO_DATA() { cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVINFO_DATA)) };

                        // Returns false past the last member, and on any other failure, which also
                        // ends the loop.
                        if (!NativeMethods.SetupDiEnumDeviceInfo(hDeviceInfoSet, memberIndex, ref deviceInfoData))
                        {
                            break;
                        }

                        string busDescription = GetDeviceBusDescription(hDeviceInfoSet, deviceInfoData);
                        (string vid, string pid) = GetHardwareIDs(hDeviceInfoSet, deviceInfoData);

                        // A device is kept only when all three values equal one profile's values
                        // exactly.
                        if (DeviceInfoMatchesECDevice(busDescription, vid, pid))
                        {
                            USBDeviceInfo composite = new USBDeviceInfo()
                            {
                                BusDescription = busDescription,
                                ChildDeviceIDs = GetStringListProperty(hDeviceInfoSet, deviceInfoData, DeviceChildrenDEVPKEY)
                            };

                            deviceInfo.Add(composite);
                        }

                        memberIndex++;
                    }
                }
                finally
                {
                    // Freed in finally so the native set is released even when reading a property
                    // throws.
                    NativeMethods.SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
                }
            }

            return deviceInfo;
        }

        private static bool DeviceInfoMatchesECDevice(string busDescription, string vid, string pid)
        {
            foreach (var profile in USBEmulationProfile.KnownProfiles)
            {
                // Plain string equality; ParseInstanceIDString returns lower-case IDs with a 0x
                // prefix, so a profile's IDs must be in that same form to match.
                if (   busDescription == profile.ProductName
                    && vid == profile.VendorID
                    && pid == profile.ProductID)
                    return true;
            }
            return false;
        }

        private static string GetDeviceBusDescription(IntPtr hDeviceInfoSet, NativeMethods.SP_DEVINFO_DATA deviceInfoData)
        {
            byte[] propertyValueBuffer = new byte[bufferSize];
            uint requiredSize, propertyType;
            // requiredSize comes back in bytes including the terminator: for a description of ABC
            // it is 8, and 8 minus 2 leaves the 6 bytes of the three characters. A failed call
            // yields an empty string.
            bool success = NativeMethods.SetupDiGetDevicePropertyW(
                hDeviceInfoSet,
                ref deviceInfoData,
                ref DeviceBusReportedDeviceDescDEVPKEY,
                out propertyType,
                propertyValueBuffer,
                bufferSize,
                out requiredSize,
                0);

            // The buffer is unicode and the final two bytes will be the terminator \0.
            return success ? Encoding.Unicode.GetString(propertyValueBuffer, 0, (int)requiredSize - utf16CharSize) : string.Empty;
        }

        // Note : While there is a SetupDiGetDeviceProperty method, there is no corresponding device property for vendor id or product id.
        // Furthermore, there currently isn't a clean way to add a new DEVPKEY to newdev.h without rebuilding Windows SDK from source.
        private static (string vid, string pid) GetHardwareIDs(IntPtr hDeviceInfoSet, NativeMethods.SP_DEVINFO_DATA deviceInfoData)
        {
            byte[] instanceIDBuffer = new byte[bufferSize];
            // Retries once with a buffer of requiredSize when the first call reports
            // ERROR_INSUFFICIENT_BUFFER; any other error, or a second failure, throws
            // Win32Exception.
            if (!NativeMethods.SetupDiGetDeviceInstanceIdW(
                    hDeviceInfoSet,
                    ref deviceInfoData,
                    instanceIDBuffer,
                    bufferSize,
                    out uint requiredSize))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ErrorInsufficientBuffer)
                {
                    instanceIDBuffer = new byte[requiredSize];
                    if (!NativeMethods.SetupDiGetDeviceInstanceIdW(
                            hDeviceInfoSet,
                            ref deviceInfoData,
                            instanceIDBuffer,
                            requiredSize,
                            out requiredSize))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new Win32Exception(error);
                }
            }

            // requiredSize is treated as a count of UTF-16 characters, so it is multiplied by two
            // to get the byte length to decode.
            return ParseInstanceIDString(Encoding.Unicode.GetString(instanceIDBuffer, 0, (int)requiredSize * utf16CharSize));
        }

        /// <summary>
        /// Takes the four characters after VID_ and after PID_, lower-cases them and prefixes 0x,
        /// so USB\VID_1A2B&amp;PID_00FF\5 gives (0x1a2b, 0x00ff). An ID with no PID_, like the MI_
        /// form, gives (null, null).
        /// </summary>
        private static (string vid, string pid) ParseInstanceIDString(string instanceIDStr)
        {
            // Possible name formats:
            //   USB\  VID_  1234      &  PID_  1234  \  5&1011327b&0&2
            //   USB\  VID_  1234      &  MI_   12    \  7&7120b51&0&0000
            //   USB\  VID_  1234      &  PID_  1234
            const string vid = "VID_";
            const string pid = "PID_";
            try
            {
                int startIndexVID = instanceIDStr.IndexOf(vid);
                int startIndexPID = instanceIDStr.IndexOf(pid);
                if (startIndexVID == -1 || startIndexPID == -1)
                {
                    return (null, null);
                }
                string vendorID = instanceIDStr.Substring(startIndexVID + vid.Length, 4).ToLower();
                string productID = instanceIDStr.Substring(startIndexPID + pid.Length, 4).ToLower();

                return ("0x" + vendorID, "0x" + productID);
            }
            // Happens if there is an unknown device is encountered. This would be a problem if the composite device does
            // not have this property set.
            catch (ArgumentOutOfRangeException)
            {
                // Reached when fewer than four characters follow VID_ or PID_.
                return (null, null);
            }           
        }

        private static Guid[] GetClassGUIDs(string className)
        {
            // Tries a one-element array first; only when the call fails with
            // ERROR_INSUFFICIENT_BUFFER and reports more than one GUID is the array resized to
            // retlength and the call repeated.
            Guid[] guids = new Guid[1];
            if (!NativeMethods.SetupDiClassGuidsFromName(className, ref guids[0], 1, out uint retlength))
            {
                if (Marshal.GetLastWin32Error() == ErrorInsufficientBuffer && retlength > 1)
                {
                    guids = new Guid[retlength];
                    if (!NativeMethods.SetupDiClassGuidsFromName(className, ref guids[0], retlength, out uint _))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            return guids;
        }

        private static List<string> GetStringListProperty(IntPtr hDeviceInfoSet, NativeMethods.SP_DEVINFO_DATA deviceInfoData, NativeMethods.DEVPROPKEY key)
        {
            // This call passes no buffer and serves only to learn requiredSize; a size of 0 means
            // there is nothing to read and gives an empty list.
            NativeMethods.SetupDiGetDevicePropertyW(hDeviceInfoSet, ref deviceInfoData, ref key, out uint propertyType, null, 0, out uint requiredSize, 0);

            if (requiredSize == 0)
            {
                return new List<string>();
            }

            byte[] propertyBuffer = new byte[requiredSize];

            // Fills a buffer of exactly the byte size the first call reported.
            if (!NativeMethods.SetupDiGetDevicePropertyW(hDeviceInfoSet, ref deviceInfoData, ref key, out propertyType, propertyBuffer, requiredSize, out uint _, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return GetStringsFromWCharArray(propertyBuffer);
        }

        /// <summary>
        /// Splits a list of UTF-16 strings, each ended by a zero character. The inner loop steps
        /// two bytes at a time until it sees two zero bytes, so j is the byte length of the current
        /// string, and i then skips the string and its terminator. For A, zero, B, zero, the first
        /// pass gives A with j = 2 and moves i to 4.
        /// </summary>
        private static List<string> GetStringsFromWCharArray(byte[] buffer)
        {
            List<string> propertyValues = new List<string>();
            int i = 0;
            while (i < buffer.Length)
            {
                int j;
                // 0,0 indicates the end of the list of strings. The list has at least one element
                for (j = 0; buffer[i + j] != 0 || buffer[i + j + 1] != 0; j += utf16CharSize) { }

                propertyValues.Add(Encoding.Unicode.GetString(buffer, i, j));

                i += j + utf16CharSize;
            }

            return propertyValues;
        }
    }
}

namespace ElmeTia.Model.DeviceAPI
{
    /// <summary>
    /// An interceptor for interfaces derived from IDeviceCommand.
    /// Calls to the methods in the list AutoReleaseMethodNames with autoRelease set to false are passed through unchanged.
    /// Otherwise the interceptor releases the command's access after the call is executed.
    /// </summary>
    public class AutoReleaseDeviceCommandInterceptor : Castle.DynamicProxy.IInterceptor
    {
        // The methods Execute and ExecuteAsync take the autoRelease flag as their first argument.
        private static readonly string[] AutoReleaseMethodNames = new string[] { "Execute", "ExecuteAsync" };

        /// <summary>
        /// Factory whose Destroy releases a command proxy.
        /// </summary>
        private readonly IDeviceCommandTypedFactory typedFactory;

        public AutoReleaseDeviceCommandInterceptor(IDeviceCommandTypedFactory typedFactory)
        {
            this.typedFactory = typedFactory;
        }

        /// <summary>
        /// Calls to any method other than Execute and ExecuteAsync always take the release path.
        /// </summary>
        public void Intercept(Castle.DynamicProxy.IInvocation invocation)
        {
            // Hack because of the way dynamic proxy works.
            if (AutoReleaseMethodNames.Contains(invocation.Method.Name) && !(bool)invocation.Arguments[0])
            {
                // Arguments[0] is the autoRelease flag for each shown Execute and ExecuteAsync
                // overload; when it is false, releasing the command is left to the caller.
                invocation.Proceed();
                return;
            }

            // The finally block releases the command even if the call throws.
            // The caller can catch the original exception.
            // A returned task releases the command once that task has completed.
            bool releaseOnTaskCompletion = false;
            try
            {
                invocation.Proceed();
                if (invocation.ReturnValue is System.Threading.Tasks.Task task)
                {
                    releaseOnTaskCompletion = true;
                    // ContinueWith with no options runs whether the task succeeds, faults or is
                    // cancelled, so the command is released in every case; that release is not
                    // ordered with the caller's own await continuation.
                    task.ContinueWith(_ => this.typedFactory.Destroy(invocation.Proxy as IDeviceCommand));
                }
            }
            finally
            {
                // Covers synchronous results and exceptions from Proceed; it is skipped when a
                // task continuation already owns the release.
                if (!releaseOnTaskCompletion)
                {
                    this.typedFactory.Destroy(invocation.Proxy as IDeviceCommand);
                }
            }
        }
    }
}
