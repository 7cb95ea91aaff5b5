/*
 * Abstract task whose Weight depends only on MarketId: a nonzero id gives 1, while 0 gives 5, so a
 * request not tied to a single market weighs five times as much. Both constructors just forward to
 * SportsExchangeWeightedTask.
 */
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataTypes;

namespace BetfairAPI.TaskBase
{
    public abstract class SportsExchangeGeneralWeightedTask : SportsExchangeWeightedTask
    {
        public abstract long MarketId { get; }

        public override int Weight
        {
            get
            {
                if (MarketId != 0)
                    return 1;
                return 5;
            }
        }
        protected SportsExchangeGeneralWeightedTask(SportsExchangeGeneralWeightedTask task, APIRequest request, ProductExchange exchange)
            : base(task, request, exchange)
        {
        }
        protected SportsExchangeGeneralWeightedTask(BettingExchangeType exch, APIRequest request, APITaskPriorityEnum priority, ProductExchange exchange)
            : base(exch, request, priority, exchange)
        {
        }
    }
}
