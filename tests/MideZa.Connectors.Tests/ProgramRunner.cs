using System.IO;
using MideZa.Connectors.Model;
using Xunit;

// The connectors share process-wide state (the console, the web proxy, the window thread).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MideZa.Connectors.Tests
{
    /// <summary>
    /// Runs the program as its start does, keeping what it writes.
    /// </summary>
    internal static class ProgramRunner
    {
        public static int Run(out string output, params string[] args)
        {
            var writer = new StringWriter();
            int code = Program.Run(args, writer);
            output = writer.ToString();
            return code;
        }
    }
}
