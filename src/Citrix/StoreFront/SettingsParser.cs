/*
 * Turns a loose argument dictionary into a Settings object. Parse copies the arguments into a
 * case-insensitive dictionary, gets a value parser over that copy from the injected factory, and
 * reads each option by name. A fresh Settings supplies the fallback values. Flag options count by
 * key presence alone, and a fixed rename table picks the extra options passed on as
 * ConnectorParameters under new names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideZa.Connectors.Model.Base.Interfaces;
using MideZa.Connectors.Model.Citrix.StoreFront.Interfaces;

namespace MideZa.Connectors.Model.Citrix.StoreFront
{
    public class SettingsParser : ISettingsParser
    {
        private readonly ISettingsValueParserFactory _settingsValueParserFactory;

        public SettingsParser(ISettingsValueParserFactory settingsValueParserFactory)
        {
            _settingsValueParserFactory = settingsValueParserFactory;
        }

        /// <summary>
        /// Keys are the argument names to look up, case-insensitively through the copy made in
        /// Parse; values are the names the options are stored under in ConnectorParameters. Entries
        /// that map a name to itself still pass that option on.
        /// </summary>
        private static Dictionary<string, string> GetRenameMap()
        {
            return new Dictionary<string, string> {                                        
                { "audio", "audio" },                
                { "color", "colourDepth" },
                { "display", "display" },
                { "displaypercent", "displayPercent" },
                { "displayabsolute", "displayAbsolute" },
                { "keypassthrough", "transparentKeyPassthrough" },
                { "folderredirection", "specialFolderRedirection" },                
                { "cleartyperemoting", "clearTypeRemoting" },
                { "comport", "comPortMapping" },
                { "virtualcomport", "virtualComPort" },
                { "clientprinters", "clientPrinter" },
                { "desktopviewer", "showDesktopViewer" },
                { "seamlessmode", "seamlessmode" },
            };
        }

        public virtual Settings Parse(IDictionary<string, object> arguments)
        {
            // The copy makes every lookup ignore case and leaves the caller's dictionary
            // untouched; two input keys that differ only in case make this constructor throw
            // ArgumentException.
            arguments = new Dictionary<string, object>(arguments, StringComparer.InvariantCultureIgnoreCase);

            // Supplies the fallbacks: 30000 for Timeout, 80 for ProxyPort and null for every
            // string option.
            var defaultValues = new Settings();
            var settingsValueParser = _settingsValueParserFactory.Create(arguments);

            // In the Timeout line, * binds tighter than ??, so a timeout of 45 gives 45000, while
            // a missing timeout yields null and falls back to 30000. getprotocols, getresources
            // and noproxy are true whenever the key exists, whatever its value.
            // ConnectorParameters keeps only the rename-table entries present in the arguments, so
            // color=16 becomes colourDepth="16"; a null value there would throw in ToString.
            return new Settings
            {
                Timeout = settingsValueParser.GetIntegerValueFromSettings("timeout") * 1000?? defaultValues.Timeout,
                DisplayProtocols = arguments.ContainsKey("getprotocols"),
                DisplayResources = arguments.ContainsKey("getresources"),
                Protocol = settingsValueParser.GetValueFromSettings("protocol", defaultValues.Protocol),
                User = settingsValueParser.GetValueFromSettings("user", defaultValues.User),
                Password = settingsValueParser.GetValueFromSettings("password", defaultValues.Password),
                Domain = settingsValueParser.GetValueFromSettings("domain", defaultValues.Domain),
                Url = settingsValueParser.GetValueFromSettings("url", defaultValues.Url),
                Resource = settingsValueParser.GetValueFromSettings("resource", defaultValues.Resource),
                Proxy = settingsValueParser.GetValueFromSettings("proxy", defaultValues.Proxy),
                ProxyPort = settingsValueParser.GetIntegerValueFromSettings("proxyport") ?? defaultValues.ProxyPort,
                NoProxy = arguments.ContainsKey("noproxy"),
                LinuxLaunchIcaScriptPath= settingsValueParser.GetValueFromSettings("linuxicascriptpath", defaultValues.LinuxLaunchIcaScriptPath),
                LinuxIcaDownloadPath = settingsValueParser.GetValueFromSettings("linuxicadownloadpath", defaultValues.LinuxIcaDownloadPath),
                ConnectorParameters = GetRenameMap()
                    .Where(x => arguments.ContainsKey(x.Key))
                    .ToDictionary(x => x.Value, x => arguments[x.Key].ToString())
            };
        }
    }
}
