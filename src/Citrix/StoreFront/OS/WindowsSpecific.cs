/*
 * Windows behaviour for launching and protocol discovery. The ICA content is saved under TEMP, or
 * the current directory if TEMP is unset, and the saved file itself becomes the process to start.
 * Unlike the Linux path, the protocol list is read from the server's response body and parsed.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS
{
    using Helpers.Interfaces;
    using Services.Errors;
    using Services.Logging.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;

    public class WindowsSpecific : SpecificOSBase, ISpecificOS
    {
        private readonly IWebHelper _webHelper;
        private readonly IDataParser _dataParser;

        public WindowsSpecific(IErrorHandler errorHandler, ILogger logger, IWebHelper webHelper, IDataParser dataParser)
            : base(errorHandler, logger)
        {
            _webHelper = webHelper;
            _dataParser = dataParser;
        }

        public virtual ProcessStartInfo GetProcessStartInfo(Settings settings, string icaFile, string icaContent)
        {
            var startInfo = new ProcessStartInfo();

            // use '%TEMP%' as a first prioroty for saving 'ICA' file on Windows systems
            string path = Environment.GetEnvironmentVariable("TEMP");

            // TEMP comes first; the current directory is used only when TEMP is null or empty.
            string icaFilePath = SaveICAFile(icaFile, icaContent, path, Directory.GetCurrentDirectory());

            // No program or arguments are set; the saved .ica file itself is what gets started.
            startInfo.FileName = icaFilePath;

            return startInfo;
        }
        
        public virtual Dictionary<string, string> GetProtocols(Settings settings, WebResponse response)
        {
            Logger.Log("Reading protocols data...");
            // Reads the whole response body as XML before handing it to the parser, which builds
            // the name-to-URL map.
            string xml = _webHelper.ReadDataFromStream(response);
            Logger.Log("Parsing protocols data...");
            return _dataParser.ParseProtocols(xml);
        }
    }
}
