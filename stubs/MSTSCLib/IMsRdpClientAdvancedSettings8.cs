// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace MSTSCLib
{
    public interface IMsRdpClientAdvancedSettings8
    {
        string ClearTextPassword { set; }
        uint NetworkConnectionType { get; set; }
        int PerformanceFlags { get; set; }
        bool EnableCredSspSupport { get; set; }
        bool RedirectClipboard { get; set; }
        bool RedirectDrives { get; set; }
        bool RedirectDevices { get; set; }
        bool RedirectPrinters { get; set; }
        bool RedirectSmartCards { get; set; }
        bool RedirectPorts { get; set; }
    }
}
