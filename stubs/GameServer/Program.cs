// The game server's stand-in as a program of its own: `GameServer <replies folder> [port]` serves the
// folder on 127.0.0.1 (port 0 or none: a free one) and logs each request, until Ctrl+C.
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: GameServer <replies folder> [port]");
                return 2;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (var server = new Server(args[0], port, Console.WriteLine))
            {
                Console.WriteLine("[server] serving " + args[0] + " at " + server.Address);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
