using System;

namespace Branelor.Multiwell.Pipet.Utilities
{
    /// <summary>
    /// Collection of mathematical functions used to calculate dilutions and their transition steps.
    /// </summary>
    public static class DilutionMath
    {
        /// <summary>
        /// Get diluent volume for mixing a compound with a given volume and concentration to a target concentration
        /// W = A * (C - Concentration_total) / Concentration_total
        /// </summary>
        public static double GetDiluentVolume(double substanceVolume, double substanceConcentration, double targetConcentration)
        {
            // Example: 10 units at concentration 100 brought to 20 need 10*(100-20)/20 = 40 units
            // of diluent. A target concentration of 0 divides by zero.
            return substanceVolume * (substanceConcentration - targetConcentration) / targetConcentration;
        }

        /// <summary>
        ///Get transfer volume required to reach a specified total volume of compound
        /// A = Concentration_total / Concentration_original * W
        /// </summary>
        public static double GetSubstanceVolumeFromTargetVolume(double targetVolume, double substanceConcentration, double targetConcentration)
        {
            return targetConcentration / substanceConcentration * targetVolume;
        }

        /// <summary>
        /// Get transfer volume for a given diluent dispense volume and mix ratio.
        /// A = Concentration_target / (Concentration_original - Concentration_target) * W
        /// </summary>
        public static double GetSubstanceVolumeFromDiluentVolume(double diluentVolume, double substanceConcentration, double targetConcentration)
        {
            // Example: 40 units of diluent, source 100 and target 20 give 20/80*40 = 10 units of
            // substance.
            return targetConcentration / (substanceConcentration - targetConcentration) * diluentVolume;
        }

        /// <summary>
        /// Estimate number of intermediate steps needed to reach a given dilute factor (0..1)
        /// given a target volume and two pipette min and max volumes.
        /// </summary>
        public static int EstimateNumberOfIntermediateSteps(double dilutionFactor, long targetVolume, long pipetteMinVolume, long pipetteMaxVolume)
        {
            // Throws for factors outside (0, 1] and for target volumes below the pipette minimum,
            // since both make the logarithm ratio invalid.
            if (dilutionFactor <= 0 || dilutionFactor > 1)
            {
                throw new ArgumentException("dilutionFactor has to be between 0 (exclusive) and 1!");
            }

            if (targetVolume < pipetteMinVolume)
            {
                throw new ArgumentException("targetVolume has to be larger than minimum Pipette volume");
            }

            // Each step is assumed to dilute by at most min/(volume+min), so the step count is
            // log(factor)/log(ratio), rounded up, minus one, with a floor of 0. Example: factor
            // 0.001, min 10, target 90 gives ratio 0.1, which is 3 steps, so 2 intermediate steps.
            var estimateMinVolume = Math.Max(0, (int)Math.Ceiling(Math.Log(dilutionFactor) / Math.Log((double)pipetteMinVolume / (targetVolume + pipetteMinVolume))) - 1);
            var estimateMaxVolume = Math.Max(0, (int)Math.Ceiling(Math.Log(dilutionFactor) / Math.Log((double)pipetteMinVolume / (pipetteMaxVolume + pipetteMinVolume))) - 1);

            // also fall back to upper minimum number of steps
            // if there are multi and single pipette the multi pipette will have larger volumes
            // so we take the minimum number of steps for it
            return Math.Min(estimateMinVolume, estimateMaxVolume);
        }

        /// <summary>
        /// Calculate the minimum dilution factor for a Plate. Note that this does not exactly reflect the scaling of dilution factor.
        /// Even though we scale volumes linearly the dilution factor is still a quadratic curve.
        /// </summary>
        public static double MinimumDilutionFactorForVolumeScaling(long pipetteMinVolume, long maxWellVolume)
        {
            return (double)pipetteMinVolume / maxWellVolume;
        }

        /// <summary>
        /// Calculates the maximum linear dilution factor for a given source well by using volume scaling.
        /// </summary>
        public static double GetMaximumDilutionFactorForWell(long pipetteMinVolume, long maxWellVolume, long sourceWellFreeVolume)
        {
            // The diluent space is capped by both the free well volume and the well capacity left
            // after the minimum pipette volume; for example, min 10, max 200 and free 100 give
            // 100/110.
            var scaledMinVolume = Math.Min(maxWellVolume - pipetteMinVolume, sourceWellFreeVolume);
            return (double)scaledMinVolume / (scaledMinVolume + pipetteMinVolume);
        }

        public static long GetMixConcentrationNonCumulative(long targetConcentrationInMeaWell,
            long targetVolumeInMeaWell, 
            long transferVolumeToMeaWell, 
            bool firstConsolidateThenDispense)
        {
            // When consolidating first, the transferred volume alone must bring the full target
            // volume to target concentration. Otherwise the transfer is added on top of
            // targetVolume, so the mix must be stronger. Example: 10 at volume 90 with transfer 10
            // gives 90 or 100.
            return firstConsolidateThenDispense
                ? (long)Math.Round((double)targetConcentrationInMeaWell * targetVolumeInMeaWell / transferVolumeToMeaWell)
                : (long)Math.Round((double)targetConcentrationInMeaWell * (targetVolumeInMeaWell + transferVolumeToMeaWell) / transferVolumeToMeaWell);
        }

        public static long GetMixConcentrationCumulative(long targetConcentrationInMeaWell,
            long previousConcentrationInMeaWell, 
            long targetVolumeInMeaWell,
            long transferVolumeToMeaWell, 
            bool firstConsolidateThenDispense)
        {
            // Subtracts the compound already in the well from the previous dose before computing
            // the transfer concentration; a transfer volume of 0 divides by zero.
            return firstConsolidateThenDispense
                ? (long)Math.Round(
                    ((double)targetConcentrationInMeaWell * targetVolumeInMeaWell 
                    - previousConcentrationInMeaWell * (targetVolumeInMeaWell - transferVolumeToMeaWell))
                    / transferVolumeToMeaWell)
                : (long)Math.Round(
                    ((double)targetConcentrationInMeaWell * (targetVolumeInMeaWell + transferVolumeToMeaWell) 
                    - previousConcentrationInMeaWell * targetVolumeInMeaWell) 
                    / transferVolumeToMeaWell);
        }
    }
}
