// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnLogonErrorEvent
    {
        public int lError;

        public IMsTscAxEvents_OnLogonErrorEvent(int lError)
        {
            this.lError = lError;
        }
    }
}
