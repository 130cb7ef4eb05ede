/*
 * Marker interface for the StoreFront connector, adding nothing to IConnector.
 */
using MideZa.Connectors.Interfaces;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Interfaces
{
    public interface IStoreFrontConnector : IConnector
    {
    }
}
