using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A file of the repository, such as a stand-in under stubs/.
        /// </summary>
        public static string RepositoryFile(string relativePath)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, relativePath);
        }
    }
}
