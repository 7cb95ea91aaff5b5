namespace FenleVio.Controls.InRunning
{
    /// <summary>
    /// How the stake buttons paint their background (InRunningStakeButton.OnPaintBackground).
    /// </summary>
    public enum StakeButtonOptionsEnum
    {
        LogStakes,
        LinearStakes,
        Priced1Up,
        PricedUpDown
    }

    /// <summary>
    /// The stake and staking type of one stake button, broadcast when the button is left-clicked.
    /// </summary>
    public class StakeButtonValue
    {
        public double Stake;
        public FenleVio.Options.StakingTypeEnum StakingType = FenleVio.Options.StakingTypeEnum.Stake;

        public StakeButtonValue Copy()
        {
            return new StakeButtonValue { Stake = Stake, StakingType = StakingType };
        }

        public override string ToString()
        {
            return Stake + " (" + StakingType.ToString().Replace('_', ' ') + ")";
        }
    }
}
