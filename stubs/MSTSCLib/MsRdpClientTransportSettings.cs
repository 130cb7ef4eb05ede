// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace MSTSCLib
{
    /// <summary>
    /// Holds the gateway settings that are set on the control.
    /// </summary>
    public class MsRdpClientTransportSettings : IMsRdpClientTransportSettings4
    {
        public uint GatewayUsageMethod { get; set; }
        public uint GatewayProfileUsageMethod { get; set; }
        public string GatewayHostname { get; set; }
        public string GatewayDomain { get; set; }
        public string GatewayUsername { get; set; }
        public string GatewayPassword { get; set; }
    }
}
