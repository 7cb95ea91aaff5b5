/*
 * Identifies one market by wallet and id with value equality, so two keys built separately for the
 * same market match as dictionary or set keys.
 */
using BetfairAPI.Betfair.Sports.Exchange;

namespace BetfairAPI.DataTypes
{
    /// <summary>
    /// Names one market: the exchange wallet it lives on and its id ("1.123" on Betfair).
    /// </summary>
    public class MarketKey
    {
        public BettingExchangeType Exchange { get; private set; }

        public string MarketId { get; private set; }

        public MarketKey(BettingExchangeType exchange, string marketId)
        {
            Exchange = exchange;
            MarketId = marketId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MarketKey;
            return other != null && other.Exchange == Exchange && other.MarketId == MarketId;
        }

        public override int GetHashCode()
        {
            // Equal keys share both parts, so their hashes match; a null id hashes like an empty
            // one instead of throwing.
            return (MarketId ?? "").GetHashCode() ^ (int)Exchange;
        }

        public override string ToString()
        {
            return MarketId;
        }
    }
}
