// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }
}
