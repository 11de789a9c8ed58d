/*
 * Static entry point that forwards each call to one process-wide ILogger. It starts as a
 * NullLogger, so anything logged before SetLogger is dropped. SetLogger replaces the target for
 * every later call.
 */
using System;

namespace ElmeTia.Logging
{
    public static class Log
    {
        private static ILogger logger = new NullLogger();

        public static void SetLogger(ILogger _logger)
        {
            logger = _logger;
        }

        public static void Error(string message)
        {
            logger.WriteError(message);
        }

        public static void Info(string message)
        {
            logger.WriteInfo(message);
        }

        public static void Debug(string message)
        {
            logger.WriteDebug(message);
        }
        public static void Exception(Exception ex, string message = "")
        {
            logger.WriteException(ex, message);
        }
    }
}
