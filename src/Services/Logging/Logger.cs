using System;
using System.IO;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Services.Logging
{
    /// <summary>
    /// Writes time-stamped lines to the given writer, the console in the program.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly TextWriter _writer;

        public Logger(TextWriter writer)
        {
            _writer = writer;
        }

        public void Log(string message)
        {
            _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
        }

        public void Log(Exception exception, string message)
        {
            Log($"{message} {exception}");
        }

        public void Log(Exception exception)
        {
            Log(exception.ToString());
        }

        /// <summary>
        /// The writer is not the logger's to close: it is only flushed.
        /// </summary>
        public void Dispose()
        {
            _writer.Flush();
        }
    }
}
