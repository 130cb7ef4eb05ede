// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace MSTSCLib
{
    public interface IMsRdpClientTransportSettings4
    {
        uint GatewayUsageMethod { get; set; }
        uint GatewayProfileUsageMethod { get; set; }
        string GatewayHostname { get; set; }
        string GatewayDomain { get; set; }
        string GatewayUsername { get; set; }
        string GatewayPassword { get; set; }
    }
}
