// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace MSTSCLib
{
    /// <summary>
    /// Holds the advanced settings that are set on the control.
    /// </summary>
    public class MsRdpClientAdvancedSettings : IMsRdpClientAdvancedSettings8
    {
        public string ClearTextPassword { get; set; }
        public uint NetworkConnectionType { get; set; }
        public int PerformanceFlags { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RedirectDrives { get; set; }
        public bool RedirectDevices { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectSmartCards { get; set; }
        public bool RedirectPorts { get; set; }
    }
}
