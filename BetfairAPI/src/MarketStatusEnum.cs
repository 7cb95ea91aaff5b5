/*
 * Declares the market status values and the static training-mode account balance, which only
 * SetAccountBalance changes.
 */
namespace BetfairAPI
{
    public enum MarketStatusEnum
    {
        ACTIVE,
        ACTIVE_INPLAY,
        SUSPENDED,
        CLOSED,
        INACTIVE
    }
}

namespace BetfairAPI.Betfair_Simulator
{
    /// <summary>
    /// The training-mode account.
    /// </summary>
    public static class BetfairSimulator
    {
        public static double AccountBalance { get; private set; }

        public static void SetAccountBalance(double amount)
        {
            AccountBalance = amount;
        }
    }
}
