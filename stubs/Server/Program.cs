// Stand-in for the game's web server: the console entry. Usage: GameServerStandIn <port> [data folder]
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: GameServerStandIn <port> [data folder]");
                return 2;
            }

            var server = new GameServerStandIn(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine($"Game server stand-in on http://127.0.0.1:{port}/ (Ctrl+C stops it)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
