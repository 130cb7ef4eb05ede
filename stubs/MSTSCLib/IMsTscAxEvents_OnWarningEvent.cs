// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnWarningEvent
    {
        public int warningCode;

        public IMsTscAxEvents_OnWarningEvent(int warningCode)
        {
            this.warningCode = warningCode;
        }
    }
}
