// Stand-in for the outside exchange and vendor servers, used for local runs and tests.
using System;
using System.IO;
using System.Threading;

namespace ExchangeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            var server = new Server(data);
            server.Start(port);
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
