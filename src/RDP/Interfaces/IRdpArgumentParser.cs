/*
 * Contract for turning parsed arguments into RDPConnectorSettings for the RDP connector.
 */
using System.Collections.Generic;
using MideZa.Connectors.Model.RDP.Helpers;

namespace MideZa.Connectors.Model.RDP.Interfaces
{
    public interface IRdpArgumentParser
    {
        RDPConnectorSettings ParseSettings(IDictionary<string, object> arguments);
    }
}
