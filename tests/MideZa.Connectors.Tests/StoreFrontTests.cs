/*
 * Runs the connector's StoreFront command end to end against a local server that serves store.xml
 * on a free port, and checks exit codes, console output and the saved ICA file. xUnit builds a new
 * instance for each test case. So every test gets its own started server and a fresh, not yet
 * created temporary download folder, and Dispose removes both afterwards. Most tests go through
 * Run, which puts the URL, download path, launch script and timeout before the test's own words.
 * The defaults test instead starts the program as a separate mono process so it can change HOME.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MideZa.Connectors.Services.Errors;
using StoreFrontServer;
using Xunit;

namespace MideZa.Connectors.Tests
{
    /// <summary>
    /// The StoreFront connector through the program, against the stand-in server on a free port.
    /// </summary>
    public class StoreFrontTests : IDisposable
    {
        /// <summary>
        /// Started in the constructor and disposed in Dispose, so it lives exactly as long as one
        /// test case.
        /// </summary>
        private readonly Server _server;
        /// <summary>
        /// Only the path is made here; the folder exists only if the program or a test creates it,
        /// which the failure and listing tests rely on.
        /// </summary>
        private readonly string _downloads = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public StoreFrontTests()
        {
            _server = new Server(ProgramRunner.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            _server.Start();
            // Set on the test process, so child processes inherit it; the defaults test removes it
            // from its child's environment.
            Environment.SetEnvironmentVariable("ICA_DOWNLOAD_PATH", _downloads);
        }

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_downloads))
            {
                Directory.Delete(_downloads, true);
            }
        }

        /// <summary>
        /// The fixed words come first and the test's words are appended, so a test can add options
        /// but not drop these; the exit code is returned and console text comes back through
        /// output.
        /// </summary>
        private int Run(out string output, params string[] words)
        {
            return ProgramRunner.Run(out output, new[]
            {
                "StoreFront", "/url", _server.StoreUrl, "/linuxicadownloadpath", _downloads,
                "/linuxicascriptpath", ProgramRunner.RepositoryFile("stubs/LaunchIcaScript.sh"), "/timeout", "10"
            }.Concat(words).ToArray());
        }

        /// <summary>
        /// Single throws on zero or several matches, so this also checks that exactly one .ica file
        /// was saved.
        /// </summary>
        private string SavedIcaFile() => File.ReadAllText(Directory.GetFiles(_downloads, "*.ica").Single());

        [Fact]
        public void LaunchSavesAndStartsTheResourcesIcaFile()
        {
            int code = Run(out string output, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP",
                "/protocol", "ExplicitForms", "/resource", "Notepad", "/seamlessmode", "false", "/displayabsolute", "1280x720");

            Assert.Equal(0, code);
            string ica = SavedIcaFile();
            // Matching these lines as one CRLF-delimited block checks both their order and that
            // nothing comes between them.
            Assert.Contains("\r\nAddress=vda01.corp.example:1494\r\nConnectionBar=1\r\nInitialProgram=#Notepad\r\n", ica);
            Assert.Contains("\r\ndisplayAbsolute=1280x720\r\n", ica);
            Assert.Contains("Process 'wfica' is running", output);
            Assert.Contains("Authenticating => Authenticated", output);
            Assert.Contains("Publishing => Completed", output);
        }

        /// <summary>
        /// With no download folder or launch script given, both are in the user's Downloads folder. The
        /// program runs on its own, so that the home folder can be set for it.
        /// </summary>
        [Fact]
        public void LaunchDefaultsToTheUsersDownloadsFolder()
        {
            string downloads = Path.Combine(_downloads, "Downloads");
            Directory.CreateDirectory(downloads);
            // Links the launch script and wfica into the Downloads folder, where the program looks
            // when no paths are given; waiting ensures the links exist before the program starts.
            Process.Start("ln", $"-s \"{ProgramRunner.RepositoryFile("stubs/LaunchIcaScript.sh")}\" \"{ProgramRunner.RepositoryFile("stubs/wfica")}\" \"{downloads}\"").WaitForExit();
            // A separate process is needed because HOME can be set only for a child; with HOME set
            // to the temporary folder, the user's Downloads folder becomes the one created above.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MideZa.Connectors.exe")}\" StoreFront /url {_server.StoreUrl} /protocol ExplicitForms " +
                "/user jdoe /password Passw0rd /domain CORP /resource Notepad /timeout 10") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = _downloads;
            // Without this, the inherited download path would override the default being tested.
            start.EnvironmentVariables.Remove("ICA_DOWNLOAD_PATH");

            using (var program = Process.Start(start))
            {
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
            }
            Assert.Single(Directory.GetFiles(downloads, "*.ica"));
        }

        [Fact]
        public void GetResourcesListsEveryTitleWithEqualTitlesNumbered()
        {
            // The domain is given as a prefix of the user; /resource is still passed because
            // leaving it out gives MissingArgument, as the error theory shows.
            int code = Run(out string output, "/user", "CORP\\jdoe", "/password", "Passw0rd", "/protocol", "ExplicitForms",
                "/getresources", "/resource", "any");

            Assert.Equal(0, code);
            var titles = new[] { "Notepad", "Calculator", "Calculator Plus", "Desktop (1)", "Desktop (2)" };
            // Where keeps the array's order, so equality holds only if every title appears after a
            // space and right before a line end. "Calculator" is not satisfied by "Calculator
            // Plus", and the two Desktops must be numbered. It does not check the order in the
            // output.
            Assert.Equal(titles, titles.Where(t => output.Contains(" " + t + Environment.NewLine)));
            // Listing resources saves no file, so the download folder is never created.
            Assert.False(Directory.Exists(_downloads));
        }

        [Fact]
        public void GetProtocolsListsThemBeforeAnyCredentialIsSent()
        {
            // The password is wrong, yet exit code 0 is expected, because protocols are listed
            // before any sign-in.
            int code = Run(out string output, "/user", "jdoe", "/password", "wrong", "/protocol", "ExplicitForms",
                "/getprotocols", "/resource", "any");

            Assert.Equal(0, code);
            Assert.Contains(" ExplicitForms" + Environment.NewLine, output);
            Assert.DoesNotContain("Adding credentials", output);
        }

        [Theory]
        [InlineData(ResultCode.AuthenticationError, "/user", "jdoe", "/password", "wrong", "/domain", "CORP", "/protocol", "ExplicitForms", "/resource", "Notepad")]
        [InlineData(ResultCode.ItemNotFoundInAList, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP", "/protocol", "ExplicitForms", "/resource", "Excel")]
        [InlineData(ResultCode.MissingArgument, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP", "/protocol", "ExplicitForms")]
        [InlineData(ResultCode.MissingArgument, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP", "/resource", "Notepad")]
        public void ErrorsThatTheConnectorChecksFor(ResultCode expected, params string[] words)
        {
            // The exit code is the ResultCode's numeric value, and the output names the same code
            // after "Result: ".
            Assert.Equal((int)expected, Run(out string output, words));
            Assert.Contains($"Result: {expected}", output);
            Assert.False(Directory.Exists(_downloads));
        }

        /// <summary>
        /// The store knows jdoe only in the CORP domain, so the domain must reach the sign-in form.
        /// </summary>
        [Theory]
        [InlineData(ResultCode.Success, "/user", "CORP\\jdoe")]
        [InlineData(ResultCode.AuthenticationError, "/user", "jdoe")]
        [InlineData(ResultCode.AuthenticationError, "/user", "jdoe", "/domain", "LAB")]
        public void CredentialsAreSentWithTheirDomain(ResultCode expected, params string[] words)
        {
            // These words set the domain only; the rest of the command is shared and lists
            // resources instead of launching one.
            Assert.Equal((int)expected, Run(out _, words.Concat(new[]
            {
                "/password", "Passw0rd", "/protocol", "ExplicitForms", "/getresources", "/resource", "any"
            }).ToArray()));
        }

        /// <summary>
        /// Titles, numbered titles, then ids' endings: a title in any case wins over an id that ends
        /// in it. Without /seamlessmode the ICA file gets no ConnectionBar line.
        /// </summary>
        [Theory]
        [InlineData("Desktop (2)", "vda04")]
        [InlineData("calculator", "vda01")]
        [InlineData("2.Calculator", "vda02")]
        public void ResourceIsMatchedInItsOrder(string resource, string address)
        {
            int code = Run(out _, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP", "/protocol", "ExplicitForms",
                "/resource", resource);

            Assert.Equal(0, code);
            string ica = SavedIcaFile();
            Assert.Contains($"Address={address}.corp.example:1494\r\n", ica);
            // No /seamlessmode word is passed here, unlike the first launch test, which produced
            // ConnectionBar=1.
            Assert.DoesNotContain("ConnectionBar", ica);
        }

        [Fact]
        public void LaunchOfAStartingResourceFollowsTheRetry()
        {
            int code = Run(out string output, "/user", "jdoe", "/password", "Passw0rd", "/domain", "CORP", "/protocol", "ExplicitForms",
                "/resource", "Desktop (1)");

            Assert.Equal(0, code);
            // The server answers the first ICA request for this resource with a retry; the second
            // attempt gets the file.
            Assert.Contains("Received 'retry', retrying in 1 seconds", output);
            Assert.Contains("Getting ICA content. Attempt #2", output);
            Assert.Contains("Address=vda03.corp.example:1494\r\n", SavedIcaFile());
        }
    }
}
