/*
 * Protocol failure carrying a HappyMachineError code; the message is optional and may be null.
 */
using System;

namespace ElmeTia.Model.Happy
{
    class HappyMachineException : Exception
    {
        public HappyMachineError Error { get; }
        public HappyMachineException(HappyMachineError error, string message = null)
            : base(message)
        {
            Error = error;
        }
    }
}
