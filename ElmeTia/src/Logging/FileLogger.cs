/*
 * Appends timestamped lines tagged with their level to the file path given at construction. Every
 * entry goes through AppendTextToLogFile. That method takes a per-instance lock for each append
 * and reports a failed append on standard error instead of throwing to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ElmeTia.Logging
{
    public class FileLogger : LoggerBase, ILogger
    {
        private readonly string logFilePath;
        private readonly object fileLock = new object();

        public FileLogger(string logPath)
        {
            logFilePath = logPath;
        }

        public void WriteError(string message)
        {
            AppendTextToLogFile(CreateLogString("[ERR] " + message));
        }

        public void WriteInfo(string message)
        {
            AppendTextToLogFile(CreateLogString("[INF] " + message));
        }

        protected override void WriteDebugImpl(string message)
        {
            AppendTextToLogFile(CreateLogString("[DBG] " + message));
        }

        public void WriteException(Exception ex, string message)
        {
            // Because "[ERR]" is prepended, the message passed on is never empty, so the message
            // line is always written, even when message is "".
            AppendTextToLogFile(CreateExceptionString(ex, "[ERR]" + message));
        }

        /// <summary>
        /// Ends each formatted line with CRLF. LoggerBase.CreateExceptionString calls this override
        /// too, so an exception entry becomes: message line, CRLF, CRLF, exception line, CRLF, with
        /// a blank line between the two lines.
        /// </summary>
        protected override string CreateLogString(string message)
        {
            return base.CreateLogString(message) + "\r\n";
        }

        private void AppendTextToLogFile(string message)
        {
            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(logFilePath, message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Logging error in FileLogger:\nLog message:\n" + message +
                                            "\nException: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }
    }
}
