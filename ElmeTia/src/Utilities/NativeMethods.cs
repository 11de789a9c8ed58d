/*
 * These are Win32 user32 imports for handling windows: IsIconic tests whether a window is
 * minimised, ShowWindow changes its show state, and SetForegroundWindow brings it forward.
 */
using System;
using System.Runtime.InteropServices;

namespace ElmeTia.Utilities
{
    // WARNING!!!
    // DO NOT MODIFY!
    internal static class NativeMethods
    {
        /// <summary>
        /// Passed as ShowWindow's nCmdShow to restore a minimised window.
        /// </summary>
        public const int SW_RESTORE = 9;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetActiveWindow();

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        public static extern bool IsIconic(IntPtr handle);
    }
}
