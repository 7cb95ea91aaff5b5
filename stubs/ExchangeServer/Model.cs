// Stand-in for the outside exchange and vendor servers, used for local runs and tests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;

namespace ExchangeServer
{
    public class Data
    {
        public List<Account> Accounts = new List<Account>();
        public List<Market> Markets = new List<Market>();
        public List<Video> Videos = new List<Video>();
    }

    public class Account
    {
        public string UserName, Password, FirstName, Surname, ForumName;
        public bool Restricted;
        public Dictionary<string, Wallet> Wallets = new Dictionary<string, Wallet>();
        public Wallet GetWallet(string name) => Wallets.TryGetValue(name ?? "UK", out var w) ? w : (Wallets[name ?? "UK"] = new Wallet());
    }

    public class Wallet
    {
        public double Balance, Exposure, DiscountRate;
    }

    public class Market
    {
        public string MarketId, MarketName, EventId, EventName, EventTypeId, EventTypeName, CountryCode, Venue, MarketStartTime;
        public string Status = "OPEN";
        public bool InPlay;
        public int BetDelay;
        public List<Runner> Runners = new List<Runner>();
        public double TotalMatched => Runners.Sum(r => r.TotalMatched);
    }

    public class Runner
    {
        public long SelectionId;
        public string RunnerName, Status = "ACTIVE";
        public int SortPriority;
        public double? LastPriceTraded;
        public double TotalMatched;
        public List<PriceSize> AvailableToBack = new List<PriceSize>();
        public List<PriceSize> AvailableToLay = new List<PriceSize>();
    }

    public class PriceSize
    {
        public double Price, Size;
        public PriceSize() { }
        public PriceSize(double price, double size) { Price = price; Size = size; }
    }

    public class Video
    {
        public string ExchangeId, MarketId, MarketEventId, ProviderId;
    }

    public class Match
    {
        public double Price, Size;
        public DateTime Date;
    }

    public class Order
    {
        public string BetId, User, MarketId, Side, PersistenceType = "LAPSE", Wallet = "UK", CustomerRef;
        public long Seq, SelectionId;
        public double Price, Size, SizeMatched, SizeCancelled, SizeLapsed, MatchedValue;
        public DateTime PlacedDate = DateTime.UtcNow;
        public List<Match> Matches = new List<Match>();
        public double SizeRemaining => Math.Round(Size - SizeMatched - SizeCancelled - SizeLapsed, 2);
        /// <summary>
        /// Only EXECUTABLE or EXECUTION_COMPLETE is ever reported here, whereas Betfair's order
        /// status also includes PENDING and EXPIRABLE.
        /// </summary>
        public string Status => SizeRemaining > 0 ? "EXECUTABLE" : "EXECUTION_COMPLETE";
        public double AveragePriceMatched => SizeMatched > 0 ? Math.Round(MatchedValue / SizeMatched, 2) : 0;
        public void Fill(double price, double size)
        {
            SizeMatched = Math.Round(SizeMatched + size, 2);
            MatchedValue += price * size;
            Matches.Add(new Match { Price = price, Size = size, Date = DateTime.UtcNow });
        }
    }

    public class Session
    {
        public string Token, User, Exchange;
    }

    public class Upload
    {
        public string ClientId, ExchangeId;
        public byte[] Body;
    }

    public class Reply
    {
        public int Status;
        public string ContentType;
        public byte[] Body;
        public string Text => Encoding.UTF8.GetString(Body);
    }

    public class Req
    {
        public string Method, Host, Path;
        public NameValueCollection Query, Headers;
        public byte[] Body;
        public string Text => Encoding.UTF8.GetString(Body);
        public NameValueCollection Form => HttpUtility.ParseQueryString(Text);
    }
}
