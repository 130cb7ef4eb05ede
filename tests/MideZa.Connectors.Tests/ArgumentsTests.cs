/*
 * Runs the program through ProgramRunner with lists of words and checks the exit code and the
 * printed text, then calls the settings value parser directly. The cases cover a missing or
 * unknown connector, words read in any case, and words that do not fit.
 */
using System;
using System.Collections.Generic;
using MideZa.Connectors.Model.Base;
using MideZa.Connectors.Services.Errors;
using Xunit;

namespace MideZa.Connectors.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void StartWithoutAKnownConnectorPrintsUsage()
        {
            // Without any words the program returns 1 and prints its usage first; an unknown
            // connector name such as Telnet is treated the same way.
            Assert.Equal(1, ProgramRunner.Run(out string output));
            Assert.StartsWith("Usage: MideZa.Connectors.exe <RDP|StoreFront>", output);

            Assert.Equal(1, ProgramRunner.Run(out output, "Telnet", "/server", "x"));
            Assert.StartsWith("Usage:", output);
        }

        /// <summary>
        /// Names in any case, a switch before a name, and a value starting with '/' are all read,
        /// so the connector gets as far as the (absent) server.
        /// </summary>
        [Fact]
        public void WordsFillTheArgumentsThatTheConnectorReads()
        {
            // Port 1 on loopback is taken to have no listener, so a run whose words were all read
            // fails only when it fetches data, with CannotRetrieveData.
            int code = ProgramRunner.Run(out string output, "storefront", "/URL", "http://127.0.0.1:1/Citrix/Store",
                "/NoProxy", "/Resource", "Notepad", "/linuxicadownloadpath", "/tmp/ica");

            Assert.Equal((int)ResultCode.CannotRetrieveData, code);
            Assert.Contains("Connecting to resource URL 'http://127.0.0.1:1/Citrix/Store/resources/v2'", output);
            Assert.DoesNotContain("Arguments of the StoreFront connector", output);
        }

        /// <summary>
        /// /sever is not a known switch and url lacks its slash, so both give InvalidValue; /url as
        /// the last word has no value after it, so it gives MissingArgument.
        /// </summary>
        [Theory]
        [InlineData(ResultCode.InvalidValue, "/sever", "x")]
        [InlineData(ResultCode.InvalidValue, "url", "x")]
        [InlineData(ResultCode.MissingArgument, "/resource", "Notepad", "/url")]
        public void WordsThatDoNotFitEndInTheirErrorWithTheArgumentsListed(ResultCode expected, params string[] words)
        {
            var args = new List<string> { "StoreFront" };
            args.AddRange(words);

            int code = ProgramRunner.Run(out string output, args.ToArray());

            Assert.Equal((int)expected, code);
            Assert.Contains($"Result: {expected}", output);
            Assert.Contains("Arguments of the StoreFront connector:", output);
            Assert.Contains("/linuxicascriptpath <value>", output);
            Assert.Contains("/getresources ", output);
        }

        [Fact]
        public void SettingsValueParserRules()
        {
            var parser = new SettingsValueParserFactory().Create(new Dictionary<string, object>
            {
                ["empty"] = null,
                ["switch"] = true,
                ["text"] = "yes",
                ["number"] = "12a"
            });

            // A key that is present with null yields null, not the default; only a missing key
            // yields the default. A missing switch reads as false, "yes" is not taken as a
            // boolean, and "12a" gives null instead of throwing.
            Assert.Null(parser.GetValueFromSettings("empty", "default"));
            Assert.Equal("default", parser.GetValueFromSettings("absent", "default"));
            Assert.True(parser.GetBoolValueFromString("switch"));
            Assert.False(parser.GetBoolValueFromString("absent"));
            Assert.Throws<FormatException>(() => parser.GetBoolValueFromString("text"));
            Assert.Null(parser.GetIntegerValueFromSettings("number"));
        }
    }
}
