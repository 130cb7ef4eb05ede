/*
 * Contract for waiting, up to a timeout, for a process to run.
 */
namespace MideZa.Connectors.Services.ProcessMonitoring
{
    public interface IProcessChecker
    {
        bool GetProcessStatus(int timeout);
    }
}
