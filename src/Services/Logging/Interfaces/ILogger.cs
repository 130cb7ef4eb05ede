/*
 * Contract for logging a message, an exception, or both; loggers are disposable.
 */
using System;

namespace MideZa.Connectors.Services.Logging.Interfaces
{
    public interface ILogger : IDisposable
    {
        void Log(string message);
        void Log(Exception exception, string message);
        void Log(Exception exception);
    }
}
