/*
 * Imports the user32 window placement calls: GetWindowPlacement fills a WINDOWPLACEMENT through
 * out, and SetWindowPlacement reads one passed by ref.
 */
using System;
using System.Runtime.InteropServices;

namespace ElmeTia.ViewModel
{
    // WARNING!!!
    // DO NOT MODIFY!
    internal static class NativeMethods
    {

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPlacement([In] IntPtr hWnd, [In]
        ref WindowPlacement.WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out
        WindowPlacement.WINDOWPLACEMENT lpwndpl);
    }
}
