/*
 * Win32 SetupAPI imports. The usual order is: SetupDiClassGuidsFromName turns a class name into
 * its GUID, SetupDiGetClassDevs builds a device list for that class, and SetupDiEnumDeviceInfo
 * walks it from index 0 until it returns false. Properties and instance IDs are read per entry.
 * The list handle must be freed with SetupDiDestroyDeviceInfoList.
 */
using System;
using System.Runtime.InteropServices;

namespace ElmeTia.Model.DeviceDiscovery
{
    /// <summary>
    /// SetupAPI declarations used to find the device's USB composite and its serial child.
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        internal enum DiGetClassFlags : uint
        {
            /// <summary>
            /// Restricts the list to devices currently present in the system.
            /// </summary>
            DIGCF_PRESENT = 0x2
        }

        /// <summary>
        /// cbSize must be set to Marshal.SizeOf of this struct before enumerating. IntPtr Reserved
        /// makes that size differ between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, DiGetClassFlags flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// With a buffer that is too small the call fails and sets requiredSize, so the buffer can
        /// be sized and the call repeated. The value comes back as raw bytes, tagged by
        /// propertyType.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey,
            out uint propertyType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize, uint flags);

        /// <summary>
        /// Without a CharSet, the ID is written as UTF-16 into the byte buffer.
        /// deviceInstanceIdSize counts characters, so the array needs two bytes per character.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInstanceIdW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, byte[] deviceInstanceId,
            uint deviceInstanceIdSize, out uint requiredSize);

        /// <summary>
        /// classGuidListSize counts GUIDs. With one GUID passed by ref only the first match is
        /// returned, and requiredSize reports how many exist.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiClassGuidsFromName(string className, ref Guid classGuidList, uint classGuidListSize, out uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}
