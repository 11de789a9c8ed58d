using System;

namespace ElmeTia.Logging
{
    public abstract class LoggerBase
    {
        public void WriteDebug(string message)
        {
            #if DEBUG
                WriteDebugImpl(message);
            #endif
        }

        protected abstract void WriteDebugImpl(string message);

        protected virtual string CreateLogString(string message)
        {
            return DateTime.UtcNow.ToString("[yyyy/MM/dd HH:mm:ss.ff] ") + message;
        }

        protected string CreateExceptionString(Exception ex, string message)
        {
            var builder = string.Empty;

            if (!string.IsNullOrEmpty(message))
            {
                builder = CreateLogString(message) + "\r\n";
            }

            builder += CreateLogString(ex.ToString());

            return builder;
        }
    }
}
