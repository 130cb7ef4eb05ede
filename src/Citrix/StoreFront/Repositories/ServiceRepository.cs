/*
 * Remembers authentication headers by service address, ignoring case, so a realm can later be
 * looked up for a URL. Each header is stored under its service-root hint. If the response came
 * from a different address that still matches the request, the header is also stored under that
 * final absolute URI. A later header for the same key replaces the earlier one.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Repositories
{
    using Entities;
    using Interfaces;
    using Services.Logging.Interfaces;
    using System;
    using System.Collections.Generic;

    public class ServiceRepository : IServiceRepository
    {
        private readonly Dictionary<string, AuthHeader> _services = new Dictionary<string, AuthHeader>(StringComparer.InvariantCultureIgnoreCase);
        private readonly ILogger _logger;

        public ServiceRepository(ILogger logger)
        {
            _logger = logger;
        }

        public virtual void Add(AuthHeader header, Uri responseUri)
        {
            string requestUri = header.ServiceRootHint;
            SaveService(header, requestUri);

            string responseAbsolutePath = responseUri.AbsolutePath;
            string responseAbsoluteUri = responseUri.AbsoluteUri;

            // A match holds when the hint ends with the response path, e.g. hint
            // ".../Citrix/Store/auth" with path "/Citrix/Store/auth", or when the response URI
            // starts with the hint.
            bool isAbsoluteRedirect = (requestUri.EndsWith(responseAbsolutePath, StringComparison.InvariantCultureIgnoreCase) ||
                responseAbsoluteUri.StartsWith(requestUri, StringComparison.InvariantCultureIgnoreCase));

            // Stores the second key only when it differs from the hint, so a direct response isn't
            // saved twice.
            if (isAbsoluteRedirect && !string.Equals(requestUri, responseAbsoluteUri, StringComparison.InvariantCultureIgnoreCase))
            {
                SaveService(header, responseAbsoluteUri);
            }
        }

        private void SaveService(AuthHeader header, string id)
        {
            _services[id] = header;
            _logger.Log($"Saved authentication data for '{id}'");
        }

        public virtual string GetValue(string id)
        {
            AuthHeader value;
            // Returns the stored realm, or null for an unknown address.
            return _services.TryGetValue(id, out value) ? value.Realm : null;
        }
    }
}
