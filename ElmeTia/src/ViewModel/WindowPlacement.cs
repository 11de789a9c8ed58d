/*
 * Saves and restores a WPF window's position, size and show state as XML. GetPlacement reads the
 * native placement through the window handle and serializes it, and SetPlacement deserializes such
 * XML and applies it. Minimized state is never restored, and malformed or empty XML leaves the
 * window untouched.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// WINDOWPLACEMENT stores the position, size, and state of a window
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// The sequential layout mirrors the Win32 WINDOWPLACEMENT structure field for field, so
        /// the struct can go straight to the native get and set calls.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minimizedPosition;
            public POINT maximizedPosition;
            public RECT normalPosition;

            public string ToXML()
            {
                try
                {
                    using (UTF8StringWriter sw = new UTF8StringWriter())
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                        serializer.Serialize(sw, this);
                        return sw.ToString();
                    }
                }
                catch (Exception)
                {
                    // Any serialization failure yields an empty string, which FromXML rejects, so
                    // a failed save leads to no restore instead of an exception.
                    return string.Empty;
                }
            }

            public bool FromXML(string placementXml)
            {
                if (string.IsNullOrEmpty(placementXml))
                    return false;
                try
                {
                    using (var stringReader = new StringReader(placementXml))
                    {
                        var serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                        // Assigning to this replaces every field of the struct with the
                        // deserialized values.
                        this = (WINDOWPLACEMENT)serializer.Deserialize(stringReader);
                    }
                    // Win32 requires length to hold the structure size, so it is reset after
                    // loading. Three ints, two points and one rectangle come to 44 bytes.
                    length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            [Serializable]
            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            [Serializable]
            [StructLayout(LayoutKind.Sequential)]
            public struct POINT
            {
                public int X;
                public int Y;
            }
        }

        /// <summary>
        /// These are the Win32 show-state values stored in showCmd.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;

        public static string GetPlacement(this Window window)
        {
            // The window must already have a native handle, because WindowInteropHelper.Handle is
            // zero before the handle is created.
            var interopHelper = new WindowInteropHelper(window);
            NativeMethods.GetWindowPlacement(interopHelper.Handle, out WINDOWPLACEMENT placement);
            return placement.ToXML();
        }

        // Loads and applies a window's placement from settings.
        public static void SetPlacement(this Window window, string placementXml)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            if (placement.FromXML(placementXml))
            {
                // A window saved while minimized comes back in its normal state, so it does not
                // reopen hidden in the taskbar. Maximized and normal states are applied unchanged.
                placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;

                var interopHelper = new WindowInteropHelper(window);
                NativeMethods.SetWindowPlacement(interopHelper.Handle, ref placement);
            }
        }
    }
}
