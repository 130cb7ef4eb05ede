/*
 * Contract for writing out a connector's name and the arguments it accepts.
 */
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.Services
{
    public interface IConnectorInfo
    {
        void WriteArguments(string connectorName, IArgumentEntriesContainer arguments);
    }
}
