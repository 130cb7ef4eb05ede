/*
 * Entry point that picks a connector by the first command-line word, runs it with the remaining
 * words and turns its Result into the process exit code. When no word is given or the name is
 * unknown, Run writes a usage line and returns 1. Otherwise CreateConnector builds the connector's
 * object graph by hand, with one logger, error handler, parameters parser, connector info and
 * arguments factory shared within it. Run then calls Connect, prints the result and disposes the
 * connector.
 */
using System;
using System.IO;
using System.Linq;
using MideZa.Connectors.ArgumentsParser;
using MideZa.Connectors.Interfaces;
using MideZa.Connectors.Model.Base;
using MideZa.Connectors.Model.Citrix.StoreFront;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers;
using MideZa.Connectors.Model.Citrix.StoreFront.OS;
using MideZa.Connectors.Model.Citrix.StoreFront.OS.Factory;
using MideZa.Connectors.Model.Citrix.StoreFront.Repositories;
using MideZa.Connectors.Model.RDP;
using MideZa.Connectors.Model.RDP.Helpers;
using MideZa.Connectors.Services;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Logging;
using MideZa.Connectors.Services.Logging.Interfaces;
using MideZa.Connectors.Services.ProcessMonitoring;

namespace MideZa.Connectors.Model
{
    /// <summary>
    /// The start: MideZa.Connectors.exe &lt;RDP|StoreFront&gt; /argument value ...
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// STAThread gives the main thread a single-threaded COM apartment, which Windows Forms
        /// controls such as the RDP connection window expect.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Run takes the writer as a parameter, so the same path can write to any TextWriter.
            return Run(args, Console.Out);
        }

        /// <summary>
        /// Runs the named connector with the rest of the words and returns its result code's
        /// number.
        /// </summary>
        public static int Run(string[] args, TextWriter output)
        {
            // The logger wraps the same writer as the usage and result lines, so log lines and the
            // final result appear interleaved in one stream.
            IConnector connector = args.Length > 0 ? CreateConnector(args[0], new Logger(output)) : null;
            if (connector == null)
            {
                // The usage text is built from the connectors' NAME constants, so it follows their
                // values.
                output.WriteLine($"Usage: MideZa.Connectors.exe <{RDPConnector.NAME}|{StoreFrontConnector.NAME}> /argument value ...");
                // No Result exists on this path; note that 1 is also the number of
                // ResultCode.ConnectionCancelled.
                return 1;
            }

            // The using block disposes the connector whether Connect returns or throws.
            using (connector)
            {
                // The connector name is dropped: for the words {name, "/a", "b"}, Connect receives
                // {"/a", "b"}.
                Result result = connector.Connect(args.Skip(1).ToArray());
                // A Result of Success with no message prints "Result: Success (0)"; a message is
                // appended after a colon.
                output.WriteLine($"Result: {result.Code} ({(int)result.Code}){(result.Message == null ? "" : ": " + result.Message)}");
                // The enum's number becomes the exit code, so 0 means success.
                return (int)result.Code;
            }
        }

        /// <summary>
        /// Builds only the connector that is named, in any case, or null for an unknown name.
        /// </summary>
        private static IConnector CreateConnector(string name, ILogger logger)
        {
            // These services are created on every call, even for an unknown name, and are passed
            // to whichever connector is built.
            var errorHandler = new ErrorHandler(logger);
            var parametersParser = new ParametersParser(errorHandler);
            var connectorInfo = new ConnectorInfo(logger);
            var argumentsFactory = new ArgumentsFactory();
            var valueParserFactory = new SettingsValueParserFactory();

            // Case is ignored, so any casing of RDPConnector.NAME selects the RDP connector.
            if (string.Equals(name, RDPConnector.NAME, StringComparison.OrdinalIgnoreCase))
            {
                return new RDPConnector(logger, errorHandler, parametersParser, connectorInfo, new RdpControlWrapper(),
                    new RdpArgumentParser(valueParserFactory), new RDPSettingsMapper(), argumentsFactory);
            }

            if (string.Equals(name, StoreFrontConnector.NAME, StringComparison.OrdinalIgnoreCase))
            {
                // One web helper and one data parser are shared by the Windows-specific code and
                // the StoreFront API.
                var webHelper = new WebHelper(errorHandler, logger, new WebRequestHelper());
                var dataParser = new DataParser(errorHandler, logger);
                // Both platform implementations are built up front and handed to the factory,
                // whose Create takes a SupportedOS value.
                var specificOSFactory = new SpecificOSFactory(new LinuxSpecific(errorHandler, logger),
                    new WindowsSpecific(errorHandler, logger, webHelper, dataParser));
                var storeFrontApi = new StoreFrontApi(errorHandler, logger, specificOSFactory, webHelper,
                    new TokenRepository(), new ServiceRepository(logger), dataParser, new Serializer(errorHandler));

                // The process checker is given wfica32 and wfica, and reports success as soon as
                // either is running.
                return new StoreFrontConnector(logger, errorHandler, parametersParser, new SettingsParser(valueParserFactory),
                    storeFrontApi, connectorInfo, new ProcessChecker(logger, "wfica32", "wfica"), argumentsFactory);
            }

            // An unknown name yields null, which Run answers with the usage line and exit code 1.
            return null;
        }
    }
}
