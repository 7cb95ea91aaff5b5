using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Global;
using BetfairAPI.TaskBase;
using Xunit;
using static BetfairAPI.TaskBase.BetfairAPITask;

namespace FenleVio.Tests.Api
{
    [Collection("Exchange")]
    public class LoginTests
    {
        static ExchangeServer.Server Server => ExchangeFixture.Server;

        /// <summary>
        /// A null host marks products whose login host is not checked; a null endPoint is passed
        /// where the product takes none.
        /// </summary>
        [Theory]
        [InlineData(ProductExchange.Betfair, "International", "identitysso.betfair.com")]
        [InlineData(ProductExchange.Betfair, "Romanian", "identitysso.betfair.ro")]
        [InlineData(ProductExchange.Betfair, "Sweden", "identitysso.betfair.se")]
        [InlineData(ProductExchange.Betdaq, null, "gbextrader.betdaq.co.uk")]
        [InlineData(ProductExchange.Matchbook, null, null)]
        [InlineData(ProductExchange.Smarkets, null, null)]
        [InlineData(ProductExchange.TxOdds, null, null)]
        [InlineData(ProductExchange.BetfairSports, null, "identitysso.betfair.com")]
        [InlineData(ProductExchange.PaddyPower, null, "identitysso.paddypower.com")]
        public void GoodCredentialsGiveTheIssuedSession(ProductExchange exchange, string endPoint, string host)
        {
            // Betdaq logins go to this domain, and their host is read from BetdaqHosts rather than
            // LoginHosts.
            BetdaqDomain.Value = "gbextrader.betdaq.co.uk";
            // The stored login time must fall between this moment and the check itself.
            var before = DateTime.Now;

            var rsp = SportsGlobalTask<object>.Login("alice", "secret1", "app-key", endPoint, exchange);

            Assert.Equal(LoginErrorEnum.OK, rsp.errorCode);
            Assert.Equal(APIErrorEnum.OK, rsp.header.errorCode);
            Assert.True(Server.IsSessionLive(rsp.header.sessionToken));
            Assert.Equal(rsp.header.sessionToken, SportsGlobalTask<object>.GetSessionToken(exchange));
            Assert.Equal("alice", SportsGlobalTask<object>.GetUserName(exchange));
            Assert.InRange(SportsGlobalTask<object>.GetLoginTime(exchange), before, DateTime.Now);
            if (host != null)
                Assert.Equal(host, exchange == ProductExchange.Betdaq ? Server.BetdaqHosts.Last() : Server.LoginHosts.Last());
        }

        [Theory]
        [InlineData(ProductExchange.Betfair, "wrong")]
        [InlineData(ProductExchange.Betfair, "")]
        [InlineData(ProductExchange.Betdaq, "wrong")]
        [InlineData(ProductExchange.Matchbook, "")]
        [InlineData(ProductExchange.Smarkets, "wrong")]
        [InlineData(ProductExchange.TxOdds, "")]
        [InlineData(ProductExchange.PaddyPower, "wrong")]
        public void WrongOrEmptyPasswordGivesErrorCodesAndNoSession(ProductExchange exchange, string password)
        {
            // Every product is given the International endpoint here, and "bob" is logged in with
            // a wrong or empty password.
            var rsp = SportsGlobalTask<object>.Login("bob", password, "app-key", "International", exchange);

            Assert.NotEqual(LoginErrorEnum.OK, rsp.errorCode);
            Assert.False(string.IsNullOrEmpty(rsp.minorErrorCode));
            Assert.Null(rsp.header.sessionToken);
            // After the failed attempt, no token may be stored for the product.
            Assert.Null(SportsGlobalTask<object>.GetSessionToken(exchange));
            if (exchange == ProductExchange.Betfair)
                Assert.Equal("INVALID_USERNAME_OR_PASSWORD", rsp.ngErrorCode);
        }

        [Fact]
        public void RestrictedAccountGivesLoginRestricted()
        {
            // Cleared first, so the final assert shows that a restricted login sets no SSOID.
            WebClientDelegate.SSOID = null;

            var rsp = SportsGlobalTask<object>.Login("carol", "secret3", "app-key", "International", ProductExchange.Betfair);

            Assert.Equal("LOGIN_RESTRICTED", rsp.ngErrorCode);
            Assert.Equal(LoginErrorEnum.LOGIN_RESTRICTED, rsp.errorCode);
            Assert.Null(WebClientDelegate.SSOID);
        }

        [Fact]
        public void PasswordIsSentAsUrlEncodedForm()
        {
            Server.Data.Accounts.Add(new ExchangeServer.Account() { UserName = "dave", Password = "a&b=c d+e" });

            var rsp = SportsGlobalTask<object>.Login("dave", "a&b=c d+e", "app-key", "International", ProductExchange.Betfair);

            Assert.Equal(LoginErrorEnum.OK, rsp.errorCode);
            // Worked encoding: & becomes %26, = becomes %3d, space becomes + and + becomes %2b,
            // with lowercase hex.
            Assert.Equal("username=dave&password=a%26b%3dc+d%2be", new LoginRequest("International") { username = "dave", password = "a&b=c d+e" }.SerializeObject());
        }

        [Theory]
        [InlineData(ProductExchange.Betfair)]
        [InlineData(ProductExchange.Matchbook)]
        public void LogOutEndsTheSession(ProductExchange exchange)
        {
            // The International endpoint is passed for Matchbook too.
            var token = SportsGlobalTask<object>.Login("alice", "secret1", "app-key", "International", exchange).header.sessionToken;
            Assert.True(Server.IsSessionLive(token));

            SportsGlobalTask<object>.LogOut(exchange);

            Assert.False(Server.IsSessionLive(token));
        }

        [Fact]
        public void FirstReadsOfTheSessionMapFromTwoThreadsAtOnceDoNotThrow()
        {
            // Each closed type has a map of its own, so every round starts on an empty one.
            var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Rounds"), AssemblyBuilderAccess.Run).DefineDynamicModule("Rounds");
            int failures = 0;
            for (int round = 0; round < 100; round++)
            {
                // DefineType and CreateType make a new empty type R0 to R99 each round, used only
                // as the type argument.
                var get = typeof(SportsGlobalTask<>).MakeGenericType(module.DefineType("R" + round).CreateType()).GetMethod("GetSessionToken");
                // The barrier releases both readers together, so their first reads of the new map
                // race.
                var start = new Barrier(2);
                ThreadStart read = () =>
                {
                    start.SignalAndWait();
                    // Invoke wraps any exception thrown inside GetSessionToken in
                    // TargetInvocationException, so each one counts as a failure; Interlocked
                    // keeps the two threads' counts from being lost.
                    try { get.Invoke(null, new object[] { ProductExchange.Betfair }); }
                    catch (TargetInvocationException) { Interlocked.Increment(ref failures); }
                };
                var other = new Thread(read);
                other.Start();
                // The test thread itself is the second reader.
                read();
                other.Join();
            }
            Assert.Equal(0, failures);
        }
    }
}
