/*
 * Property bag for one RDP connection that adds window, gateway, device-redirection and
 * performance options to the shared connector settings; RdpArgumentParser fills it and
 * RDPSettingsMapper copies it onto the RDP control.
 */
using System.Diagnostics.CodeAnalysis;
using MideZa.Connectors.Model.Base;

namespace MideZa.Connectors.Model.RDP.Helpers
{
    [ExcludeFromCodeCoverage]
    public class RDPConnectorSettings : ConnectorSettings
    {
        public bool Invisible { get; set; }
        public bool FullScreen { get; set; }
        public string LoadBalanceInfo { get; set; }

        /// <summary>
        /// Both usage-method flags come from the mere presence of the "gateway" argument and reach
        /// the control as 0 or 1.
        /// </summary>
        public bool GateWayUsageMethod { get; set; }
        public bool GateWayProfileUsageMethod { get; set; }
        public bool GatewayBypassLocalAdresses { get; set; }
        public string GateWay { get; set; }
        public string GateWayDomain { get; set; }
        public string GateWayUsername { get; set; }
        public string GateWayPassword { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public int ColorDepth { get; set; }

        public bool MapClipBoard { get; set; }
        public bool MapComports { get; set; }
        public bool MapDrives { get; set; }
        public bool MapPrinters { get; set; }
        public bool MapSmartCards { get; set; }
        public bool MapPnPDevices { get; set; }

        public int ConnectionType { get; set; }
        /// <summary>
        /// Bitmask assembled in RdpArgumentParser from the visual-effect options.
        /// </summary>
        public int PerformanceFlags { get; set; }
    }
}
