// Stand-in of the phone: the command line. Usage: dotnet run --project stubs/Device
// (TELROREL_URL=<server url> uses that server instead of starting the server stand-in).
using System;

namespace Handset
{
    public static class Program
    {
        public static void Main()
        {
            using var phone = new Phone();
            var screen = phone.Launch();
            Console.WriteLine("TelroRel on the phone stand-in, server " + TelroRel.Config.Url + "; type a command (quit ends):");
            Console.Write(screen);
            for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
                Console.Write(phone.Command(line));
        }
    }
}
