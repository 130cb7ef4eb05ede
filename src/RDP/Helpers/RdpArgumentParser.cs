/*
 * Reads RDP command arguments into an RDPConnectorSettings object. ParseSettings gets a value
 * parser from the injected factory and copies string options straight across. Some options are
 * treated as present-or-absent flags. Sizes, colour depth, connection type and a performance
 * bitmask are derived from their text forms. Key-presence checks use the dictionary exactly as
 * passed in, so its own comparer decides how case is handled.
 */
using System.Collections.Generic;
using MideZa.Connectors.Model.Base.Interfaces;
using MideZa.Connectors.Model.RDP.Interfaces;

namespace MideZa.Connectors.Model.RDP.Helpers
{
    public class RdpArgumentParser : IRdpArgumentParser
    {
        private readonly ISettingsValueParserFactory _parserFactory;

        public RdpArgumentParser(ISettingsValueParserFactory parserFactory)
        {
            _parserFactory = parserFactory;
        }

        public RDPConnectorSettings ParseSettings(IDictionary<string, object> arguments)
        {
            var connectorSettings = new RDPConnectorSettings();
            var parser = _parserFactory.Create(arguments);

            connectorSettings.Username = parser.GetValueFromSettings("user");
            connectorSettings.Server = parser.GetValueFromSettings("server");
            connectorSettings.Domain = parser.GetValueFromSettings("domain");
            connectorSettings.Password = parser.GetValueFromSettings("password");
            // These flags depend only on whether the key exists; any value, even "false", turns
            // them on.
            connectorSettings.FullScreen = arguments.ContainsKey("fullscreen");
            connectorSettings.Invisible = arguments.ContainsKey("invisible");
            connectorSettings.LoadBalanceInfo = parser.GetValueFromSettings("loadbalanceinfo");
            // Both gateway usage methods follow the presence of "gateway", whose value is also
            // read below as the gateway host name.
            connectorSettings.GateWayUsageMethod = arguments.ContainsKey("gateway");
            connectorSettings.GateWayProfileUsageMethod = arguments.ContainsKey("gateway");
            connectorSettings.GatewayBypassLocalAdresses = parser.GetBoolValueFromString("rdbypasslocal");
            connectorSettings.GateWay = parser.GetValueFromSettings("gateway");
            connectorSettings.GateWayDomain = parser.GetValueFromSettings("gatewaydomain");
            connectorSettings.GateWayUsername = parser.GetValueFromSettings("gatewayusername");
            connectorSettings.GateWayPassword = parser.GetValueFromSettings("gatewaypassword");
            // 1024x768 applies unless a display argument overrides it.
            connectorSettings.Height = 768;
            connectorSettings.Width = 1024;

            // The display option is read as width x height; for example, "1280x720" gives Width
            // 1280 and Height 720. A part that is missing or fails to parse keeps its default.
            if (arguments.ContainsKey("display"))
            {
                var dimensions = parser.GetValueFromSettings("display").Split('x');
                int parsedHeight;
                // Height is read only when the split yields at least two parts, so "1280" alone
                // changes only the width.
                connectorSettings.Height = dimensions.Length > 1 && int.TryParse(dimensions[1], out parsedHeight) ? parsedHeight : connectorSettings.Height;
                int parsedWidth;
                connectorSettings.Width = int.TryParse(dimensions[0], out parsedWidth) ? parsedWidth : connectorSettings.Width;
            }

            if (arguments.ContainsKey("color"))
            {
                // The last three characters are stripped before parsing, so "24bit" gives 24; a
                // value shorter than three characters or a non-numeric result falls back to 32.
                var color = parser.GetValueFromSettings("color");
                int parsedColor;
                // Another example: "bit" leaves an empty string, which fails to parse and gives
                // 32.
                connectorSettings.ColorDepth = color.Length >= 3 && int.TryParse(color.Remove(color.Length - 3), out parsedColor) ? parsedColor : 32;
            }

            // Unlike the presence flags above, the six redirection options are read from their
            // values through GetBoolValueFromString.
            connectorSettings.MapClipBoard = parser.GetBoolValueFromString("mapclipboard");
            connectorSettings.MapComports = parser.GetBoolValueFromString("mapcomports");
            connectorSettings.MapDrives = parser.GetBoolValueFromString("mapdrives");
            connectorSettings.MapPrinters = parser.GetBoolValueFromString("mapprinters");
            connectorSettings.MapSmartCards = parser.GetBoolValueFromString("mapsmartcards");
            connectorSettings.MapPnPDevices = parser.GetBoolValueFromString("mappnpdevices");

            // Missing, unknown or differently-cased connection names all map to 6, the same as
            // "lan".
            connectorSettings.ConnectionType = GetConnectionTypeInteger(parser.GetValueFromSettings("connection"));
            // Font smoothing and desktop composition OR in their enable bits when enabled; the other
            // options OR in their disable bits when not enabled. For example, only desktopbackground
            // and animations enabled gives 0x0002 | 0x0008 = 0x000A.
            var performanceFlags = 0;
            // Reference points: every option disabled gives 0x000F, and every option enabled gives
            // 0x0180.
            performanceFlags = parser.GetBoolValueFromString("desktopbackground") ? performanceFlags : performanceFlags | 0x0001;
            performanceFlags = parser.GetBoolValueFromString("fontsmoothing") ? performanceFlags | 0x0080 : performanceFlags;
            performanceFlags = parser.GetBoolValueFromString("desktopcomposition") ? performanceFlags | 0x0100 : performanceFlags;
            performanceFlags = parser.GetBoolValueFromString("showdraggingcontent") ? performanceFlags : performanceFlags | 0x0002;
            performanceFlags = parser.GetBoolValueFromString("animations") ? performanceFlags : performanceFlags | 0x0004;
            connectorSettings.PerformanceFlags = parser.GetBoolValueFromString("visualstyles") ? performanceFlags : performanceFlags | 0x0008;

            return connectorSettings;
        }

        /// <summary>
        /// The switch compares exactly and case-sensitively; a null value also falls to the
        /// default.
        /// </summary>
        private static int GetConnectionTypeInteger(string value)
        {
            switch (value)
            {
                case "modem": return 1;
                case "low": return 2;
                case "satellite": return 3;
                case "high": return 4;
                case "wan": return 5;
                case "lan": return 6;
                default: return 6;
            }
        }
    }
}
