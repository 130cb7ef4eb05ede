/*
 * Keeps one token per service name, ignoring case; adding a token for a known service replaces the
 * old one, and looking up an unknown service returns null.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Repositories
{
    using Entities;
    using Interfaces;
    using System;
    using System.Collections.Generic;

    public class TokenRepository : ITokenRepository
    {
        private readonly Dictionary<string, ServiceToken> _tokens = new Dictionary<string, ServiceToken>(StringComparer.InvariantCultureIgnoreCase);

        public virtual void Add(ServiceToken value)
        {
            _tokens[value.Service] = value;
        }

        public virtual string GetValue(string id)
        {
            ServiceToken value;
            return _tokens.TryGetValue(id, out value) ? value.Token : null;
        }
    }
}
