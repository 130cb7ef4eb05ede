/*
 * Handler for a connector's state change, given both the old and the new state.
 */
namespace MideZa.Connectors.Interfaces
{
    public delegate void StateChangedEventHandler(object sender, ConnectorState oldState, ConnectorState newState);
}
