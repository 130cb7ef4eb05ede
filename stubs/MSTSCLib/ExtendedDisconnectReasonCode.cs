// Stand-in for the Windows RDP client control's interop (MSTSCLib/AxMSTSCLib), which exists only on Windows.

namespace MSTSCLib
{
    /// <summary>
    /// The extended disconnect reasons that the stand-in gives, with the real library's values.
    /// </summary>
    public enum ExtendedDisconnectReasonCode
    {
        exDiscReasonNoInfo = 0,
        exDiscReasonRpcInitiatedDisconnectByUser = 11,
        exDiscReasonLogoffByUser = 12
    }
}
