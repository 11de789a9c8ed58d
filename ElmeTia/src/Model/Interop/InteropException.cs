/*
 * An exception that carries the unsigned status code returned by a native call, with constructors
 * like Exception's so that a message and an inner exception can be attached.
 */
using System;

namespace ElmeTia.Model.Interop
{
    public class InteropException : Exception
    {
        public uint ErrorCode { get; }

        public InteropException(uint errorCode)
        {
            ErrorCode = errorCode;
        }

        public InteropException(uint errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public InteropException(uint errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
