using System.Linq;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataTypes;
using BetfairAPI.TaskBase;
using Newtonsoft.Json.Linq;
using Xunit;
using static BetfairAPI.TaskBase.BetfairAPITask;
using Global = BetfairAPI.Betfair.Sports.Global;
using Vendor = BetfairAPI.Betfair.Vendor.Services;

namespace FenleVio.Tests.Api
{
    /// <summary>
    /// The Exchange collection gives this class the same ExchangeFixture as the login and panel
    /// tests, and parallelization is off for the assembly, so the static session state changed here
    /// is never touched by two tests at once.
    /// </summary>
    [Collection("Exchange")]
    public class AccountAndTaskTests
    {
        static ExchangeServer.Server Server => ExchangeFixture.Server;

        /// <summary>
        /// Each row pairs an exchange with the wallet whose numbers the funds must match and with
        /// the account host that must be contacted last.
        /// </summary>
        [Theory]
        [InlineData(BettingExchangeType.UK, "UK", "api.betfair.com")]
        [InlineData(BettingExchangeType.AUS, "AUSTRALIAN", "api-au.betfair.com")]
        public void AccountFundsAreTheWalletsAfterLogin(BettingExchangeType exchange, string wallet, string host)
        {
            // With the UK values below, the expected UK funds are availBalance 700 + (-30) = 670,
            // exposure -30 and nextDiscount 0.05.
            var account = new ExchangeServer.Account() { UserName = "erin", Password = "pw" };
            account.GetWallet("UK").Balance = 700;
            account.GetWallet("UK").Exposure = -30;
            account.GetWallet("UK").DiscountRate = 0.05;
            account.GetWallet("AUSTRALIAN").Balance = 90;
            // The account is registered only once. On a later row "erin" already exists, so the
            // newly built account is discarded and the registered one supplies the expected
            // wallet.
            if (!Server.Data.Accounts.Any(a => a.UserName == "erin"))
                Server.Data.Accounts.Add(account);
            else
                account = Server.Data.Accounts.First(a => a.UserName == "erin");
            // The login result is not checked; the login only has to store the session that
            // AccountFundsTask sends next.
            SportsGlobalTask<object>.Login("erin", "pw", "app-key", "International", ProductExchange.Betfair);

            var funds = new AccountFundsTask(exchange).Execute();

            var expected = account.GetWallet(wallet);
            Assert.Null(funds.ngErrorCode);
            Assert.Equal(expected.Balance + expected.Exposure, funds.availBalance);
            // Balance is expected to repeat availBalance, not the wallet's Balance.
            Assert.Equal(funds.availBalance, funds.balance);
            Assert.Equal(expected.Exposure, funds.exposure);
            Assert.Equal(expected.DiscountRate, funds.nextDiscount);
            Assert.Equal(APIErrorEnum.OK, funds.header.errorCode);
            // AccountHosts.Last() is the host of the most recent account request, which is the
            // funds call just made.
            Assert.Equal(host, Server.AccountHosts.Last());
        }

        [Fact]
        public void AccountFundsWithoutSessionAreZeroWithErrorCode()
        {
            // A token the server does not know.
            WebClientDelegate.SSOID = "not-a-session";

            var funds = new AccountFundsTask(BettingExchangeType.UK).Execute();

            // The method-level errorCode stays OK; the failure is expected only in ngErrorCode and
            // in the header's API_ERROR.
            Assert.Equal(GetAccountFundsErrorEnum.OK, funds.errorCode);
            Assert.Equal("INVALID_SESSION_INFORMATION", funds.ngErrorCode);
            Assert.Equal(0, funds.availBalance + funds.balance + funds.exposure + funds.nextDiscount);
            Assert.Equal(APIErrorEnum.API_ERROR, funds.header.errorCode);
        }

        [Fact]
        public void RequestsAreSentAsTheHostsExpect()
        {
            // The constructor flag picks the host: true gives api.betfair.com and false gives
            // api-au.betfair.com, as the Url checks below show.
            var funds = new AccountFundsRequest(true) { Params = new AccountFundsParam() { Wallet = Wallet.AUSTRALIAN } };
            var envelope = JObject.Parse(funds.SerializeObject());
            Assert.Equal("2.0", (string)envelope["jsonrpc"]);
            Assert.Equal("AccountAPING/v1.0/getAccountFunds", (string)envelope["method"]);
            Assert.Equal("AUSTRALIAN", (string)envelope["params"]["wallet"]);
            // Url is a member of the request, but it must not appear in the serialized JSON-RPC
            // body.
            Assert.Null(envelope["Url"]);
            Assert.True(funds.sendAppKey);
            Assert.Equal("https://api-au.betfair.com/exchange/account/json-rpc/v1", new AccountFundsRequest(false).Url);
            Assert.Equal("https://api-au.betfair.com/exchange/betting/json-rpc/v1", new BettingRequest(false).Url);
            Assert.Equal("https://api.betfair.com/exchange/betting/json-rpc/v1", new BettingRequest(true).Url);
            // These vendor-service requests are expected to go out without the application key
            // header.
            Assert.False(new VendorClientIdRequest(true).sendAppKey);
            Assert.False(new ApplicationSubscriptionHistoryRequest(true).sendAppKey);
            Assert.False(new ActivateApplicationSubscriptionRequest(true).sendAppKey);
            // The login request is sent as a form (see the encoding check in LoginTests), so it is
            // not JSON, but it asks for an Accept header.
            var login = new LoginRequest("International");
            Assert.True(login.sendAccept);
            Assert.False(login.jsonContentType);
        }

        /// <summary>
        /// Exists only to reach the BettingApiRequest constructor for the Url checks.
        /// </summary>
        class BettingRequest : BettingApiRequest
        {
            public BettingRequest(bool uk) : base(uk) { }
        }

        /// <summary>
        /// Answer becomes the header errorCode of the response that Call returns; the weight test
        /// leaves it at its default and expects Execute to succeed.
        /// </summary>
        class GeneralTask : SportsExchangeGeneralWeightedRecursiveTask
        {
            readonly long marketId;
            public string SentToken;
            public APIErrorEnum Answer;

            public GeneralTask(long marketId) : base(BettingExchangeType.UK, new APIRequest(), APITaskPriorityEnum.Normal)
            {
                this.marketId = marketId;
            }

            /// <summary>
            /// MarketId drives Weight: the tests expect 5 for market 0 and 1 for any other, such as
            /// 1 or 7.
            /// </summary>
            public override long MarketId => marketId;
            public override BetfairAPITask NewTask => null;
            /// <summary>
            /// Reads the base service's timeout: 5000 is expected for general tasks and 2000 for
            /// market tasks.
            /// </summary>
            public int Timeout => betfairSportsExchangeService.Timeout;

            protected override object Call()
            {
                SentToken = Request.header.sessionToken;
                return new APIResponse() { header = new APIResponseHeader() { errorCode = Answer, minorErrorCode = "minor" } };
            }
        }

        class MarketTask : SportsExchangeMarketWeightedRecursiveTask
        {
            public MarketTask() : base(new MarketKey(BettingExchangeType.UK, "1.1"), new APIRequest(), APITaskPriorityEnum.High, ProductExchange.Betfair) { }
            /// <summary>
            /// The copy constructor carries the original task's exchange; the test expects the copy
            /// to keep priority High and timeout 2000.
            /// </summary>
            public override BetfairAPITask NewTask => new MarketTask(this);
            MarketTask(MarketTask task) : base(task, new APIRequest(), task.Exchange) { }
            public int Timeout => betfairSportsExchangeService.Timeout;
            protected override object Call() => new APIResponse() { header = new APIResponseHeader() };
        }

        class VendorTask : VendorServicesTask<VendorTask>
        {
            public string SentToken;
            public VendorTask() : base(new Vendor.APIRequest()) { }

            protected override object Call()
            {
                SentToken = Request.header.sessionToken;
                return new Vendor.APIResponse() { header = new Vendor.APIResponseHeader() { errorCode = Vendor.APIErrorEnum.NO_SESSION } };
            }
        }

        class GlobalTask : SportsGlobalTask<GlobalTask>
        {
            public string SentToken;
            public GlobalTask(ProductExchange exchange) : base(new Global.APIRequest(), exchange) { }

            protected override object Call()
            {
                SentToken = Request.header.sessionToken;
                return new Global.APIResponse() { header = new Global.APIResponseHeader() };
            }
        }

        [Fact]
        public void TaskBasesSendTheSessionWeighAndTimeOut()
        {
            // Two logins for one user give two tokens, one stored per product; the Matchbook login
            // passes no endpoint.
            var betfair = SportsGlobalTask<object>.Login("alice", "secret1", "app-key", "International", ProductExchange.Betfair).header.sessionToken;
            var matchbook = SportsGlobalTask<object>.Login("alice", "secret1", "app-key", null, ProductExchange.Matchbook).header.sessionToken;

            var general = new GeneralTask(0);
            Assert.True(general.Execute());
            Assert.Equal(betfair, general.SentToken);
            Assert.Equal(5, general.Weight);
            Assert.Equal(1, new GeneralTask(7).Weight);
            Assert.Equal(5000, general.Timeout);
            var market = new MarketTask();
            Assert.Equal(1, market.Weight);
            Assert.Equal(2000, market.Timeout);
            Assert.Equal(2000, ((MarketTask)market.NewTask).Timeout);
            Assert.Equal(APITaskPriorityEnum.High, market.NewTask.Priority);

            var global = new GlobalTask(ProductExchange.Matchbook);
            Assert.True(global.Execute());
            Assert.Equal(matchbook, global.SentToken);

            // With the product set to Matchbook, the vendor task is expected to send the Matchbook
            // token. The finally block sets the product back to Betfair whatever happens.
            BetdaqFlag.Value = ProductExchange.Matchbook;
            var vendor = new VendorTask();
            try
            {
                Assert.False(vendor.Execute());
            }
            finally
            {
                BetdaqFlag.Value = ProductExchange.Betfair;
            }
            Assert.Equal(matchbook, vendor.SentToken);
            // With no minor code the error is just "NO_SESSION", unlike "NO_SESSION minor" in the
            // test below, where the minor code follows after a space.
            Assert.Equal("NO_SESSION", vendor.LastError);
        }

        [Fact]
        public void NonOkHeaderIsReportedAndLogged()
        {
            // Market 1 gives weight 1; the non-OK answer must make Execute return false.
            var task = new GeneralTask(1) { Answer = APIErrorEnum.NO_SESSION };

            Assert.False(task.Execute());
            Assert.Equal("NO_SESSION minor", task.LastError);
        }
    }
}
