/*
 * Writes log entries to the console. Errors and exceptions go to standard error in red; info and
 * debug lines go to standard output without colour. Every write holds the lock, so the colour
 * change, the write and the reset happen together, and lines from different threads do not
 * interleave.
 */
using System;

namespace ElmeTia.Logging
{
    public class ConsoleLogger : LoggerBase, ILogger
    {
        /// <summary>
        /// Per instance, so two ConsoleLogger objects do not exclude each other's writes.
        /// </summary>
        private readonly object consoleLock = new object();

        public void WriteError(string message)
        {
            lock (consoleLock)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(CreateLogString(message));
                Console.ResetColor();
            }
        }

        public void WriteException(Exception ex, string message)
        {
            lock (consoleLock)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(CreateExceptionString(ex, message));
                Console.ResetColor();
            }
        }

        public void WriteInfo(string message)
        {
            lock (consoleLock)
            {
                Console.WriteLine(CreateLogString(message));
            }
        }

        protected override void WriteDebugImpl(string message)
        {
            lock (consoleLock)
            {
                Console.WriteLine(CreateLogString(message));
            }
        }
    }
}
