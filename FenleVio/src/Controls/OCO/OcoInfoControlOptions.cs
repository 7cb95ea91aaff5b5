/*
 * Holds the persisted OCO settings. SetObject copies every value from another instance and makes
 * sure a tick list exists: when the source's list is empty, it first fills the source with offsets
 * 0 to 20 and then copies it. Initialise fills this instance's own list the same way, but only
 * when it is empty.
 */
using System.Collections.Generic;

namespace FenleVio.Controls.OCO
{
    public class OcoInfoControlOptions : Options.ObjectOptions<OcoInfoControlOptions>
    {
        public BOOL Backing = new BOOL(true);
        public BOOL Hedging = new BOOL(true);

        public EnhancedType<double> EntryOddsPrice = new EnhancedType<double>(2);
        public EnhancedType<double> ExitOddsPrice = new EnhancedType<double>(2);
        public EnhancedType<double> StopPrice = new EnhancedType<double>(2);

        public EnhancedType<Options.StakingTypeEnum> StakingType = new EnhancedType<Options.StakingTypeEnum>(Options.StakingTypeEnum.Stake);
        public List<int> Ticks = new List<int>();
        public EnhancedType<int> TickIndex = new EnhancedType<int>(0);

        protected override void SetObject(object obj)
        {
            // obj must be an OcoInfoControlOptions; otherwise the as-cast yields null and the next
            // line throws.
            OcoInfoControlOptions oico = obj as OcoInfoControlOptions;

            this.Backing.Value = oico.Backing.Value;
            this.Hedging.Value = oico.Hedging.Value;
            this.EntryOddsPrice.Value = oico.EntryOddsPrice.Value;
            this.ExitOddsPrice.Value = oico.ExitOddsPrice.Value;
            this.StopPrice.Value = oico.StopPrice.Value;
            this.StakingType.Value = oico.StakingType.Value;

            // The list is cleared before the copy, so copying replaces the ticks rather than
            // appending to them.
            this.Ticks.Clear();

            if (oico.Ticks.Count == 0)
            {
                // The defaults are written into the source's list, so the source is changed as
                // well.
                oico.Ticks.AddRange(new int[21] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
                    11,12,13,14,15,16,17,18,19,20 });
            }
            this.Ticks.AddRange(oico.Ticks);
            // With the default ticks, an index of 0 selects an offset of 0.
            this.TickIndex.Value = oico.TickIndex.Value;
        }

        public void Initialise()
        {
            // An existing non-empty list is kept as it is.
            if (this.Ticks.Count == 0)
            {
                this.Ticks.AddRange(new int[21] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
                    11,12,13,14,15,16,17,18,19,20 });
            }
        }

        protected override OcoInfoControlOptions NewObjectOptions()
        {
            return new OcoInfoControlOptions();
        }
    }
}
