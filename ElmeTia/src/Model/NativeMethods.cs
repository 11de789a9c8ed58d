using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ElmeTia.Model
{
    /// <summary>
    /// Generates interface to native methods.
    /// </summary>
    /// <remarks>
    /// This class is implementation detail and as such should never be public.
    /// </remarks>
    internal static class NativeMethods
    {
        /// <summary>
        /// SendMail using extended MAPI.
        /// </summary>
        /// <param name="sess">Windows-specific MAPI session</param>
        /// <param name="hwnd">Window handle</param>
        /// <param name="message">The message to send</param>
        /// <param name="flags">Flags to send</param>
        /// <param name="reserved">Reserved for future use</param>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Unicode)]
        public static extern int MAPISendMailW(
            IntPtr sess,
            IntPtr hwnd,
            MapiMessage message,
            int flags,
            int reserved);

        /// <summary>
        /// Passed by reference as a class. Field order and types must match the native layout, and
        /// strings marshal as UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiMessage
        {
            /// <summary>MBZ</summary>
            public int reserved;

            /// <summary>
            /// A null string marshals as a null pointer.
            /// </summary>
            public string subject;

            /// <summary>Notes as in a address book entry</summary>
            public string noteText;

            public string messageType;

            /// <summary>Date received</summary>
            public string dateReceived;

            /// <summary>Conversation thread ID</summary>
            public string conversationID;

            /// <summary>Unread, return receipt</summary>
            public int flags;

            /// <summary>Originator descriptor</summary>
            public IntPtr originator;

            /// <summary>Number of recipients</summary>
            public int recipCount;

            /// <summary>Recipient descriptors</summary>
            public IntPtr recips;

            /// <summary>Number of attachments</summary>
            public int fileCount;

            /// <summary>Attachment descriptors</summary>
            public IntPtr files;
        }

        /// <summary>
        /// One attachment entry. An array of these lives in unmanaged memory at MapiMessage.files,
        /// and fileCount gives its length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiFileDesc
        {
            /// <summary>MBZ</summary>
            public int reserved;

            /// <summary>MapiMessage Flags</summary>
            public int flags;
            /// <summary>File postion within message</summary>
            public int position;
            /// <summary>Path</summary>
            public string path;
            /// <summary>Name</summary>
            public string name;
            /// <summary>MBZ</summary>
            public IntPtr type;
        }

        /// <summary>
        /// One recipient entry, laid out consecutively in unmanaged memory at MapiMessage.recips,
        /// with recipCount entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class MapiRecipDesc
        {
            /// <summary>MBZ</summary>
            public int reserved;
            /// <summary>MapiRecipClass</summary>
            public int recipClass;
            /// <summary>Friendly name</summary>
            public string name;
            /// <summary>Address in form TYPE:ADDRESS</summary>
            public string address;
            /// <summary>Count of EIDs</summary>
            public int eIDSize;
            /// <summary>MAPI message identifier</summary>
            public IntPtr entryID;
        }
    }
}
