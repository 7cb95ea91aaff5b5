using System;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Options;
using BetTypeEnum = BetfairAPI.Betfair.Sports.Exchange.BetTypeEnum;

namespace FenleVio.Controls
{
    /// <summary>
    /// A box for an amount to bet, read as a stake, a liability or a profit according to
    /// StakingType. The amount is rounded to 2 places.
    /// </summary>
    public class StakeControl : TextBox
    {
        public readonly EnhancedType<StakingTypeEnum> StakingType = new EnhancedType<StakingTypeEnum>(StakingTypeEnum.Stake);
        public readonly VoidEvent OnStakeChange = new VoidEvent();
        double stake;

        public StakeControl()
        {
            StakingType.OnChanged.EventHandlers += () => BackColor = StakingTypeBackColorLight(StakingType.Value);
            BackColor = StakingTypeBackColorLight(StakingType.Value);
            Stake = 2;
        }

        public double Stake
        {
            get { return stake; }
            set
            {
                bool changed = SetStake(value);
                Text = stake.ToString("0.##");
                if (changed)
                    OnStakeChange.TriggerEvent();
            }
        }

        bool SetStake(double value)
        {
            value = Math.Round(value, 2);
            if (value == stake)
                return false;
            stake = value;
            return true;
        }

        /// <summary>
        /// A typed number becomes the stake at once; the text is tidied when the box is left.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            double value;
            if (double.TryParse(Text, out value) && value >= 0 && SetStake(value))
                OnStakeChange.TriggerEvent();
            base.OnTextChanged(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            Text = stake.ToString("0.##");
            base.OnLeave(e);
        }

        public static Color StakingTypeBackColorLight(StakingTypeEnum type)
        {
            switch (type)
            {
                case StakingTypeEnum.Liability: return Color.MistyRose;
                case StakingTypeEnum.Profit: return Color.Honeydew;
                default: return Color.White;
            }
        }

        public static Color StakingTypeBackColorDark(StakingTypeEnum type)
        {
            switch (type)
            {
                case StakingTypeEnum.Liability: return Color.LightCoral;
                case StakingTypeEnum.Profit: return Color.LightGreen;
                default: return Color.Silver;
            }
        }

        /// <summary>
        /// The stake to send for an amount: a Stake as it is; a Liability is the stake of a back,
        /// or liability / (price - 1) for a lay; a Profit is the stake of a lay, or
        /// profit / (price - 1) for a back.
        /// </summary>
        public static double GetEnhancedStake(BetTypeEnum betType, Market market, double price, double stake, StakingTypeEnum stakingType)
        {
            if (price <= 1)
                return stake;
            if ((stakingType == StakingTypeEnum.Liability && betType == BetTypeEnum.L) || (stakingType == StakingTypeEnum.Profit && betType == BetTypeEnum.B))
                return Math.Round(stake / (price - 1), 2);
            return stake;
        }
    }
}
