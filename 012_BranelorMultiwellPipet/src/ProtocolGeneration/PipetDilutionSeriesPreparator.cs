using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Pipet.Utilities;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    public class PipetDilutionSeriesPreparator
    {
        PipetAutomationSettings settings;

        public PipetDilutionSeriesPreparator(PipetAutomationSettings set)
        {
            settings = set;
        }

        /// <summary>
        /// Returns the target concentration required for a prepare step.
        /// </summary>
        /// <param name="targetConcentrationInMeaWell">The target concentration in the MEA well picomole per liter.</param>
        /// <param name="previousConcentrationInMeaWell">The target concentration of the previous dose step.</param>
        /// <returns>Target concentration of the prepare step.</returns>
        private long GetTargetConcentrationForPrepareStep(long targetConcentrationInMeaWell, long previousConcentrationInMeaWell)
        {
            return settings.CumulativeDilutionSeries ?
                DilutionMath.GetMixConcentrationCumulative(targetConcentrationInMeaWell, previousConcentrationInMeaWell, settings.TargetVolumePerMeaWell, settings.TransferVolumeToMeaWell, settings.FirstConsolidateThenDispense) :
                DilutionMath.GetMixConcentrationNonCumulative(targetConcentrationInMeaWell, settings.TargetVolumePerMeaWell, settings.TransferVolumeToMeaWell, settings.FirstConsolidateThenDispense);
        }

        /// <summary>
        /// Computes a list of prepare steps, considering maximum transferable volumes and available mix plate well volumes.
        /// </summary>
        /// <param name="compound">The compound specified for the protocol.</param>
        /// <returns>List of prepare steps.</returns>
        public List<PrepareStep> ComputePreparationSeries(Compound compound)
        {
            // Highest dose first: the first series entry is dropped, the rest are reversed, and a
            // trailing wash-out entry (if any) is dropped too.
            var transferPipette = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single);
            var doses = compound.DilutionSeries.Skip(1).Reverse().Skip(compound.DilutionSeries.HasWashOutPhase ? 1 : 0).ToList();
            var targetVolumes = new Dictionary<int, long>();
            // Each key is the dose's index in doses, which is also the index of its prepare step
            // in the returned list.
            for (int i = 0; i < doses.Count; i++)
            {
                targetVolumes[i] = GetTargetVolumeForDose(compound, doses[i].Label, transferPipette);
            }
            // Control steps are neither volume-corrected nor given intermediate steps.
            if (compound.IsControl)
            {
                return GeneratePrepareStepsControl(compound, doses, targetVolumes);
            }
            var steps = GeneratePrepareSteps(compound, doses, targetVolumes, transferPipette);
            // Walked from the last step back, so each step's Next already has its final transfer
            // volume when the step is sized to supply it.
            for (int i = steps.Count - 1; i >= 0; i--)
            {
                CorrectVolumeOrAddIntermediateSteps(compound, steps[i], transferPipette, targetVolumes[i]);
            }
            // If a step's transfer volume grew, its predecessor must now supply more, so that
            // predecessor is queued again. The loop ends once no step's transfer volume increases.
            var queue = new Queue<PrepareStep>();
            foreach (var step in steps)
            {
                queue.Enqueue(step);
            }
            while (queue.Count > 0)
            {
                var step = queue.Dequeue();
                // IndexOf works here because a step's Previous is the preceding element of steps.
                if (CorrectStep(step, targetVolumes[steps.IndexOf(step)], transferPipette) && step.Previous != null)
                {
                    queue.Enqueue(step.Previous);
                }
            }
            return steps;
        }

        /// <summary>
        /// Corrects a prepare step for given target volume and relevant preceding prepare step.
        /// </summary>
        /// <param name="step">Prepare step to correct.</param>
        /// <param name="targetVolume">Target volume that should be reached by the step.</param>
        /// <param name="transferPipette">Pipette used.</param>
        /// <returns>True if corrected, else false.</returns>
        private bool CorrectStep(PrepareStep step, long targetVolume, InfoPipette transferPipette)
        {
            // The last step has no Next and so keeps nothing back for a following step.
            var neededVolumeForNextStep = step.Next?.TransferVolume ?? 0;
            return step.HasIntermediateSteps ?
                CorrectStepWithIntermediateSteps(step, targetVolume, transferPipette) :
                CorrectStep(step, targetVolume, neededVolumeForNextStep, transferPipette);
        }

        /// <summary>
        /// Correct a prepare step with subsequent intermediate steps in reverse order, adapting the stock concentrations to correct the overall step volume.
        /// </summary>
        /// <param name="step">Prepare step to correct.</param>
        /// <param name="targetVolume">Target volume that should be reached by the step.</param>
        /// <param name="transferPipette">Pipette used.</param>
        /// <returns>True if corrected, else false.</returns>
        bool CorrectStepWithIntermediateSteps(PrepareStep step, long targetVolume, InfoPipette transferPipette)
        {
            // Intermediate steps are corrected from the last back to the first, each sized to feed
            // its successor.
            var currentStep = step.IntermediateSteps.Last();
            var neededVolumeForNextStep = step.Next?.TransferVolume ?? 0;
            while (CorrectStep(currentStep, targetVolume, neededVolumeForNextStep, transferPipette))
            {
                // The chain grew all the way to its first step, so the step before the whole group
                // must be corrected too.
                if (currentStep.Previous == null)
                {
                    step.SignalIntermediateSteps();
                    return true;
                }
                neededVolumeForNextStep = currentStep.TransferVolume;
                currentStep = currentStep.Previous;
            }
            // Whether or not the walk stopped early, the intermediate steps changed and are
            // signalled.
            step.SignalIntermediateSteps();
            return false;
        }

        /// <summary>
        /// Correct a prepare step, adaptig the volume to considering the next prepare step or a target volume.
        /// </summary>
        /// <param name="step">Prepare step to correct.</param>
        /// <param name="targetVolume">Target volume that should be reached by the step.</param>
        /// <param name="neededVolumeForNextStep">Volume that the stock in the plate or well should have after this prepare step, for the following prepare step.</param>
        /// <param name="transferPipette">Pipette used.</param>
        /// <returns>True if corrected, else false.</returns>
        bool CorrectStep(PrepareStep step, long targetVolume, long neededVolumeForNextStep, InfoPipette transferPipette)
        {
            // Starts from the current transfer volume and grows it only if the well would fall
            // short.
            var diluentVolume = DilutionMath.GetDiluentVolume(step.TransferVolume, step.SourceConcentration, step.TargetConcentration);
            var substanceVolume = step.TransferVolume;
            // After giving neededVolumeForNextStep to the next step, the well must still hold
            // targetVolume.
            if (diluentVolume + substanceVolume - neededVolumeForNextStep < targetVolume)
            {
                substanceVolume = ((long)Math.Ceiling(DilutionMath.GetSubstanceVolumeFromTargetVolume(targetVolume + neededVolumeForNextStep, step.SourceConcentration, step.TargetConcentration)));
                // The substance volume can never exceed what one source well can hold.
                substanceVolume = Math.Min(substanceVolume, step.SourcePlate.UsableWellVolume);
                diluentVolume = DilutionMath.GetDiluentVolume(substanceVolume, step.SourceConcentration, step.TargetConcentration);
            }
            // Diluent must be at least the pipette's minimal sensible volume, unless there is no
            // dilution (equal concentrations) and so no diluent at all.
            if (diluentVolume < transferPipette.MinimalSensibleVolume && step.SourceConcentration != step.TargetConcentration)
            {
                diluentVolume = transferPipette.MinimalSensibleVolume;
                substanceVolume = ((long)Math.Ceiling(DilutionMath.GetSubstanceVolumeFromDiluentVolume(diluentVolume, step.SourceConcentration, step.TargetConcentration)));
            }
            // Substance is raised to the pipette minimum last, after the diluent rule, so both
            // transfers end up pipettable.
            if (substanceVolume < transferPipette.MinimalSensibleVolume)
            {
                substanceVolume = transferPipette.MinimalSensibleVolume;
                diluentVolume = DilutionMath.GetDiluentVolume(substanceVolume, step.SourceConcentration, step.TargetConcentration);
            }
            // Overfilling the target well leaves the step unchanged and reports no growth, so
            // nothing upstream is requeued.
            if (step.TargetPlate != null && diluentVolume + substanceVolume > step.TargetPlate.UsableWellVolume)
            {
                return false;
            }
            else
            {
                var previousSubstanceVolume = step.TransferVolume;
                // Transfer volume follows from TargetVolume, so it is read before and after this
                // assignment.
                step.TargetVolume = ((long)Math.Round(diluentVolume + substanceVolume));
                // True only when the transfer volume grew, which means the source step must now
                // supply more.
                return previousSubstanceVolume < step.TransferVolume;
            }
        }

        /// <summary>
        /// Generates all the prepare steps needed to generate dilution series based on the given compound. One prepare step is create for each dose in the dilution series.
        /// </summary>
        /// <param name="compound">Compound.</param>
        /// <param name="doses">Doses of the compound, in picomoles.</param>
        /// <param name="targetVolumes">Target volumes, for each dose.</param>
        /// <param name="transferPipette">Pipette used to transfer compound.</param>
        /// <returns>List of prepare steps.</returns>
        List<PrepareStep> GeneratePrepareSteps(Compound compound, List<InfoDose> doses, Dictionary<int, long> targetVolumes, InfoPipette transferPipette)
        {
            var steps = new List<PrepareStep>();
            var firstStep = new InitialPrepareStep(compound);
            // The last dose has no following dose and passes 0, both here and in the loop.
            var nextDoseValue = doses.Count > 1 ? doses[1].DoseInPicoMole : 0;
            firstStep.TargetConcentration = GetTargetConcentrationForPrepareStep(doses[0].DoseInPicoMole, nextDoseValue);
            firstStep.SourcePlate = settings.CompoundHolder; 
            firstStep.TargetPlate = settings.MixingPlate;
            firstStep.TargetVolume = targetVolumes[0];
            firstStep.AssociatedWellSetID = GetWellSetID(compound, doses[0].Label);
            // If first step requires compound stock more than what is available in the source plate well, intermediate steps need to be added if possible.
            if (firstStep.TransferVolume == 0)
            {
                CorrectVolumeOrAddIntermediateSteps(compound, firstStep, transferPipette, targetVolumes[0]);
            }
            steps.Add(firstStep);
            for (int i = 1; i < doses.Count; i++)
            {
                // Each step draws from the previous step's mixing well, forming a serial chain.
                var step = new PrepareStep(steps[i - 1]);
                nextDoseValue = i == doses.Count - 1 ? 0 : doses[i + 1].DoseInPicoMole;
                step.TargetConcentration = GetTargetConcentrationForPrepareStep(doses[i].DoseInPicoMole, nextDoseValue);
                step.TargetPlate = settings.MixingPlate;
                step.TargetVolume = targetVolumes[i];
                step.AssociatedWellSetID = GetWellSetID(compound, doses[i].Label);
                // If prepare step requires the previous prepare step to have more volume than the plate well can possibly hold, intermediate steps need to be added if possible.
                if (step.TransferVolume == 0)
                {
                    CorrectVolumeOrAddIntermediateSteps(compound, step, transferPipette, targetVolumes[i]);
                }
                steps.Add(step);
            }
            return steps;
        }

        /// <summary>
        /// Generates prepare steps for control. In this case, source volumes are fully transferred and there are no serial dilutions.
        /// </summary>
        /// <param name="compound">Control compound.</param>
        /// <param name="doses">Doses of the compound.</param>
        /// <param name="targetVolumes">Target volumes, for each dose.</param>
        /// <returns>List of prepare steps.</returns>
        List<PrepareStep> GeneratePrepareStepsControl(Compound compound, List<InfoDose> doses, Dictionary<int, long> targetVolumes)
        {
            var steps = new List<PrepareStep>();
            var firstStep = new InitialPrepareStep(compound);
            // Control wells receive undiluted stock; each dose gets its own step straight from the
            // compound holder.
            firstStep.TargetConcentration = compound.StockConcentration; // due to volume related aspects, the solvent gets directly added in the control wells, and will not be used to dilute the substance.
            firstStep.SourcePlate = settings.CompoundHolder;
            firstStep.TargetPlate = settings.MixingPlate;
            firstStep.TargetVolume = targetVolumes[0];
            firstStep.AssociatedWellSetID = GetWellSetID(compound, doses[0].Label);
            steps.Add(firstStep);
            for (int i = 1; i < doses.Count; i++)
            {
                var step = new InitialPrepareStep(compound);
                step.TargetConcentration = compound.StockConcentration;// due to volume related aspects, the solvent gets directly added in the control wells, and will not be used to dilute the substance.
                step.SourcePlate = settings.CompoundHolder;
                step.TargetPlate = settings.MixingPlate;
                step.TargetVolume = targetVolumes[i];
                step.AssociatedWellSetID = GetWellSetID(compound, doses[i].Label);
                steps.Add(step);
            }
            return steps;
        }

        long GetTargetVolumeForDose(Compound compound, string dose, InfoPipette pipette)
        {
            // In a cumulative series every dose goes into all of the compound's wells. Otherwise
            // only the wells of a "Control, dose" series (plus wash-out) are counted.
            int wellsPrepped = compound.WellIDs.Count;
            if (!settings.CumulativeDilutionSeries)
            {
                // Get the wells that would be prepared by each dose.
                var doseSeries = new DilutionSeries($"Control, {dose}", compound.DilutionSeries.SeriesType);
                if (compound.DilutionSeries.HasWashOutPhase)
                {
                    doseSeries.AddWashOut();
                }
                wellsPrepped = compound.GetWellsWithSeries(doseSeries).Count;
            }
            // Example: transfer 10 per well, 8 wells, 20 % grace gives 10 × 8 × 1.2 = 96. The
            // result is never below the pipette's minimal sensible volume.
            return Math.Max((long)Math.Round(settings.TransferVolumeToMeaWell * wellsPrepped * (1d + settings.PrepareWellVolumeGraceFactorInPercent / 100d)), pipette.MinimalSensibleVolume);
        }

        /// <summary>
        /// Get well set id for a dilution series.
        /// </summary>
        /// <param name="compound">Compound related to the well set.</param>
        /// <param name="dose">Dose for constructing well set ID, if not cumulative.</param>
        /// <returns>Well set id.</returns>
        string GetWellSetID(Compound compound, string dose)
        {
            // Non-cumulative series get one well set per dose, so the dose label is appended.
            return settings.CumulativeDilutionSeries ? compound.CompoundID : compound.CompoundID + ", " + dose;
        }

        /// <summary>
        /// Correct a prepare step if it requires more substance than can be transferred by the pipette, or is not within the capacity of the source or target plates.
        /// </summary>
        /// <param name="compound">Compound of the prepare step.</param>
        /// <param name="prepStep">Prepare step to correct.</param>
        /// <param name="pipette">Pipette used for the transfer.</param>
        /// <param name="targetWellVolume">Target volume in the well.</param>
        internal void CorrectVolumeOrAddIntermediateSteps(Compound compound, PrepareStep prepStep, InfoPipette pipette, long targetWellVolume)
        {
            long availableWellVolume;
            // The usable volume of an intermediate source well is reduced by what the previous
            // step already put there.
            if (prepStep.SourcePlate.Type != InfoLabware.enLabwareType.CompoundHolder)
            { // must be intermediate, else would have thrown exception earlier.
                availableWellVolume = prepStep.SourcePlate.UsableWellVolume - prepStep.Previous.TargetVolume;
            }
            else
            {
                availableWellVolume = compound.HasUnrestrictedVolume ? prepStep.SourcePlate.UsableWellVolume : compound.MaxVolume;
                // Compares amounts of substance (volume × concentration): what this step and its
                // successor need against what the source well holds.
                if ((targetWellVolume + (prepStep.Next?.TransferVolume ?? 0)) * prepStep.TargetConcentration > availableWellVolume * prepStep.SourceConcentration)
                {
                    throw new Exception($"Not enough substance to perform the dilution for compound {compound.CompoundID}!");
                }
            }
            // Zero or negative means the previous step already fills the source well.
            if (availableWellVolume <= 0)
            {
                throw new Exception("The mix plate volume is too small for the dilution step! Please choose a mix plate with larger volume.");
            }
            // No dilution, so the volume is simply this well's target plus what the next step
            // draws.
            if (prepStep.TargetConcentration == prepStep.SourceConcentration)
            {
                prepStep.TargetVolume = targetWellVolume + (prepStep.Next?.TransferVolume ?? 0);
            }
            else if (!double.IsInfinity(prepStep.DilutionFactor) && prepStep.DilutionFactor > DilutionMath.GetMaximumDilutionFactorForWell(pipette.MinimalSensibleVolume, prepStep.TargetPlate.UsableWellVolume, availableWellVolume))
            {
                throw new Exception("Can't correct volume, the dilution step is too small! Please choose a mix plate with larger volume or use a dilution series with larger steps.");
            }
            else
            {
                double targetVolume = prepStep.TargetVolume;
                if (prepStep.Next != null)
                {
                    targetVolume = targetWellVolume + prepStep.Next.TransferVolume;
                }
                // Large enough factors are handled by scaling the volume up; smaller ones need
                // intermediate dilution steps.
                if (prepStep.DilutionFactor >= DilutionMath.MinimumDilutionFactorForVolumeScaling(pipette.MinimalSensibleVolume, prepStep.TargetPlate.UsableWellVolume))
                {
                    prepStep.TargetVolume = StretchStepVolume(targetVolume, prepStep, pipette);
                }
                else
                {
                    // The target volume is set before estimating, because the estimate depends on
                    // it.
                    prepStep.TargetVolume = (long)(Math.Round(targetVolume));
                    int neededSteps = DilutionMath.EstimateNumberOfIntermediateSteps(prepStep.DilutionFactor, prepStep.TargetVolume, pipette.MinimalSensibleVolume, pipette.VolumeInMicroLiters);
                    // A result of zero or less means no step count works, so the step cannot be
                    // allocated.
                    if (neededSteps > 0)
                    {
                        AddIntermediateSteps(prepStep, neededSteps, pipette);
                    }
                    else
                    {
                        throw new Exception("Can't find a sensible way to allocate the Prepare step");
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the volume of the prepare step, scaled up so that the transfer volume reaches the minimal sensible volume of the pipette.
        /// </summary>
        /// <param name="targetVolume">Target volume in well.</param>
        /// <param name="step">Prepare step to correct.</param>
        /// <param name="pipette">Pipette used for the transfer.</param>
        /// <returns>Prepare step volume.</returns>
        static long StretchStepVolume(double targetVolume, PrepareStep step, InfoPipette pipette)
        {
            // Example: if the unstretched transfer is 2 and the minimum is 5, the volume is scaled
            // by 2.5. A transfer already at or above the minimum leaves the volume unchanged.
            var transferVolumeWithoutStretching = PrepareStep.ComputeTransferVolume(step.SourceConcentration, step.TargetConcentration, targetVolume);
            var inverseVolumeScalingFactor = (double)pipette.MinimalSensibleVolume / transferVolumeWithoutStretching;
            return inverseVolumeScalingFactor < 1 ? (long)Math.Round(targetVolume) : (long)Math.Round(inverseVolumeScalingFactor * targetVolume);
        }

        internal void AddIntermediateSteps(PrepareStep step, int n, InfoPipette pipette)
        {
            // Rebuilding the chain replaces any earlier intermediate steps.
            step.IntermediateSteps.Clear();
            // n intermediate steps plus a final step make n + 1 equal stages whose factors
            // multiply to the overall one. For example, an overall factor of 1000 with n = 2 gives
            // 10 per stage.
            double dilutionFactorIntermediate = Math.Pow(step.DilutionFactor, 1.0 / (n + 1));
            for (int i = 0; i < n; i++)
            {
                PrepareStep intermediateStep = i == 0 ? step.CreateInitialIntermediateStep() : new PrepareStep(step.IntermediateSteps[i - 1]);
                // The rounding here can drift, so the final step below sets the exact target
                // concentration.
                intermediateStep.TargetConcentration = (long)Math.Round((dilutionFactorIntermediate * intermediateStep.SourceConcentration));
                intermediateStep.TargetVolume = step.TargetVolume;
                intermediateStep.TargetPlate = settings.MixingPlate;
                if (intermediateStep.TransferVolume < pipette.MinimalSensibleVolume)
                {
                    intermediateStep.TargetVolume = StretchStepVolume(intermediateStep.TargetVolume, intermediateStep, pipette);
                }
                step.IntermediateSteps.Add(intermediateStep);
            }
            // The last stage draws from the last intermediate well and ends at the step's own
            // target concentration.
            PrepareStep lastStep = new PrepareStep(step.IntermediateSteps.LastOrDefault());
            lastStep.TargetConcentration = step.TargetConcentration;
            lastStep.TargetVolume = step.TargetVolume;
            if (lastStep.TransferVolume < pipette.MinimalSensibleVolume)
            {
                lastStep.TargetVolume = StretchStepVolume(lastStep.TargetVolume, lastStep, pipette);
                // The parent step takes the stretched volume so that later corrections use the
                // real size.
                step.TargetVolume = lastStep.TargetVolume;
            }
            step.IntermediateSteps.Add(lastStep);
            step.SignalIntermediateSteps();
        }
    }
}
