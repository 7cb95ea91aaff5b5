using System;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;

namespace FenleVio.Controls
{
    /// <summary>
    /// A price ladder of one runner; the statics place bets for every part of the program.
    /// </summary>
    public class Ladder
    {
        /// <summary>
        /// The ladder the mouse is over; null when none.
        /// </summary>
        public static readonly EnhancedType<Ladder> currentLadder = new EnhancedType<Ladder>(null);

        public static Ladder CurrentLadder
        {
            get { return currentLadder.Value; }
        }

        public Selection Selection { get; set; }

        public Ladder(Selection selection)
        {
            Selection = selection;
        }

        /// <summary>
        /// Sends a limit order at the ladder price nearest to price, with the stake rounded to 2
        /// places, and returns its live PlaceBet; null when refused here (no market, market closed,
        /// no stake). persist keeps the bet when the market turns in-play; fillOrKill cancels what
        /// does not match at once; hedge marks a stake that levels a position (it is sent as is).
        /// It never throws and raises no event before it returns.
        /// </summary>
        public static BetfairAPIImplementations.PlaceBet SubmitBet(double price, double stake, BetTypeEnum betType, bool persist, bool fillOrKill, bool hedge,
            Selection selection, BetfairAPIImplementations.PlaceBetSource source)
        {
            try
            {
                if (selection == null || selection.Market == null || selection.Market.MarketStatus == BetfairAPI.MarketStatusEnum.CLOSED)
                    return null;
                stake = Math.Round(stake, 2);
                if (!(stake > 0) || double.IsInfinity(stake) || double.IsNaN(price))
                    return null;
                return selection.Market.Submit(selection, selection.Market.OddsManager.Round(price), stake, betType, persist, fillOrKill, source);
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(typeof(Ladder), "SubmitBet()", ex);
                return null;
            }
        }

        /// <summary>
        /// Levels every runner that has a QuickHedgeStake at its best price on offer.
        /// </summary>
        public static void HedgeMarket(Market market, BetfairAPIImplementations.PlaceBetSource source)
        {
            if (market == null)
                return;
            foreach (var selection in market.Selections)
            {
                double stake = selection.QuickHedgeStake;
                if (stake > 0)
                    SubmitBet(selection.BestBackPrice, stake, BetTypeEnum.B, false, false, true, selection, source);
                else if (stake < 0)
                    SubmitBet(selection.BestLayPrice, -stake, BetTypeEnum.L, false, false, true, selection, source);
            }
        }
    }

    /// <summary>
    /// The bet rows of the place-bets panel share this toggle event.
    /// </summary>
    public class PlaceBetControl : UserControl
    {
        public static readonly VoidEventWithParam<PlaceBetToggleEventInfo> OnBetToggle = new VoidEventWithParam<PlaceBetToggleEventInfo>();
    }
}
