/*
 * Contract for the platform-dependent steps: reading protocols from a web response and building
 * the start info that launches an ICA file.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace MideZa.Connectors.Model.Citrix.StoreFront.OS
{
    public interface ISpecificOS
    {
        Dictionary<string, string> GetProtocols(Settings settings, WebResponse response);
        ProcessStartInfo GetProcessStartInfo(Settings settings, string icaFile, string icaContent);
    }
}
