using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    /// <summary>
    /// Hands a mail to the user's mail program through Simple MAPI (MAPISendMailW), which shows it
    /// for the user to finish and send. The descriptor arrays given to MAPI are freed on Dispose.
    /// </summary>
    public sealed class MAPIMailer : IDisposable
    {
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_TO = 1;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        private readonly List<NativeMethods.MapiRecipDesc> recipients = new List<NativeMethods.MapiRecipDesc>();
        private readonly List<NativeMethods.MapiFileDesc> attachments = new List<NativeMethods.MapiFileDesc>();
        private IntPtr recipientArray = IntPtr.Zero;
        private IntPtr attachmentArray = IntPtr.Zero;
        private int recipientArrayCount;
        private int attachmentArrayCount;

        public void AddRecipient(string address)
        {
            recipients.Add(new NativeMethods.MapiRecipDesc { recipClass = MAPI_TO, name = address, address = "SMTP:" + address });
        }

        public void AddAttachment(string path)
        {
            // Position -1 lets the mail program place the attachment.
            attachments.Add(new NativeMethods.MapiFileDesc { position = -1, path = path, name = Path.GetFileName(path) });
        }

        /// <summary>
        /// Returns true when the mail was sent; false when the user cancelled it or MAPI failed
        /// (the failure is logged).
        /// </summary>
        public bool SendMailPopup(string subject, string body)
        {
            FreeArrays();
            recipientArray = ToUnmanagedArray(recipients);
            recipientArrayCount = recipients.Count;
            attachmentArray = ToUnmanagedArray(attachments);
            attachmentArrayCount = attachments.Count;

            var message = new NativeMethods.MapiMessage
            {
                subject = subject,
                noteText = body,
                recipCount = recipients.Count,
                recips = recipientArray,
                fileCount = attachments.Count,
                files = attachmentArray
            };

            int result = NativeMethods.MAPISendMailW(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
            {
                Log.Error($"MAPISendMail failed with code {result}");
            }
            return result == SUCCESS_SUCCESS;
        }

        public void Dispose()
        {
            FreeArrays();
        }

        private static IntPtr ToUnmanagedArray<T>(List<T> descriptors)
        {
            if (descriptors.Count == 0)
            {
                return IntPtr.Zero;
            }

            int size = Marshal.SizeOf<T>();
            IntPtr array = Marshal.AllocHGlobal(size * descriptors.Count);
            for (int i = 0; i < descriptors.Count; i++)
            {
                Marshal.StructureToPtr(descriptors[i], array + i * size, false);
            }
            return array;
        }

        private void FreeArrays()
        {
            FreeArray<NativeMethods.MapiRecipDesc>(ref recipientArray, recipientArrayCount);
            FreeArray<NativeMethods.MapiFileDesc>(ref attachmentArray, attachmentArrayCount);
        }

        /// <summary>
        /// Frees the strings each descriptor holds, then the array.
        /// </summary>
        private static void FreeArray<T>(ref IntPtr array, int count)
        {
            if (array == IntPtr.Zero)
            {
                return;
            }

            int size = Marshal.SizeOf<T>();
            for (int i = 0; i < count; i++)
            {
                Marshal.DestroyStructure<T>(array + i * size);
            }
            Marshal.FreeHGlobal(array);
            array = IntPtr.Zero;
        }
    }
}
