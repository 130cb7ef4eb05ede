/*
 * Contract for applying parsed RDP settings to the RDP client control wrapper.
 */
using MideZa.Connectors.Model.RDP.Helpers;

namespace MideZa.Connectors.Model.RDP.Interfaces
{
    public interface IRDPSettingsMapper
    {
        void MapSettings(RDPConnectorSettings settings, IRdpControlWrapper rdpClient);
    }
}
