using System;

namespace ElmeTia.Model.Security
{
    /// <summary>
    /// A licensing failure from the native engine; carries its raw status code.
    /// </summary>
    public class LicensingException : Exception
    {
        public uint ErrorCode { get; }

        public LicensingException(uint errorCode)
        {
            ErrorCode = errorCode;
        }

        public LicensingException(uint errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
