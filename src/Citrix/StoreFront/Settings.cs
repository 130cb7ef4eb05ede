/*
 * Holds the options for one connection, filled in by SettingsParser from command arguments; the
 * property initialisers and constructor supply the fallbacks used when an argument is absent.
 */
using System.Collections.Generic;

namespace MideZa.Connectors.Model.Citrix.StoreFront
{
    public class Settings
    {
        public bool DisplayProtocols { get; set; }
        public bool DisplayResources { get; set; }
        public bool NoProxy { get; set; }
        public string Protocol { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Url { get; set; }
        public string Resource { get; set; }
        public string Proxy { get; set; }
        /// <summary>
        /// Milliseconds; the parser converts a seconds argument into this unit, so 30000 means
        /// thirty seconds.
        /// </summary>
        public int Timeout { get; set; } = 30000;
        public int ProxyPort { get; set; } = 80;

        public string LinuxLaunchIcaScriptPath { get; set; }
        public string LinuxIcaDownloadPath { get; set; }

        public Dictionary<string, string> ConnectorParameters { get; set; }

        public Settings()
        {
            // Starts empty rather than null, so a Settings built without the parser can be read
            // without a null check.
            this.ConnectorParameters = new Dictionary<string, string>();
        }
    }
}
