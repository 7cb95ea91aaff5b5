using System;
using System.IO;
using BetfairAPI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleVio.Tests
{
    /// <summary>
    /// One exchange stand-in for the whole run, with every https:// request sent to it.
    /// </summary>
    public class ExchangeFixture : IDisposable
    {
        public static readonly ExchangeServer.Server Server;

        static ExchangeFixture()
        {
            // Next's upper bound is exclusive, so the port lies between 20000 and 39999.
            var port = new Random().Next(20000, 40000);
            Server = new ExchangeServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json"));
            Server.Start(port);
            LoopbackRedirect.Register("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("Exchange")]
    public class ExchangeCollection : ICollectionFixture<ExchangeFixture>
    {
    }
}
