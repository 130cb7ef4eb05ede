/*
 * Connects to a StoreFront store and launches a named published resource. The run parses settings,
 * initialises the API, sets the proxy and fetches the resource list. It then either lists the
 * titles or finds the resource, fetches its ICA content, launches it and waits on the started
 * process. The API's authentication events drive the connector state while resources are fetched.
 * The handlers are attached in the constructor and removed in Dispose.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront
{
    using Interfaces;
    using Entities;
    using Base;
    using ArgumentsParser.Interfaces;
    using MideZa.Connectors.ArgumentsParser;
    using MideZa.Connectors.Interfaces;
    using Helpers;
    using Repositories;
    using Repositories.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using OS.Factory;
    using OS;
    using Services;
    using Services.Errors;
    using Services.Logging.Interfaces;
    using Services.ProcessMonitoring;

    public class StoreFrontConnector : VSIConnector, IStoreFrontConnector
    {
        public const string NAME = "StoreFront";
        public override string Name => NAME;

        private readonly ISettingsParser _settingsParser;
        private readonly IStoreFrontApi _storeFrontApi;
        private readonly IProcessChecker _processChecker;

        public StoreFrontConnector(ILogger logger,
            IErrorHandler errorHandler,
            IParametersParser parser,
            ISettingsParser settingsParser,
            IStoreFrontApi storeFrontApi,
            IConnectorInfo infoManager,
            IProcessChecker processChecker, 
            IArgumentsFactory argumentsFactory)
        
            : base(logger, errorHandler, parser, infoManager, argumentsFactory)
        {
            _settingsParser = settingsParser;
            _storeFrontApi = storeFrontApi;
            _processChecker = processChecker;

            // Attached before any request is made, so state changes during authentication are seen
            // from the first call.
            Subscribe(_storeFrontApi);
            ArgumentsFileLocation = "Citrix.StoreFront.SFArguments.xml";
        }

        private void Subscribe(IStoreFrontApi storeFrontApi)
        {
            storeFrontApi.Authenticating += AuthenticatingHandler;
            storeFrontApi.Authenticated += AuthenticatedHandler;
        }

        private void Unsubscribe(IStoreFrontApi storeFrontApi)
        {
            if (storeFrontApi != null)
            {
                storeFrontApi.Authenticating -= AuthenticatingHandler;
                storeFrontApi.Authenticated -= AuthenticatedHandler;
            }
        }

        protected override ResultCode ConnectAction()
        {
            Settings settings = _settingsParser.Parse(Arguments);

            string resource = settings.Resource;
            if (string.IsNullOrEmpty(resource))
            {
                Logger.Log("Missing argument to launch published resource\r\nDefine the /resource argument to define the resource to be launched.");
                // Fails before any network work when no resource name is given.
                return ThrowError(ResultCode.MissingArgument, "resource");
            }

            _storeFrontApi.Initialize(settings);

            // Both states are set in turn, so anything observing State sees Initializing before
            // Connecting.
            State = ConnectorState.Initializing;
            State = ConnectorState.Connecting;

            // Must run before GetResources, because it replaces the process-wide default proxy
            // used by later requests.
            SetProxy(settings);

            List<AvailableResource> availableResources;
            try
            {
                availableResources = _storeFrontApi.GetResources(settings.Url);
            }
            catch (ApplicationExitException)
            {
                State = ConnectorState.Completed;
                return ResultCode.Success;
            }

            // A null or empty list is reported as an error before either listing or lookup.
            if ((availableResources == null) || (availableResources.Count == 0))
            {
                return ThrowError(ResultCode.ListIsEmpty, "list of available resources");
            }

            // Display mode only logs each StorewebTitle, showing "<null>" for missing ones, and
            // launches nothing.
            if (settings.DisplayResources)
            {
                State = ConnectorState.Publishing;

                Logger.Log("Available resources:\r\n");
                availableResources.ForEach(r => Logger.Log(r.StorewebTitle ?? "<null>"));
                Logger.Log("Available recources have been displayed");

                State = ConnectorState.Completed;

                return ResultCode.Success;
            }

            // Only the first match is used when several resources share a name.
            string icaAddress = FindResource(availableResources, resource).Select(r => r.ICAAddress)
                .FirstOrDefault();

            if (icaAddress == null)
            {
                return ThrowError(ResultCode.ItemNotFoundInAList, $"resource with name '{resource}'", "the list of all resources");
            }

            string icaContent = _storeFrontApi.GetICAContent(icaAddress, settings.Url);
            if (icaContent == null)
            {
                return ThrowError(ResultCode.ListIsEmpty, $"ICA content by {icaAddress}");
            }

            _storeFrontApi.LaunchICA(icaContent);

            State = ConnectorState.Publishing;

            // Blocks until the process check finishes or the configured timeout applies, before
            // reporting completion.
            _processChecker.GetProcessStatus(settings.Timeout);

            Logger.Log("Done!");
            State = ConnectorState.Completed;
            return ResultCode.Success;
        }

        /// <summary>
        /// Tries matches from strictest to loosest and returns the first non-empty set: exact
        /// StorewebTitle, then exact Title, then each ignoring case, then an ID ending with the
        /// name, first case-sensitive and then ignoring case. For example, "notepad" matches a
        /// Title of "Notepad" only when no resource matches exactly.
        /// </summary>
        private static IEnumerable<AvailableResource> FindResource(List<AvailableResource> resources, string resource)
        {
            var results = resources.Where(r => r.StorewebTitle == resource);
            if (results.Any()) 
                return results;

            results = resources.Where(r => r.Title == resource);
            if (results.Any()) 
                return results;

            results = resources.Where(r => string.Equals(r.StorewebTitle, resource, StringComparison.CurrentCultureIgnoreCase));
            if (results.Any()) 
                return results;

            results = resources.Where(r => string.Equals(r.Title, resource, StringComparison.CurrentCultureIgnoreCase));
            if (results.Any()) 
                return results;

            // Resources with a null ID never match.
            results = resources.Where(r => r.ID?.EndsWith(resource) ?? false);
            if (results.Any()) 
                return results;

            results = resources.Where(r => r.ID?.EndsWith(resource, StringComparison.CurrentCultureIgnoreCase) ?? false);
            if (results.Any()) 
                return results;

            // An empty result makes the caller report the resource as not found.
            return new AvailableResource[0];
        }

        private void AuthenticatingHandler()
        {
            State = ConnectorState.Authenticating;
        }

        /// <summary>
        /// Moves to Authenticated only from Authenticating, so a late event can't overwrite a later
        /// state such as Publishing.
        /// </summary>
        private void AuthenticatedHandler()
        {
            if (State == ConnectorState.Authenticating)
            {
                State = ConnectorState.Authenticated;
            }
        }

        /// <summary>
        /// NoProxy takes priority and installs an empty proxy, meaning direct connections. With
        /// neither setting, the existing default proxy is kept.
        /// </summary>
        private static void SetProxy(Settings settings)
        {
            if (settings.NoProxy)
            {
                WebRequest.DefaultWebProxy = new WebProxy();
            }
            else if (settings.Proxy != null)
            {
                WebRequest.DefaultWebProxy = new WebProxy(settings.Proxy, settings.ProxyPort);
            }
        }

        /// <summary>
        /// Detaches the event handlers so the API no longer holds a reference back to this
        /// connector.
        /// </summary>
        public override void Dispose()
        {
            Unsubscribe(_storeFrontApi);
            base.Dispose();
        }
    }
}
