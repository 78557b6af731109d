// Stand-in for the phone itself: a console that starts the app and takes typed commands.
// Usage: PhoneHost [--phone DIR] [--uri URI]
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string phone = "phone", uri = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 < args.Length && args[i] == "--phone") phone = args[i + 1];
                else if (i + 1 < args.Length && args[i] == "--uri") uri = args[i + 1];
                else { Console.Error.WriteLine("usage: PhoneHost [--phone DIR] [--uri URI]"); return 2; }
            }
            var host = new Host(Console.In, Console.Out);
            Console.Write(host.Start(phone, uri));
            while (host.IsRunning)
            {
                var line = Console.ReadLine();
                if (line == null) line = "quit";
                if (line.Trim().Length == 0) continue;
                try
                {
                    Console.Write(host.Run(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
                }
                if (line.Trim() == "quit") break;
            }
            return 0;
        }
    }
}
