/*
 * Abstract market-weighted task that also exposes a follow-up task through NewTask. Both
 * constructors forward to SportsExchangeMarketWeightedTask, passing the product exchange through
 * unchanged, then set the sports exchange service timeout to 2000, shorter than the 5000 the
 * general recursive base uses.
 */
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataTypes;


namespace BetfairAPI.TaskBase
{
    public abstract class SportsExchangeMarketWeightedRecursiveTask : SportsExchangeMarketWeightedTask, IRecursiveBetfairAPITask
    {
        public abstract BetfairAPITask NewTask { get; }

        protected SportsExchangeMarketWeightedRecursiveTask(MarketKey key, APIRequest request, APITaskPriorityEnum priority, ProductExchange exchange)
            : base(key, request, priority, exchange)
        {
            betfairSportsExchangeService.Timeout = 2000;
        }
        protected SportsExchangeMarketWeightedRecursiveTask(SportsExchangeMarketWeightedRecursiveTask task, APIRequest request, ProductExchange exchange)
            : base(task, request, exchange)
        {
            betfairSportsExchangeService.Timeout = 2000;
        }
    }
}
