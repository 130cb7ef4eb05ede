// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public int errorCode;

        public IMsTscAxEvents_OnFatalErrorEvent(int errorCode)
        {
            this.errorCode = errorCode;
        }
    }
}
