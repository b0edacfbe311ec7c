/*
 * The first step of a dilution chain. It has no previous step, so it stores its own source plate,
 * plate ID, well position and concentration instead of deriving them. It is built either from a
 * compound's stock concentration or from a given concentration.
 */
namespace Branelor.Multiwell.Settings.Pipetting
{
    public class InitialPrepareStep : PrepareStep
    {
        public override int SourcePlateID { get; set; }
        public override InfoLabware SourcePlate { get; set; }
        public override (int, int) SourcePlateWellPosition { get; set; }
        public override long SourceConcentration { get; protected set; }


        public InitialPrepareStep(Compound compound) : base(null)
        {
            this.SourceConcentration = compound.StockConcentration;
        }

        public InitialPrepareStep(long sourceConcentration) : base(null)
        {
            this.SourceConcentration = sourceConcentration;
        }

        /// <summary>
        /// Gives a fresh step with the same source fields but no target values and no intermediate
        /// steps, to start a sub-chain.
        /// </summary>
        public override PrepareStep CreateInitialIntermediateStep()
        {
            return new InitialPrepareStep(SourceConcentration)
            {
                SourcePlate = this.SourcePlate,
                SourcePlateID = this.SourcePlateID,
                SourcePlateWellPosition = this.SourcePlateWellPosition,
            };
        }
    }
}
