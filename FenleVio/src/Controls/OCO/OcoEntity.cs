/*
 * Manages one OCO trade on a single selection. The constructor submits an entry bet, and every
 * BetsChanged or MarketClosed notification for the selection's market re-checks the trade in
 * stages. Once the entry is fully matched, an opposite-side exit bet is placed at exitOddsPrice,
 * together with a conditional stop bet registered with the pending-bets control. The stop bet's
 * stake is resized as the exit bet partly matches. When the exit or stop is matched, or a bet
 * lapses, is cancelled or expires, ReleaseMe detaches all handlers, cancels what is left, clears
 * the state and raises RemoveOcoEntity so the owner can drop the entity.
 */
using System;
using System.Collections.Generic;
using FenleVio.CoreDataTypes;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;

namespace FenleVio.Controls.OCO
{
    public class OcoEntity
    {
        /// <summary>
        /// Raised after a stop bet is created, resized or cancelled, so that listeners can refresh.
        /// </summary>
        public static readonly VoidEvent ConditionalBetPlaced = new VoidEvent();
        /// <summary>
        /// Raised by ReleaseMe with the released entity as its last step.
        /// </summary>
        public static readonly VoidEventWithParam<OcoEntity> RemoveOcoEntity = new VoidEventWithParam<OcoEntity>();

        /// <summary>
        /// The entry bet; set to null once it is fully matched, which makes later passes go
        /// straight on to the exit checks.
        /// </summary>
        BetfairAPIImplementations.PlaceBet placedBet;
        BetfairAPIImplementations.PlaceBet exitBet;
        FenleVio.Controls.PendingBets.StopEntry.ConditionalBet stopBet;

        double entryOddsPrice;
        double entryStake;
        double exitOddsPrice;
        double stopPrice;
        double thenStopPrice;
        bool hedging;
        Options.StakingTypeEnum stakingType;

        Selection selection;

        /// <summary>
        /// Returns L for B, and B for every other value.
        /// </summary>
        BetTypeEnum InvertedBetType(BetTypeEnum BetType)
        {
            if (BetType == BetTypeEnum.B)
                return BetTypeEnum.L;
            return BetTypeEnum.B;
        }

        public OcoEntity(double entryOddsPrice, double entryStake, double exitOddsPrice, double stopPrice, double thenStopPrice, bool hedging,
            Options.StakingTypeEnum stakingType, BetTypeEnum betType, Selection selection)
        {
            // The incoming stake is converted for the staking type, using the inverted bet type,
            // before being stored. The converted value, not the raw argument, is both kept and
            // submitted.
            entryStake = StakeControl.GetEnhancedStake(InvertedBetType(betType), selection.Market, entryOddsPrice, entryStake, stakingType);

            this.entryOddsPrice = entryOddsPrice;
            this.entryStake = entryStake; 
            this.exitOddsPrice = exitOddsPrice;
            this.stopPrice = stopPrice;
            this.thenStopPrice = thenStopPrice;
            this.hedging = hedging;
            this.stakingType = stakingType;
            this.selection = selection;

            // These are static events, so each entity hears every market and filters by market in
            // OnMarketBetsChanged. MarketClosed is routed to the same handler.
            Market.BetsChanged.EventHandlers += new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketBetsChanged);
            Market.MarketClosed.EventHandlers += new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketBetsChanged);
            FenleVio.Controls.PendingBets.StopEntry.ConditionalBet.ConditionalBetCancelled.EventHandlers += new VoidEventWithParam<Controls.PendingBets.StopEntry.ConditionalBet>.DataChangedDelegate<Controls.PendingBets.StopEntry.ConditionalBet>(OnConditionalBetCancelled);

            // The entry bet is submitted only after the handlers are attached.
            this.placedBet = Ladder.SubmitBet(entryOddsPrice, entryStake, betType, false, false, false, selection,
                BetfairAPIImplementations.PlaceBetSource.OCO_ENRTY_BET);
        }

        public void OnMarketBetsChanged(Market market)
        {
            if (this.selection != null &&
               this.selection.Market != null &&
                this.selection.Market == market)
            {
                List<Bet> unmatchedBets = this.selection.BetManager.UnmatchedBets;
                // Matched bets are gathered as display lines for this selection only; only the
                // exit and stop checks read them, while the entry check uses placedBet's own
                // flags.
                BetDisplayLine.BDL_List matchedBets = new BetDisplayLine.BDL_List( market.selectionDisplayManager );
                market.GetMatchedBetDisplayItems(matchedBets, true, this.selection);

                // 1 means the entry is still unmatched or partly matched, 2 means exit and stop
                // were just placed, 3 means released. In all of these the exit is not checked on
                // this pass.
                int entryMatchResult = EntryBetFullyMatched( unmatchedBets, matchedBets );
                if ( entryMatchResult == 2 || entryMatchResult == 3 || entryMatchResult == 1 )
                    return;

                // 1 means the exit is partly matched, so the stop is resized; 0 means fully
                // unmatched. In both cases the stop is then checked for a trigger.
                int exitResult = ExitBetMatched( unmatchedBets, matchedBets );
                if ( exitResult == 1 )
                {
                    this.AdjustStopBet();
                }
                if ( exitResult == 2 || exitResult == 3 )
                {
                    return;
                }
                else
                {
                    // Reached when the exit is still unmatched, whether fully or partly.
                    StopBetTriggered(unmatchedBets, matchedBets);
                }
            }
            else if ( this.selection == null ||
                     this.selection.Market == null )
            {
                this.ReleaseMe();
            }
        }

        /// <summary>
        /// Returns 0 when the entry has already been handled (placedBet is null), 1 when it is
        /// unmatched or partially matched, 2 when it is fully matched, and 3 when it is released. A
        /// partially matched entry is kept until the rest is matched; a refused one is released.
        /// </summary>
        int EntryBetFullyMatched(List<Bet> unmatchedBets, BetDisplayLine.BDL_List matchedBets)
        {
            // Returning 0 lets the caller go on to the exit checks.
            if (this.placedBet == null)
                return 0;

            if (placedBet.Lapsed || placedBet.Cancelled || placedBet.Voided)
            {
                ReleaseMe();
                return 3;
            }
            else if (this.placedBet.Unmatched)
            {
                return 1;
            }
            else if ( placedBet.FullyMatched )
            {
                // The exit is on the opposite side to the entry; a backed entry gets a lay exit.
                BetTypeEnum exitBetType = BetTypeEnum.B;
                if (this.placedBet.BetType == BetTypeEnum.B )
                    exitBetType = BetTypeEnum.L;

                // placedBet is cleared before the exit and stop bets are placed, so they are
                // placed only once even if later notifications arrive.
                this.placedBet = null;
                this.PlaceExitBet(exitBetType);
                this.PlaceConditionalBet(exitBetType);
                return 2; // Entry has been confirmed
            }
            else if (placedBet.Live)
            {
                return 1;
            }
            else
            {
                // Any state that is neither unmatched, fully matched nor live releases the entity.
                ReleaseMe();
                return 3;
            }
        }

        /// <summary>
        /// Returns 0 when the exit is found only among unmatched bets, 1 when it is found in both
        /// lists (partly matched), 2 when it is found only among matched bets, and 3 when it is
        /// found in neither or there is no exit bet. Results 2 and 3 release the entity.
        /// </summary>
        int ExitBetMatched(List<Bet> unmatchedBets, BetDisplayLine.BDL_List matchedBets)
        {
            // A null exit bet, for example when PlaceExitBet returned early or caught an
            // exception, releases the entity.
            if (this.exitBet == null)
            {
                ReleaseMe();
                return 3;
            }

            bool exitBetUnmatched = false;
            bool exitBetMatched = false;

            //search for the exitBet
            foreach (Bet bet in unmatchedBets)
            {
                if (bet.BetId == this.exitBet.BetId)
                {
                    exitBetUnmatched = true;
                    break;
                }
            }

            foreach (BetDisplayLine matchedBet in matchedBets)
            {
                if (this.exitBet.BetId == matchedBet.BetId)
                {
                    exitBetMatched = true;
                    break;
                }
            }

            if (exitBetUnmatched && exitBetMatched)
            {
                return 1;
            }

            if (exitBetUnmatched)
            {
                return 0;
            }

            if (exitBetMatched)
            {
                ReleaseMe();
                return 2;
            }

            ReleaseMe();
            return 3;
        }

        /// <summary>
        /// Releases the entity when the stop bet has expired, or when its id appears among the
        /// matched bets. The second check is skipped after an expiry release, because ReleaseMe
        /// sets stopBet to null.
        /// </summary>
        void StopBetTriggered(List<Bet> unmatchedBets, BetDisplayLine.BDL_List matchedBets)
        {
            if (this.stopBet != null)
            {
                if (stopBet.Expired)
                {
                    ReleaseMe();
                }
            }

            if (this.stopBet != null)
            {
                foreach (BetDisplayLine bet in matchedBets)
                {
                    if (this.stopBet.BetId == bet.BetId)
                    {
                        ReleaseMe();
                        break;
                    }
                }
            }
        }

        private void ReleaseMe()
        {
            // Removal with new delegate instances works because delegates compare equal by target
            // and method.
            Market.BetsChanged.EventHandlers -= new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketBetsChanged);
            Market.MarketClosed.EventHandlers -= new VoidEventWithParam<Market>.DataChangedDelegate<Market>(OnMarketBetsChanged);
            FenleVio.Controls.PendingBets.StopEntry.ConditionalBet.ConditionalBetCancelled.EventHandlers -= new VoidEventWithParam<Controls.PendingBets.StopEntry.ConditionalBet>.DataChangedDelegate<Controls.PendingBets.StopEntry.ConditionalBet>(OnConditionalBetCancelled);

            if (this.selection != null && this.exitBet != null && this.exitBet.Live)
            {
                // Only the exit itself is cancelled, by its id, so other unmatched bets at that
                // price stay; an exit still being placed is cancelled once the exchange takes it.
                if (this.exitBet.Confirmed)
                    this.selection.Market.Cancel(new[] { this.exitBet.BetId });
                else
                    this.exitBet.CancelWhenPlaced = true;
            }

            // Only an unexpired stop bet is cancelled, and listeners are told through
            // ConditionalBetPlaced.
            if (this.stopBet != null)
            {
                if ( ! this.stopBet.Expired )
                {
                    this.stopBet.CancelBet();
                    OcoEntity.ConditionalBetPlaced.TriggerEvent();
                }
            }

            // Clearing every reference makes a repeated release skip the cancelling steps above.
            this.placedBet = null;
            this.exitBet = null;
            this.stopBet = null;
            this.selection = null;

            RemoveOcoEntity.TriggerEvent(this);
        }

        private void PlaceExitBet(BetTypeEnum betType)
        {
            try
            {
                // Returning here leaves exitBet null, so the next exit check releases the entity.
                if (selection == null || selection.Market == null)
                    return;

                double exitStake = this.ExitStake(exitOddsPrice);

                exitBet = Ladder.SubmitBet(exitOddsPrice, exitStake, betType, false, false, hedging, selection,
                    BetfairAPIImplementations.PlaceBetSource.OCO_EXIT_BET);
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(this, "PlaceExitBet()", ex);
            }
        }

        private void PlaceConditionalBet(BetTypeEnum betType)
        {
            try
            {
                if (this.selection == null || this.selection.Market == null)
                    return;

                double exitStake = this.ExitStake(stopPrice);

                // A back stop uses a less-than-or-equal condition and a lay stop uses
                // greater-than-or-equal. The stop's stake is sized at stopPrice.
                Controls.PendingBets.PendingBetTypeEnum conditionType = Controls.PendingBets.PendingBetTypeEnum.GREATER_THAN_OR_EQUAL_CONDITION;

                if (betType == BetTypeEnum.B)
                    conditionType = Controls.PendingBets.PendingBetTypeEnum.LESS_THAN_OR_EQUAL_CONDITION;

                bool completePosition = true;
                bool verticallyFlip = true;
                // Fixed settings for every OCO stop: tick offset 1, tick window 1, complete
                // position and vertical flip both on.
                int tickOffset = 1;
                int tickWindow = 1;

                this.stopBet = new Controls.PendingBets.StopEntry.ConditionalBet(tickOffset, tickWindow, conditionType, completePosition, verticallyFlip, this.stopPrice,
                    this.thenStopPrice, exitStake, betType, false, this.hedging, this.selection);

                // The stop is added without a refresh, and ConditionalBetPlaced then tells
                // listeners that it exists.
                MainInfoPanel.Instance.PendingBetsControl.AddConditionalBetNoRefresh(this.stopBet);
                OcoEntity.ConditionalBetPlaced.TriggerEvent();
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(this, "PlaceConditionalBet()", ex);
            }
        }

        /// <summary>
        /// The stake of a bet at exitPrice. When hedging, it is stake × entry odds ÷ clamped exit
        /// odds; for example, 10 at 3.0 exiting at 2.5 gives 12.
        /// </summary>
        double ExitStake(double exitPrice)
        {
            // The price is clamped to the market's odds range first; for example, a price above
            // HighestOdds is treated as HighestOdds. Without hedging, the price does not affect
            // the result.
            if ( exitPrice > selection.Market.OddsManager.HighestOdds )
                exitPrice = selection.Market.OddsManager.HighestOdds;
            else if ( exitPrice < selection.Market.OddsManager.LowestOdds )
                exitPrice = selection.Market.OddsManager.LowestOdds;

            double exitStake = entryStake;

            if (hedging)
            {
                exitStake = (entryOddsPrice * entryStake) / exitPrice;
            }

            return exitStake;
        }

        private void OnConditionalBetCancelled(Controls.PendingBets.StopEntry.ConditionalBet bet)
        {
            // The cancelled bet must match this stop by id, selection and price before the entity
            // is released.
            if (this.stopBet != null && bet.BetId == this.stopBet.BetId &&
                this.stopBet.Selection == bet.Selection && this.stopBet.Price == bet.Price)
            {
                this.ReleaseMe();
            }
        }

        void AdjustStopBet()
        {
            if ( this.exitBet != null )
            {
                if (hedging)
                {
                    // With hedging, the amount is the exit's remaining size × exit odds ÷ stop
                    // price; for example, 6 remaining at 2.5 with a stop at 3.0 gives 5. Without
                    // hedging, it is the remaining size.
                    stopBet.Amount = (exitBet.RemainingSize * exitOddsPrice) / stopPrice;
                }
                else
                {
                    stopBet.Amount = exitBet.RemainingSize;
                }
                OcoEntity.ConditionalBetPlaced.TriggerEvent();
            }
        }     
    }
}
