using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.Betfair.Sports.Exchange;
using BetfairAPI.DataRequests.MarketOperations;

namespace FenleVio.CoreDataTypes
{
    public static class BetfairAPIImplementations
    {
        /// <summary>
        /// What asked for a bet.
        /// </summary>
        public enum PlaceBetSource
        {
            OCO_ENRTY_BET,
            OCO_EXIT_BET,
            MARKET_STATUS_CONTROL_CLICK,
            CONDITIONAL_BET
        }

        /// <summary>
        /// A bet sent to the exchange, kept up to date on the market's thread: first by the
        /// exchange's answer (the BetId, or the Error of a refused bet), then by each refresh that
        /// lists the order. Until the exchange answers, BetId is a local id ("P1", ...) under which
        /// the bet is listed in its runner's UnmatchedBets.
        /// </summary>
        public class PlaceBet
        {
            static int localIds;

            public readonly Selection Selection;
            public readonly double Price;
            public readonly double Size;
            public readonly BetTypeEnum BetType;
            public readonly PlaceBetSource Source;

            public string BetId { get; private set; }

            /// <summary>
            /// The exchange's error code when it refused the bet; null otherwise.
            /// </summary>
            public string Error { get; private set; }

            internal bool Confirmed { get; private set; }
            internal bool CancelWhenPlaced;
            internal bool Pending = true;
            long answerSequence;
            RunnerOrder order;

            internal PlaceBet(Selection selection, double price, double size, BetTypeEnum betType, PlaceBetSource source)
            {
                Selection = selection;
                Price = price;
                Size = size;
                BetType = betType;
                Source = source;
                BetId = "P" + (++localIds);
            }

            internal void Answered(PlaceOrderAnswer answer)
            {
                Error = answer.Error;
                Pending = Error == null;
                Confirmed = Error == null;
                if (Confirmed)
                    BetId = answer.BetId;
                answerSequence = answer.Sequence;
            }

            /// <summary>
            /// Reads the order from the runner's last refresh; true when the bet stops being pending.
            /// A refresh sent after the answer that does not list the order ends it.
            /// </summary>
            internal bool Seen(long refreshSequence)
            {
                var o = Confirmed ? Selection.BetManager.Orders.Find(x => x.BetId == BetId) : null;
                bool wasPending = Pending;
                if (o != null)
                    order = o;
                if (o != null || (Confirmed && refreshSequence > answerSequence))
                    Pending = false;
                return wasPending && !Pending;
            }

            public bool Lapsed
            {
                get { return order != null && order.SizeRemaining <= 0 && order.SizeLapsed > 0; }
            }

            public bool Cancelled
            {
                get { return order != null && order.SizeRemaining <= 0 && order.SizeCancelled > 0; }
            }

            public bool Voided
            {
                get { return order != null && order.SizeVoided > 0; }
            }

            /// <summary>
            /// True while nothing of the stake is matched yet: being placed, or whole on the book.
            /// A partly matched bet is neither Unmatched nor FullyMatched.
            /// </summary>
            public bool Unmatched
            {
                get { return Live && (order == null || order.SizeMatched <= 0); }
            }

            /// <summary>
            /// True while part of the stake may still be matched: being placed, or a remainder on
            /// the book.
            /// </summary>
            internal bool Live
            {
                get { return Error == null && (Pending || (order != null && order.SizeRemaining > 0)); }
            }

            public bool FullyMatched
            {
                get { return order != null && order.SizeRemaining <= 0 && order.SizeMatched >= order.Size - 0.005; }
            }

            public double SizeMatched
            {
                get { return order == null ? 0 : order.SizeMatched; }
            }

            public double RemainingSize
            {
                get { return order != null ? order.SizeRemaining : (Unmatched ? Size : 0); }
            }
        }
    }
}
