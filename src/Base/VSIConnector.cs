using System.Collections.Generic;
using MideZa.Connectors.ArgumentsParser.Interfaces;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;
using MideZa.Connectors.Services;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Model.Base
{
    /// <summary>
    /// Base of the connectors: reads the words of the command line into Arguments, checked
    /// against the connector's arguments file.
    /// </summary>
    public abstract class VSIConnector : AbstarctConnector
    {
        private readonly IParametersParser _parser;
        private readonly IConnectorInfo _infoManager;
        private readonly IArgumentsFactory _argumentsFactory;
        private IArgumentEntriesContainer _availableArguments;

        /// <summary>
        /// The end of the embedded arguments file's name, such as "RDP.RDPArguments.xml".
        /// </summary>
        protected string ArgumentsFileLocation { get; set; }

        public override IArgumentEntriesContainer AvailabeArguments =>
            _availableArguments ?? (_availableArguments = _argumentsFactory.Create(ArgumentsFileLocation));

        /// <summary>
        /// The parsed arguments, by the arguments file's names.
        /// </summary>
        protected IDictionary<string, object> Arguments { get; private set; }

        protected VSIConnector(ILogger logger, IErrorHandler errorHandler, IParametersParser parser,
            IConnectorInfo infoManager, IArgumentsFactory argumentsFactory)
            : base(logger, errorHandler)
        {
            _parser = parser;
            _infoManager = infoManager;
            _argumentsFactory = argumentsFactory;
        }

        /// <summary>
        /// Words that don't fit the arguments end the run with their error, after the accepted
        /// arguments are written out.
        /// </summary>
        protected override void OnBeforeConnect(string[] arguments)
        {
            try
            {
                Arguments = _parser.Parse(arguments, AvailabeArguments);
            }
            catch (InternalExecutionException)
            {
                _infoManager.WriteArguments(Name, AvailabeArguments);
                throw;
            }
        }
    }
}
