// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnServiceMessageReceivedEvent
    {
        public string serviceMessage;

        public IMsTscAxEvents_OnServiceMessageReceivedEvent(string serviceMessage)
        {
            this.serviceMessage = serviceMessage;
        }
    }
}
