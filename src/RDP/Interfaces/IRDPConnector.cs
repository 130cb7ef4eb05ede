/*
 * Marker interface for the RDP connector, adding nothing to IConnector.
 */
using MideZa.Connectors.Interfaces;

namespace MideZa.Connectors.Model.RDP.Interfaces
{
    public interface IRDPConnector : IConnector
    {
    }
}
