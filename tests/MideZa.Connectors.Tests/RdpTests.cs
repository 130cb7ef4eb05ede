/*
 * Checks the RDP connector in two ways: end to end through ProgramRunner, reading the sequence of
 * states from the printed log, and by mapping argument dictionaries onto an RdpControlWrapper
 * without connecting. The end-to-end cases use either a loopback TCP listener that accepts and
 * then closes one connection, or a free port with no listener, so the outcome rests on whether the
 * connection opens. The mapping cases check sizes, colour depth, gateway, network and performance
 * values, redirection and window state, including the fallbacks for values that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using MideZa.Connectors.Model.Base;
using MideZa.Connectors.Model.RDP.Helpers;
using MideZa.Connectors.Services.Errors;
using Xunit;

namespace MideZa.Connectors.Tests
{
    /// <summary>
    /// The RDP connector through the program, with the stand-in control under Xvfb; a TCP listener
    /// stands in for the RDP host.
    /// </summary>
    public class RdpTests
    {
        /// <summary>
        /// Collects the state after each arrow, in order, so a line ending "changed Connecting
        /// =&gt; Connected" adds Connected.
        /// </summary>
        private static string[] States(string output) =>
            Regex.Matches(output, "RDP connector's state changed \\w+ => (\\w+)").OfType<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void SessionEndsCleanlyWhenTheHostClosesTheConnection()
        {
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            // The host accepts one client and closes it at once; when the host drops the
            // connection this way, the run is expected to end as DisconnectedClean with exit code
            // 0.
            Task accepted = host.AcceptTcpClientAsync().ContinueWith(t => t.Result.Close());

            int code = ProgramRunner.Run(out string output, "RDP", "/server", "127.0.0.1:" + ((IPEndPoint)host.LocalEndpoint).Port,
                "/user", "jdoe", "/password", "secret", "/display", "800x600");
            host.Stop();

            Assert.Equal(0, code);
            // A completed accept shows that the connector reached the host.
            Assert.True(accepted.IsCompleted);
            Assert.Equal(new[] { "Initializing", "Connecting", "Connected", "Logging", "LaunchSuccess", "DisconnectedClean", "Disposed" }, States(output));
        }

        [Fact]
        public void RefusedConnectionEndsInLogonError()
        {
            // Nothing listens on this port, so the connection is refused and the run goes from
            // Connecting straight to DisconnectedDirty.
            int code = ProgramRunner.Run(out string output, "RDP", "/server", "127.0.0.1:" + ProgramRunner.FreePort(), "/user", "jdoe", "/invisible");

            Assert.Equal((int)ResultCode.Rdp_LogonError, code);
            Assert.Equal(new[] { "Initializing", "Connecting", "DisconnectedDirty", "Disposed" }, States(output));
        }

        private static RdpControlWrapper Map(Dictionary<string, object> arguments)
        {
            var control = new RdpControlWrapper();
            // The parser turns the raw dictionary into settings, and the mapper writes them onto a
            // fresh wrapper; nothing is connected.
            new RDPSettingsMapper().MapSettings(new RdpArgumentParser(new SettingsValueParserFactory()).ParseSettings(arguments), control);
            return control;
        }

        [Fact]
        public void SettingsAreMappedOntoTheControlAndWindow()
        {
            var control = Map(new Dictionary<string, object>
            {
                ["server"] = "rdhost", ["user"] = "jdoe", ["display"] = "800x600", ["color"] = "16bit",
                ["gateway"] = "gw.example", ["rdbypasslocal"] = "true", ["connection"] = "wan",
                ["desktopbackground"] = "true", ["animations"] = "True", ["visualstyles"] = "false", ["mapclipboard"] = "true"
            });

            Assert.Equal("MideZa RDP Connection - rdhost jdoe", control.ConnectionWindowText);
            Assert.Equal(new[] { 800, 600, 16 }, new[] { control.DesktopWidth, control.DesktopHeight, control.ColorDepth });
            // The window is 5 pixels wider and taller than the desktop, so 800x600 gives 805x605.
            Assert.Equal(new[] { 805, 605 }, new[] { control.ConnectionWindowWidth, control.ConnectionWindowHeight });
            Assert.Equal(new uint[] { 2, 1 }, new[] { control.TransportSettings4.GatewayUsageMethod, control.TransportSettings4.GatewayProfileUsageMethod });
            Assert.Equal("gw.example", control.TransportSettings4.GatewayHostname);
            Assert.Equal(5u, control.AdvancedSettings9.NetworkConnectionType);
            // With desktop background and animations on ("True" is read like "true") and visual
            // styles off, the flags are 0x000A, while the defaults in the next test give 0x000F.
            Assert.Equal(0x000A, control.AdvancedSettings9.PerformanceFlags);
            Assert.True(control.AdvancedSettings9.RedirectClipboard);
            // Drives are not named in the arguments, so they stay off.
            Assert.False(control.AdvancedSettings9.RedirectDrives);
        }

        /// <summary>
        /// Without a gateway the bypass changes nothing; unknown, short or partial values fall back to
        /// their defaults; visual options not enabled are switched off.
        /// </summary>
        [Fact]
        public void DefaultsAndFallbacks()
        {
            var control = Map(new Dictionary<string, object>
            {
                ["server"] = "rdhost", ["display"] = "wide x600", ["color"] = "manybit", ["rdbypasslocal"] = "true",
                ["connection"] = "fibre", ["fullscreen"] = true
            });

            // In "wide x600" only the width fails, so it falls back to 1024 while 600 is kept;
            // "manybit" falls back to 32.
            Assert.Equal(new[] { 1024, 600, 32 }, new[] { control.DesktopWidth, control.DesktopHeight, control.ColorDepth });
            // rdbypasslocal without a gateway leaves both gateway values at 0.
            Assert.Equal(new uint[] { 0, 0 }, new[] { control.TransportSettings4.GatewayUsageMethod, control.TransportSettings4.GatewayProfileUsageMethod });
            // The unknown connection type fibre gives 6.
            Assert.Equal(6u, control.AdvancedSettings9.NetworkConnectionType);
            Assert.Equal(0x000F, control.AdvancedSettings9.PerformanceFlags);
            // fullscreen passed as a boolean true maximizes the window and removes its border.
            Assert.Equal(FormWindowState.Maximized, control.Window.WindowState);
            Assert.Equal(FormBorderStyle.None, control.Window.FormBorderStyle);

            // A display with one part sets only the width, so the height keeps 768, and a bare 24
            // for colour still ends as 32.
            var bare = Map(new Dictionary<string, object> { ["display"] = "1280", ["color"] = "24" });
            Assert.Equal(new[] { 1280, 768, 32 }, new[] { bare.DesktopWidth, bare.DesktopHeight, bare.ColorDepth });
        }
    }
}
