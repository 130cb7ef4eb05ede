/*
 * Holds the domain, server and account credentials as plain settable strings.
 */
namespace MideZa.Connectors.Model.Base
{
    public class ConnectorSettings
    {
        public string Domain { get; set; }
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
