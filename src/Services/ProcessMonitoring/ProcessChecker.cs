using System.Diagnostics;
using System.Linq;
using System.Threading;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Services.ProcessMonitoring
{
    /// <summary>
    /// Waits for one of the named processes, such as the session client, to run.
    /// </summary>
    public class ProcessChecker : IProcessChecker
    {
        private const int PollInterval = 500;

        private readonly ILogger _logger;
        private readonly string[] _processNames;

        public ProcessChecker(ILogger logger, params string[] processNames)
        {
            _logger = logger;
            _processNames = processNames;
        }

        /// <summary>
        /// Polls until one of the processes runs or the timeout, in milliseconds, passes.
        /// </summary>
        public bool GetProcessStatus(int timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                string running = _processNames.FirstOrDefault(name => Process.GetProcessesByName(name).Any());
                if (running != null)
                {
                    _logger.Log($"Process '{running}' is running");
                    return true;
                }

                if (watch.ElapsedMilliseconds >= timeout)
                {
                    _logger.Log($"No process named '{string.Join("' or '", _processNames)}' started within {timeout} ms");
                    return false;
                }

                Thread.Sleep(PollInterval);
            }
        }
    }
}
