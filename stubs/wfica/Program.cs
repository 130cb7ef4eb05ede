// Stand-in for the Citrix session client (wfica), which can't be had here: run on a saved .ica file by the
// mono runtime copied as bin/wfica, it prints the session's address and stays running for a few seconds,
// as a session would.

using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Wfica
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = File.ReadAllLines(args[0]).FirstOrDefault(x => x.StartsWith("Address="));
            if (address == null)
            {
                Console.Error.WriteLine($"wfica: no Address in {args[0]}");
                return 1;
            }

            Console.WriteLine($"wfica: session to {address.Substring("Address=".Length)}");
            Thread.Sleep(5000);
            return 0;
        }
    }
}
