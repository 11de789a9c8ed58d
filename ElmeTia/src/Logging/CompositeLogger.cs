/*
 * Sends every log call to each logger in the array, in array order, so one call can reach several
 * outputs. Each method wraps each inner call in its own try/catch. A logger that throws is
 * reported on standard error, and the remaining loggers still get the message. Debug text arrives
 * here only through LoggerBase.WriteDebug, which calls WriteDebugImpl only in DEBUG builds. Each
 * inner logger's own WriteDebug then decides again whether to write.
 */
using System;

namespace ElmeTia.Logging
{
    public class CompositeLogger : LoggerBase, ILogger
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy, so replacing its elements after
        /// construction changes where later messages go.
        /// </summary>
        private readonly ILogger[] loggers;

        public CompositeLogger(ILogger[] loggers)
        {
            this.loggers = loggers;
        }

        public void WriteError(string message)
        {
            foreach (var logger in loggers)
            {
                try
                {
                    logger.WriteError(message);
                }
                catch (Exception e)
                {
                    // The fallback report gives the failing logger's runtime type name and repeats
                    // the message, so the entry is not lost when its logger fails.
                    Console.Error.WriteLine("Logging error in " + logger.GetType().Name +
                                            ":\nLog message:\n" + message + "\nException: " + e.Message + "\n" +
                                            e.StackTrace);
                }
            }
        }

        public void WriteException(Exception ex, string message)
        {
            foreach (var logger in loggers)
            {
                try
                {
                    logger.WriteException(ex, message);
                }
                catch (Exception e)
                {
                    // Formats the exception with the inherited CreateExceptionString, so the
                    // report carries timestamps and the full ex.ToString() text rather than only
                    // the message.
                    Console.Error.WriteLine("Logging error in " + logger.GetType().Name +
                                            ":\nLog message:\n" + CreateExceptionString(ex, message) +
                                            "\nException: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        public void WriteInfo(string message)
        {
            foreach (var logger in loggers)
            {
                try
                {
                    logger.WriteInfo(message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Logging error in " + logger.GetType().Name +
                                            ":\nLog message:\n" + message + "\nException: " + e.Message + "\n" +
                                            e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Calls each inner logger's public WriteDebug; for loggers derived from LoggerBase that
        /// checks DEBUG a second time before anything is written.
        /// </summary>
        protected override void WriteDebugImpl(string message)
        {
            foreach (var logger in loggers)
            {
                try
                {
                    logger.WriteDebug(message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Logging error in " + logger.GetType().Name +
                                            ":\nLog message:\n" + message + "\nException: " + e.Message + "\n" +
                                            e.StackTrace);
                }
            }
        }
    }
}
