/*
 * Abstract base for general-weighted tasks that also hand out a follow-up task through NewTask.
 * Both constructors pass BetdaqFlag.Value as the product exchange to the base and then, after it
 * runs, set the sports exchange service timeout to 5000.
 */
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataTypes;

namespace BetfairAPI.TaskBase
{
    public abstract class SportsExchangeGeneralWeightedRecursiveTask : SportsExchangeGeneralWeightedTask, IRecursiveBetfairAPITask
    {
        public abstract BetfairAPITask NewTask { get; }

        protected SportsExchangeGeneralWeightedRecursiveTask(SportsExchangeGeneralWeightedRecursiveTask task, APIRequest request)
            : base(task, request, BetdaqFlag.Value)
        {
            betfairSportsExchangeService.Timeout = 5000;
        }
        protected SportsExchangeGeneralWeightedRecursiveTask(BettingExchangeType exchange, APIRequest request, APITaskPriorityEnum priority)
            : base(exchange, request, priority, BetdaqFlag.Value)
        {
            betfairSportsExchangeService.Timeout = 5000;
        }
    }
}
