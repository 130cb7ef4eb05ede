// Stand-in for a Citrix StoreFront server, which can't be had here: StoreFrontServer.exe <port> [data file].

using System;
using System.IO;
using System.Threading;

namespace StoreFrontServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml");

            using (var server = new Server(port, dataFile))
            {
                server.Start();
                Console.WriteLine($"StoreFront stand-in: the store is at {server.StoreUrl}; Ctrl+C ends it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
