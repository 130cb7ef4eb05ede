/*
 * Prints a connector's usage through the logger: a heading line, then one line for each accepted
 * argument in the container's order.
 */
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Services
{
    /// <summary>
    /// Writes a connector's name and the arguments it accepts, with their descriptions.
    /// </summary>
    public class ConnectorInfo : IConnectorInfo
    {
        private readonly ILogger _logger;

        public ConnectorInfo(ILogger logger)
        {
            _logger = logger;
        }

        public void WriteArguments(string connectorName, IArgumentEntriesContainer arguments)
        {
            _logger.Log($"Arguments of the {connectorName} connector:");
            foreach (var argument in arguments)
            {
                // A switch is shown as "/name" and any other argument as "/name <value>", which is
                // the form ParametersParser accepts.
                string usage = argument.IsSwitch ? "/" + argument.Name : $"/{argument.Name} <value>";
                // The usage column is left-aligned and padded to 32 characters; a longer usage
                // pushes the description to the right.
                _logger.Log($"  {usage,-32} {argument.Description}");
            }
        }
    }
}
