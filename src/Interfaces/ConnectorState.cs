/*
 * The stages a connector reports through ConnectorStateChanged, from creation through connection
 * and logon to an ending, an error or disposal.
 */
namespace MideZa.Connectors.Interfaces
{
    public enum ConnectorState
    {
        Instantiated,
        Initializing,
        Authenticating,
        Authenticated,
        Connecting,
        Connected,
        Logging,
        LaunchSuccess,
        Publishing,
        Completed,
        DisconnectedClean,
        DisconnectedDirty,
        FatalError,
        Disposed
    }
}
