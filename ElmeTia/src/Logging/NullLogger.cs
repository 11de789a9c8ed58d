/*
 * Logger that discards every call; Log uses it as the target until SetLogger installs another.
 */
using System;

namespace ElmeTia.Logging
{
    public class NullLogger : ILogger
    {
        public void WriteDebug(string message)
        {
        }

        public void WriteError(string message)
        {
        }

        public void WriteException(Exception ex, string message)
        {
        }

        public void WriteInfo(string message)
        {
        }
    }
}
