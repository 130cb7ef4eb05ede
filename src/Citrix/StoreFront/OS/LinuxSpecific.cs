/*
 * Linux behaviour for launching an ICA file and finding the authentication address. The ICA
 * content is saved to the configured folder, or to the user's Downloads folder if none is set. A
 * shell script, either configured or a default in Downloads, is then set up to run with the ICA
 * file name as its argument. Protocols are not read from the server response: the one protocol
 * named in settings is mapped to a fixed path under the store's parent URL.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS
{
    using Services.Errors;
    using Services.Logging.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;

    public class LinuxSpecific : SpecificOSBase, ISpecificOS
    {
        /// <summary>
        /// Built once per instance; maps protocol names, ignoring case, to paths relative to the
        /// shortened store URL.
        /// </summary>
        private readonly IDictionary<string, string> _protocolDictionary;

        public LinuxSpecific(IErrorHandler errorHandler, ILogger logger)

            : base(errorHandler, logger)
        {
            _protocolDictionary = GetProtocolsMap();
        }

        private static IDictionary<string, string> GetProtocolsMap()
        {
            return new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"ExplicitForms", "Authentication/ExplicitForms/Start"},
                {"CitrixFederation", "Authentication/CitrixFederation/Authenticate"},
                {"Certificate", "Authentication/Certificate/Authenticate"},
                {"HTTPBasic", "Authentication/HttpBasic/Authenticate"},
                {"IntegratedWindows", "Authentication/Integrated/Authenticate"}
            };
        }

        public virtual ProcessStartInfo GetProcessStartInfo(Settings settings, string icaFile, string icaContent)
        {
            var startInfo = new ProcessStartInfo();

            Logger.Log("This is a Linux system, adapting launch behaviour..");
            // Used both as the fallback save folder and as the location of the default launch
            // script.
            string defaultDownloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

            SaveICAFile(icaFile, icaContent, settings.LinuxIcaDownloadPath, defaultDownloadPath);

            var icaScriptFile = settings.LinuxLaunchIcaScriptPath;

            if (string.IsNullOrEmpty(icaScriptFile))
            {
                icaScriptFile = Path.Combine(defaultDownloadPath, @"LaunchIcaScript.sh");
            }
            else
            {
                // Surrounding single or double quotes are stripped, so a quoted path from the
                // command line still resolves.
                icaScriptFile = icaScriptFile.TrimStart('"', '\'').TrimEnd('"', '\'');
            }

            startInfo.FileName = icaScriptFile;
            startInfo.Arguments = icaFile;

            return startInfo;
        }


        private string FindUrlByProtocol(string protocol)
        {
            string url;
            if (_protocolDictionary.TryGetValue(protocol, out url))
            {
                return url;
            }

            Logger.Log("Error: Unknown protocol parameter specified.");
            // An unknown name is logged and reported as an invalid-value error rather than
            // producing a partial URL.
            throw ErrorHandler.ThrowError(ResultCode.InvalidValue, protocol, "protocol's name");
        }

        public virtual Dictionary<string, string> GetProtocols(Settings settings, WebResponse response)
        {
            string masterUrl = GetShortenedUrl(settings.Url);

            string protocol = settings.Protocol;
            if (string.IsNullOrEmpty(protocol))
            {
                Logger.Log("Error: When running under linux, protocol parameter must be supplied when running this connector");
                throw ErrorHandler.ThrowError(ResultCode.MissingArgument, "protocol");
            }

            // For protocol "certificate" and a store URL ending ".../Citrix/Store/", this gives
            // ".../Citrix/Authentication/Certificate/Authenticate".
            string url = masterUrl + FindUrlByProtocol(protocol);

            Logger.Log("Protocol type: \'" +protocol + "\', address: \'" + url + "\'");
            return new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) { {protocol, url} };
        }

        /// <summary>
        /// Drops the last path segment and always ends with '/': ".../Citrix/Store/" becomes
        /// ".../Citrix/". If the last dot comes after the last slash, as in a bare host "x.y",
        /// nothing is cut.
        /// </summary>
        private static string GetShortenedUrl(string url)
        {
            string masterUrl = url.TrimEnd('/');

            int i = masterUrl.LastIndexOf('/');
            int k = masterUrl.LastIndexOf('.');
            if ((i >= 0) && (i > k))
            {
                masterUrl = masterUrl.Substring(0, i);
            }

            return masterUrl + @"/";
        }
    }
}
