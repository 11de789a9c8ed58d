/*
 * Event payload carrying the HappyMachineError of a failed upload.
 */
using System;

namespace ElmeTia.Model.Happy
{
    public class HappyMachineErrorEventArgs : EventArgs
    {
        public HappyMachineError Error { get; }

        public HappyMachineErrorEventArgs(HappyMachineError error)
        {
            Error = error;
        }
    }
}
