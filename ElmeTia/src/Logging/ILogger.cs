/*
 * Contract that every logger meets: error, info and debug text, plus exception logging.
 */
using System;

namespace ElmeTia.Logging
{
    public interface ILogger
    {
        void WriteError(string message);

        void WriteInfo(string message);

        void WriteDebug(string message);

        void WriteException(Exception ex, string message = "");
    }
}
