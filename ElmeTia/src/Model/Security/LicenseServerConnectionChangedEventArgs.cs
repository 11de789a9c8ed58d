/*
 * Carries the new licence server connection state to LicenseServerConnectionChanged handlers, with
 * true meaning connected.
 */
using System;

namespace ElmeTia.Model.Security
{
    public class LicenseServerConnectionChangedEventArgs : EventArgs
    {
        public bool ConnectionExists { get; }

        public LicenseServerConnectionChangedEventArgs(bool connectionExists)
        {
            ConnectionExists = connectionExists;
        }
    }
}
