/*
 * Carries the realm, token template, location and service-root hint read from an authentication
 * header.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Entities
{
    public class AuthHeader
    {
        #region Fields and Properties

        public string Realm { get; set; }

        public string ReqTokenTemplate { get; set; }

        public string Location { get; set; }

        public string ServiceRootHint { get; set; }

        #endregion
    }
}
