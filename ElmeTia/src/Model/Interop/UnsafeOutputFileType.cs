/*
 * Carries an output file type's description and extension across the interop boundary, with both
 * strings marshalled as COM BSTRs.
 */
using System.Runtime.InteropServices;

namespace ElmeTia.Model.Interop
{
    // UnsafeOutputFileType is the marshalled-friendly version of OutputFileTypeData.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct UnsafeOutputFileType
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string description;
        [MarshalAs(UnmanagedType.BStr)]
        public string extension;
    }
}
