// Stand-in of the club-portal server: command-line host. Usage: TelroRel.Server [port] (0 = a free port).
using System;
using System.Threading;

namespace TelroRel.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new PortalServer(port))
            {
                server.Log = line => Console.WriteLine("  " + line);
                server.Start();
                Console.WriteLine(server.Url);
                Console.WriteLine("Enter, end of input or Ctrl+C stops the server.");
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { Console.ReadLine(); done.Set(); }) { IsBackground = true }.Start();
                done.Wait();
            }
            return 0;
        }
    }
}
