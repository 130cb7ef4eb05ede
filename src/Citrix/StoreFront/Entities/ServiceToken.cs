/*
 * Pairs a token with the service it was issued for; both values are set once through the
 * constructor and cannot change.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Entities
{
    public class ServiceToken
    {
        #region Constructors

        public ServiceToken(string service, string token)
        {
            Service = service;
            Token = token;
        }

        #endregion

        #region Fields and Properties

        public string Service { get; }
        public string Token { get; }

        #endregion
    }
}
