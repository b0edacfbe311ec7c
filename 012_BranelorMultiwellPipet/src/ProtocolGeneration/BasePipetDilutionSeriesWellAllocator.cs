using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    /// <summary>
    /// Provides functionality to allocate specific wells of a mixing plate to the preparation steps.
    /// </summary>
    public abstract class BasePipetDilutionSeriesWellAllocator
    {
        protected readonly PipetAutomationSettings settings;
        protected readonly InfoPlate mixPlate;
        protected readonly InfoPlate meaPlate;

        #region Abstract members

        internal abstract List<int> GetNumberOfMixPlateColumnsNeededForApplication(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations);

        protected abstract int GetNumberOfTipRackColumnsForApplication();

        internal abstract int GetColumnIndexForStep(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations, List<int> numberOfColumnsNeededForApplication, Compound compound, int stepIndex);

        protected abstract int GetRowIndexForStep(PrepareStep step, int compoundIndex);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="set">An instance of <see cref="PipetAutomationSettings"/> containing the complete <see cref="PipetAutomationSettings"/>.</param>
        /// <param name="meaPlate">The MEA plate on which the plate should be applied.</param>
        protected BasePipetDilutionSeriesWellAllocator(PipetAutomationSettings set, InfoPlate meaPlate)
        {
            settings = set;
            mixPlate = new InfoPlate();
            mixPlate.Initialize(InfoPlate.enPlateLayout.Plate_96W700_100GMA);
            this.meaPlate = meaPlate;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Assigns the intermediate preparation steps and the steps directly associated with the mix plates to the specific wells of the mix plates.
        /// </summary>
        /// <param name="preparations">Contains an list of tuples of <see cref="Compound"/>s and the associated <see cref="PrepareStep"/>s.</param>
        public void AllocateStepsToWells(List<(Compound, List<PrepareStep>)> preparations)
        {
            List<int> numberOfColumnsNeededForApplication = GetNumberOfMixPlateColumnsNeededForApplication(preparations);

            // Mix plates have positive labels (1, 2, ...)
            var mixPlateSlots = settings.PreparationLabwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.MixPlate).Select(x => x.Key).OrderBy(x => x).ToList();
            // Wells for the steps themselves must be set before intermediate steps run, because
            // the last intermediate step copies its parent's target.
            AssignMixPlateWellsToPrepareSteps(preparations, numberOfColumnsNeededForApplication, mixPlateSlots);

            // Unlikely to happen, as an intermediate step is needed when an intermediate dilution is required, but noMix plates need to be allocated.
            if (mixPlateSlots.Count == 0)
            {
                // Fallback: the slots already stored in the steps become the plate list. The order
                // is that of first appearance, not sorted.
                foreach ((_, List<PrepareStep> steps) in preparations)
                {
                    foreach (PrepareStep step in steps)
                    {
                        if (!mixPlateSlots.Contains(step.TargetPlateID))
                        {
                            mixPlateSlots.Add(step.TargetPlateID);
                        }
                    }
                }
            }

            AssignWellsToIntermediateSteps(preparations, numberOfColumnsNeededForApplication, mixPlateSlots);
        }

        private int GetTotalNumberOfMixPlateColumnsNeededForIntermediateSteps(List<(Compound, List<PrepareStep>)> preparations)
        {
            // Each step with intermediate steps needs Count - 1 mix plate wells, since its last
            // intermediate step reuses the step's own target. The sum is packed into columns of
            // mixPlate.Rows wells, so with 8 rows, 41 wells round up to 6 columns.
            return (int)Math.Ceiling((double)preparations.SelectMany(x => x.Item2).Select(x => x.HasIntermediateSteps ? x.IntermediateSteps.Count - 1 : 0).Sum() / mixPlate.Rows);
        }

        private int GetTotalNumberOfMixPlates(List<int> numberOfColumnsNeededForApplication, int numberOfColumnsForIntermediateSteps)
        {
            // Application columns and intermediate-step columns share one column sequence, so
            // plates are counted from their sum. For example, 70 + 2 columns on 48-column plates
            // round up to 2 plates.
            return (int)Math.Ceiling((double)(numberOfColumnsNeededForApplication.Sum() + numberOfColumnsForIntermediateSteps) / mixPlate.Columns);
        }

        /// <summary>
        /// Allocates labware on the <see cref="PipetAutomationSettings"/> and ensures that suitable deck slots are chosen based on the used <see cref="MultiPipetteInfo"/> and <see cref="InfoPipetSettings"/>.
        /// </summary>
        /// <param name="prepareSteps">A list of all <see cref="PrepareStep"/>s containing either the intermediate preparation steps done through the liquid handler or steps with data for applications.</param>
        /// <param name="numberOfPreparationTips">The number of tip racks necessary for preparation.</param>
        /// <param name="multiPipette">A flag indicating whether the multi pipette is requested.</param>
        public void AllocateLabWare(List<(Compound, List<PrepareStep>)> prepareSteps, int numberOfPreparationTips, bool multiPipette)
        {
            List<int> numberOfColumnsNeededForApplication = GetNumberOfMixPlateColumnsNeededForApplication(prepareSteps);

            int numberOfColumnsForIntermediateSteps = GetTotalNumberOfMixPlateColumnsNeededForIntermediateSteps(prepareSteps);
            int numMixPlates = GetTotalNumberOfMixPlates(numberOfColumnsNeededForApplication, numberOfColumnsForIntermediateSteps);

            AllocateLabWare(numMixPlates, numberOfPreparationTips, multiPipette);
        }

        internal void AllocateLabWare(int numMixPlates, int numberOfPreparationTips, bool multiPipette)
        {
            // Both allocations are rebuilt from scratch, so repeated calls never keep earlier
            // slots and Add never meets a duplicate key.
            settings.PreparationLabwareAllocation.Clear();
            settings.ApplicationLabwareAllocation.Clear();

            int numTipRacks = GetNumberOfTipRacks(GetNumberOfTipRackColumnsForPreparation(numberOfPreparationTips), GetNumberOfTipRackColumnsForApplication());
            int numReservoirs = 1;
            int numMeaPlates = 1;
            if (numMixPlates < 1 || numTipRacks < 1 || numReservoirs < 1 || numMeaPlates < 1)
            {
                throw new ArgumentException("Invalid lab ware configuration. There must be at least one item of each type.");
            }

            HashSet<int> freeDeckSlots = new HashSet<int>(settings.Pipettor.FreeDeckSlots);
            HashSet<int> unusedDeckSlots = GetUnusedDeckSlots(true);

            // the back row (slot 10 and 11) should only be considered as unused,
            // when the number of labware fits, as these slots cannot be used simultaneously with staging slots 4, 5, and 6.
            if (numMixPlates + numTipRacks + numReservoirs + numMeaPlates > freeDeckSlots.Count || numMixPlates + numTipRacks + numReservoirs > unusedDeckSlots.Count)
            {
                throw new ArgumentException("Insufficient suitable deck slots! Cannot place all lab ware.");
            }

            // The MEA plate always goes to slot 5 and the compound holder to slot 9. Later
            // allocators exclude both slots, because they read PreparationLabwareAllocation or
            // fail on duplicate keys.
            settings.ApplicationLabwareAllocation.Add(5, settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.MeaPlate].First(x => x.WellCount == meaPlate.WellCount));
            settings.PreparationLabwareAllocation.Add(9, settings.Pipettor.GetLabware(settings.CompoundHolder.OpentronsID));

            // The order matters: mix plates take the highest free slots, then reservoirs, then tip
            // racks take what remains. Short-circuiting stops at the first placement that fails.
            if (!AllocateMixPlates(numMixPlates)
                || !AllocateReservoirs(numReservoirs, numTipRacks)
                || !AllocateTipRacks(numberOfPreparationTips, multiPipette))
            {
                throw new ArgumentException("Insufficient suitable deck slots! Cannot place all lab ware.");
            }
        }

        /// <summary>
        /// Only slots used by preparation are removed; slot 5, which holds only the MEA plate, is
        /// not among the pipettor's free deck slots.
        /// </summary>
        private HashSet<int> GetUnusedDeckSlots(bool removeBackRowForFirmwareIncompatibilityWorkaround)
        {
            HashSet<int> unusedDeckSlots = new HashSet<int>(settings.Pipettor.FreeDeckSlots);
            foreach (int deckSlot in settings.PreparationLabwareAllocation.Keys)
            {
                if (unusedDeckSlots.Contains(deckSlot))
                {
                    unusedDeckSlots.Remove(deckSlot);
                }
            }
            if (removeBackRowForFirmwareIncompatibilityWorkaround)
            {
                foreach (int workaroundDeckSlot in new[] { 10, 11 })
                {
                    if (unusedDeckSlots.Contains(workaroundDeckSlot))
                    {
                        unusedDeckSlots.Remove(workaroundDeckSlot);
                    }
                }
            }
            return unusedDeckSlots;
        }

        private bool AllocateMixPlates(int numMixPlates)
        {
            HashSet<int> unusedDeckSlots = GetUnusedDeckSlots(true);
            if (numMixPlates > unusedDeckSlots.Count)
            {
                return false;
            }

            for (int i = 0; i < numMixPlates; i++)
            {
                // The highest free slot is taken each time, so mix plates end up in descending
                // slot order. AllocateStepsToWells later reads them back in ascending order.
                int mixPlateSlot = unusedDeckSlots.Max();
                settings.PreparationLabwareAllocation.Add(mixPlateSlot, settings.Pipettor.GetLabware(settings.MixingPlate.OpentronsID));
                settings.ApplicationLabwareAllocation.Add(mixPlateSlot, settings.Pipettor.GetLabware(settings.MixingPlate.OpentronsID));
                unusedDeckSlots.Remove(mixPlateSlot);
            }

            return true;
        }

        private bool AllocateReservoirs(int numReservoirs, int numTipRacks)
        {
            HashSet<int> unusedDeckSlots = GetUnusedDeckSlots(true);

            if (numReservoirs + numTipRacks <= unusedDeckSlots.Count)
            {
                for (int i = 0; i < numReservoirs; i++)
                {
                    int reservoirSlot = unusedDeckSlots.Max();
                    settings.PreparationLabwareAllocation.Add(reservoirSlot, settings.Pipettor.GetLabware(settings.Reservoir.OpentronsID));
                    unusedDeckSlots.Remove(reservoirSlot);
                }

                return true;
            }

            // When the remaining slots cannot hold both reservoirs and racks, up to two reservoirs
            // are moved to slot 11 and then 10. This is done only if neither of those slots is
            // already in the unused set.
            if (numReservoirs <= 2 && !unusedDeckSlots.Contains(10) && !unusedDeckSlots.Contains(11))
            {
                // More than 11 deck slots are not supported.
                // Note that slots 10 and 11 have to be taken care of before calling this method.
                for (int reservoirSlot = 11; reservoirSlot >= 10 && reservoirSlot > 11 - numReservoirs; reservoirSlot--)
                {
                    settings.PreparationLabwareAllocation.Add(reservoirSlot, settings.Pipettor.GetLabware(settings.Reservoir.OpentronsID));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Allocates the tip racks between preparation and application, aiming at the most efficient usage of tip racks without excessive presences of partially used racks.
        /// </summary>
        /// <param name="tipsForPreparation">Number of tips required for preparation.</param>
        /// <param name="respect8ChannelPipetteCalibration">A bool indicating whether or not to respect calibration of the 8 channel pipette.</param>
        private bool AllocateTipRacks(int tipsForPreparation, bool respect8ChannelPipetteCalibration)
        {
            int tipColumnsForPreparation = GetNumberOfTipRackColumnsForPreparation(tipsForPreparation);
            int tipColumnsForApplication = GetNumberOfTipRackColumnsForApplication();

            HashSet<int> unusedDeckSlots = GetUnusedDeckSlots(true);
            if (respect8ChannelPipetteCalibration)
            {
                if (unusedDeckSlots.Contains(9))
                {
                    unusedDeckSlots.Remove(9);
                }
                foreach (KeyValuePair<int, InfoLabware> item in settings.PreparationLabwareAllocation)
                {
                    if (item.Value.Type == InfoLabware.enLabwareType.CompoundHolder)
                    {
                        // The tip rack used for calibration sits three slot numbers below the
                        // compound holder, so that slot is kept free of other racks.
                        int calibrationTipRackSlot = item.Key - 3;
                        if (unusedDeckSlots.Contains(calibrationTipRackSlot))
                        {
                            unusedDeckSlots.Remove(calibrationTipRackSlot);
                        }
                    }
                }
            }

            return AllocateTipRacksInternal(tipColumnsForPreparation, tipColumnsForApplication, unusedDeckSlots);
        }

        private int GetNumberOfTipRacks(int tipColumnsForPreparation, int tipColumnsForApplication)
        {
            return (int)Math.Ceiling((double)(tipColumnsForApplication + tipColumnsForPreparation) / settings.TipRack.Columns);
        }

        private bool AllocateTipRacksInternal(int tipColumnsForPreparation, int tipColumnsForApplication, HashSet<int> unusedDeckSlots)
        {
            if (GetNumberOfTipRacks(tipColumnsForPreparation, tipColumnsForApplication) > unusedDeckSlots.Count)
            {
                return false;
            }

            // Only full preparation racks go here. A remainder of columns shares one rack with
            // application tips, which is why applicationTipRacks is reduced by one.
            int preparationTipRacks = (int)Math.Floor((double)tipColumnsForPreparation / settings.TipRack.Columns);
            int applicationTipRacks = GetNumberOfTipRacks(tipColumnsForPreparation, tipColumnsForApplication) - preparationTipRacks;
            bool partialTipRackForPreparationUsed = tipColumnsForPreparation % settings.TipRack.Columns != 0;

            // First place preparation tips in the highest numbered slots
            for (int i = 0; i < preparationTipRacks; i++)
            {
                int preparationTipRackSlot = unusedDeckSlots.Max();
                settings.PreparationLabwareAllocation.Add(preparationTipRackSlot, settings.Pipettor.GetLabware(settings.TipRack.OpentronsID));
                unusedDeckSlots.Remove(preparationTipRackSlot);
            }

            // If preparation steps require a partial use of a tip rack, this tip rack will be also used for steps going to the application
            if (partialTipRackForPreparationUsed)
            {
                int tipRackSlot = unusedDeckSlots.Max();
                settings.PreparationLabwareAllocation.Add(tipRackSlot, settings.Pipettor.GetLabware(settings.TipRack.OpentronsID));
                settings.ApplicationLabwareAllocation.Add(tipRackSlot, settings.Pipettor.GetLabware(settings.TipRack.OpentronsID));
                unusedDeckSlots.Remove(tipRackSlot);
                // If application needs no further rack, this count becomes 0 and the loop below
                // does not run.
                applicationTipRacks--;
            }

            // Place tips necessary for application in the remaining slots
            for (int i = 0; i < applicationTipRacks; i++)
            {
                int applicationTipRackSlot = unusedDeckSlots.Max();
                settings.ApplicationLabwareAllocation.Add(applicationTipRackSlot, settings.Pipettor.GetLabware(settings.TipRack.OpentronsID));
                unusedDeckSlots.Remove(applicationTipRackSlot);
            }

            return true;
        }

        private int GetNumberOfTipRackColumnsForPreparation(int tipsForPreparation)
        {
            // One tip column serves mixPlate-independent rows of tips. For example, 20 tips with 8
            // rows need 3 columns.
            return (int)Math.Ceiling((double)tipsForPreparation / settings.TipRack.Rows);
        }

        #endregion

        #region Private methods

        private void AssignWellsToIntermediateSteps(List<(Compound, List<PrepareStep>)> preparations, List<int> numberOfColumnsNeededForApplication, List<int> mixPlateSlots)
        {
            int numberOfIntermediatePreparationWells = 0;

            int firstWellForIntermediateSteps = numberOfColumnsNeededForApplication.Sum();
            {
                foreach ((_, List<PrepareStep> steps) in preparations)
                {
                    foreach (PrepareStep step in steps.Where(x => x.HasIntermediateSteps))
                    {
                        for (int i = 0; i < step.IntermediateSteps.Count; i++)
                        {
                            PrepareStep intermediatePreparationStep = step.IntermediateSteps[i];

                            // An initial intermediate step draws from the same source as its
                            // parent step, so the source is copied before any target is set.
                            if (intermediatePreparationStep is InitialPrepareStep)
                            {
                                (intermediatePreparationStep as InitialPrepareStep).SourcePlate = step.SourcePlate;
                                (intermediatePreparationStep as InitialPrepareStep).SourcePlateID = step.SourcePlateID;
                                (intermediatePreparationStep as InitialPrepareStep).SourcePlateWellPosition = step.SourcePlateWellPosition;
                            }

                            // The last intermediate step writes into the step's already assigned
                            // target, so the intermediate chain ends where the step itself would
                            // have put its result.
                            if (i == step.IntermediateSteps.Count - 1)
                            {
                                intermediatePreparationStep.TargetPlateID = step.TargetPlateID;
                                intermediatePreparationStep.TargetPlateWellPosition = step.TargetPlateWellPosition;
                                intermediatePreparationStep.TargetPlate = step.TargetPlate;
                            }
                            else
                            {
                                // Intermediate wells start in the first column after all
                                // application columns and fill one column top to bottom before
                                // moving right. A well index past mixPlate.Columns carries over to
                                // the next entry of mixPlateSlots.
                                int wellIndex = firstWellForIntermediateSteps + numberOfIntermediatePreparationWells / mixPlate.Rows;
                                int row = numberOfIntermediatePreparationWells % mixPlate.Rows;
                                int plateNumber = wellIndex / mixPlate.Columns;
                                int column = wellIndex % mixPlate.Columns;

                                // plateNumber must be a valid index into mixPlateSlots. That holds
                                // only when enough mix plates were allocated for application plus
                                // intermediate columns.
                                intermediatePreparationStep.TargetPlateID = mixPlateSlots[plateNumber];
                                intermediatePreparationStep.TargetPlateWellPosition = (row, column);
                                intermediatePreparationStep.TargetPlate = settings.MixingPlate;

                                numberOfIntermediatePreparationWells++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the mix plate wells to the preparation steps. The plate basically gets filled from bottom, left to right.
        /// </summary>
        /// <param name="preparations">An enumerable collection of compounds and the corresponding steps to execute.</param>
        /// <param name="numberOfColumnsNeededForApplication">The number of mix plate columns needed for application assignment.</param>
        /// <param name="mixPlateSlots">The available mix plate slots.</param>
        private void AssignMixPlateWellsToPrepareSteps(List<(Compound, List<PrepareStep>)> preparations, List<int> numberOfColumnsNeededForApplication, List<int> mixPlateSlots)
        {
            int destinationPlateSlot = -1;
            if (settings.PreparationLabwareAllocation.Values.Any(x => x.Type == InfoLabware.enLabwareType.CompoundHolder))
            {
                destinationPlateSlot = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            }

            foreach ((Compound compound, List<PrepareStep> steps) in preparations)
            {
                // The index comes from the compound's first position in the list, so a duplicate
                // compound shares the row of its first occurrence.
                int compoundIndex = preparations.Select(x => x.Item1).ToList().IndexOf(compound);
                for (int prepStepIndex = 0; prepStepIndex < steps.Count; prepStepIndex++)
                {
                    int rowIndex = GetRowIndexForStep(steps[prepStepIndex], compoundIndex);
                    int colIndex = GetColumnIndexForStep(preparations, numberOfColumnsNeededForApplication, compound, prepStepIndex);

                    if (steps[prepStepIndex] is InitialPrepareStep)
                    {
                        (steps[prepStepIndex] as InitialPrepareStep).SourcePlateID = destinationPlateSlot;
                        (steps[prepStepIndex] as InitialPrepareStep).SourcePlateWellPosition = (compoundIndex % (steps[prepStepIndex] as InitialPrepareStep).SourcePlate.Rows, compoundIndex / (steps[prepStepIndex] as InitialPrepareStep).SourcePlate.Rows);
                    }

                    if (mixPlateSlots.Count > 0)
                    {
                        // The mix plate is chosen by how many full plate widths colIndex spans,
                        // and the column is taken within that plate.
                        steps[prepStepIndex].TargetPlateID = mixPlateSlots[colIndex / mixPlate.Columns];
                    }
                    else
                    {
                        // Without allocated mix plates, targets count downward from the slot just
                        // below the compound holder. If no compound holder is present, this
                        // starts from -1.
                        steps[prepStepIndex].TargetPlateID = destinationPlateSlot - 1 - colIndex / mixPlate.Columns;
                    }
                    steps[prepStepIndex].TargetPlateWellPosition = (rowIndex, colIndex % mixPlate.Columns);
                }
            }
        }

        #endregion
    }
}
