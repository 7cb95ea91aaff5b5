using System;
using System.Collections.Generic;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// The Betfair price ladder: 1.01-2 by 0.01, 2-3 by 0.02, 3-4 by 0.05, 4-6 by 0.1, 6-10 by 0.2,
    /// 10-20 by 0.5, 20-30 by 1, 30-50 by 2, 50-100 by 5, 100-1000 by 10.
    /// </summary>
    public class OddsManager
    {
        static readonly double[] bounds = { 1.01, 2, 3, 4, 6, 10, 20, 30, 50, 100, 1000 };
        static readonly double[] steps = { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10 };
        static readonly List<double> ladder = Build();

        static List<double> Build()
        {
            var prices = new List<double>();
            for (int i = 0; i < steps.Length; i++)
                for (double p = bounds[i]; p < bounds[i + 1] - 1e-9; p = Math.Round(p + steps[i], 2))
                    prices.Add(p);
            prices.Add(bounds[bounds.Length - 1]);
            return prices;
        }

        public double HighestOdds
        {
            get { return 1000; }
        }

        public double LowestOdds
        {
            get { return 1.01; }
        }

        /// <summary>
        /// The next ladder price above the price (HighestOdds at the top).
        /// </summary>
        public double NextIncrement(double price)
        {
            foreach (var p in ladder)
                if (p > price + 1e-9)
                    return p;
            return HighestOdds;
        }

        /// <summary>
        /// The next ladder price below the price (LowestOdds at the bottom).
        /// </summary>
        public double PreviousIncrement(double price)
        {
            for (int i = ladder.Count - 1; i >= 0; i--)
                if (ladder[i] < price - 1e-9)
                    return ladder[i];
            return LowestOdds;
        }

        /// <summary>
        /// The ladder price nearest to the price.
        /// </summary>
        public double Round(double price)
        {
            double best = LowestOdds;
            foreach (var p in ladder)
                if (Math.Abs(p - price) < Math.Abs(best - price))
                    best = p;
            return best;
        }
    }
}
