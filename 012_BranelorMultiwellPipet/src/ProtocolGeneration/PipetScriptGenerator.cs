/*
 * Builds two liquid-handling protocol scripts as text and stores both on the shared settings
 * object. GeneratePreparationScript orders the compounds by plate position and computes a dilution
 * series for each. It stores the series in settings.PrepareSteps, allocates wells and labware,
 * picks a preparation mode, writes settings.PreparationScript, and returns the number of tips it
 * used. GenerateApplicationScript has to run after it, because it reads settings.PrepareSteps and
 * uses that tip count to set the starting tip. It then writes settings.ApplicationScript in one of
 * three layouts: multi-channel, cumulative single-channel or non-cumulative single-channel.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Templates;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using static Branelor.Multiwell.Settings.Pipetting.InfoPipette;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    public class PipetScriptGenerator
    {
        /// <summary>
        /// Serves as both input and output: PrepareSteps, PreparationScript and ApplicationScript
        /// are written back into it.
        /// </summary>
        private readonly PipetAutomationSettings settings;

        public const int MinNumberCompoundsForMultiPipettePreparation = 3;

        ApplyTemplateReplacer applyTemplateReplacer;
        SetupTemplateReplacer setupTemplateReplacer;
        PrepareTemplateReplacer prepareTemplateReplacer;

        PipetPreparationModeSelector preparationModeSelector;

        PipetScriptSnippetHandler snippetHandler;

        public PipetScriptGenerator(PipetAutomationSettings settings, PipetScriptSnippetHandler snippetHandler)
        {
            this.settings = settings;
            this.snippetHandler = snippetHandler;

            applyTemplateReplacer = new ApplyTemplateReplacer(settings);
            setupTemplateReplacer = new SetupTemplateReplacer(settings);
            prepareTemplateReplacer = new PrepareTemplateReplacer(settings);
            preparationModeSelector = new PipetPreparationModeSelector(settings, snippetHandler);
        }

        /// <summary>
        /// Fills the setup placeholders first. It then turns the per-compound step lists into
        /// compound steps and fills the prepare placeholders with them.
        /// </summary>
        string ApplyReplacementsToPrepareTemplate(string template, SetupInfo setup, List<(Compound, List<PrepareStep>)> steps)
        {
            template = setupTemplateReplacer.ApplyReplacementsToPrepareSetupTemplate(template, setup);

            var compoundSteps = CompoundPrepareStep.TranslateToCompoundSteps(steps);

            template = prepareTemplateReplacer.ApplyReplacementsToPrepareTemplate(template, compoundSteps);

            return template;
        }

        /// <summary>
        /// Picks the preparation or application slot-to-labware map. The liquid trash is fixed at
        /// slot 12. Tip rack and mix plate slots come out in ascending order, so slots {9, 3}
        /// become [3, 9].
        /// </summary>
        SetupInfo GetSetupInfo(InfoPlate meaPlate, bool isPreparation)
        {
            var labwareAllocation = isPreparation ? settings.PreparationLabwareAllocation : settings.ApplicationLabwareAllocation;

            var setup = new SetupInfo();

            if (isPreparation)
            {
                // Only preparation needs a compound holder; First throws if the allocation has
                // none.
                setup.CompoundHolderSlot = labwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            }

            var reservoirKV = labwareAllocation.FirstOrDefault(x => x.Value.Type == InfoLabware.enLabwareType.Reservoir);

            setup.LiquidTrashSlot = 12;
            // FirstOrDefault returns a default pair when there is no reservoir, and comparing
            // against that default sends the reservoir to slot 6.
            setup.ReservoirSlot = reservoirKV.Equals(default(KeyValuePair<int, InfoLabware>)) ? 6 : reservoirKV.Key;

            setup.TipRackSlots.AddRange(labwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.TipRack).Select(x => x.Key).OrderBy(x => x));
            setup.MixPlateSlots.AddRange(labwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.MixPlate).Select(x => x.Key).OrderBy(x => x));

            setup.MeaPlate = meaPlate;

            return setup;
        }

        public int GeneratePreparationScript(InfoPlate meaPlate)
        {
            var steps = new List<(Compound, List<PrepareStep>)>();
            var seriesPreparator = new PipetDilutionSeriesPreparator(settings);
            var allocator = PipetDilutionSeriesWellAllocatorFactory.Create(settings, meaPlate);

            foreach (Compound compound in GetCompoundOrder(meaPlate))
            {
                var series = seriesPreparator.ComputePreparationSeries(compound);
                steps.Add((compound, series));
            }

            // Replaces rather than appends, so a second run does not keep old steps; the
            // application script later reads this list.
            settings.PrepareSteps.Clear();
            settings.PrepareSteps.AddRange(steps);

            // Wells are allocated on the same step list before mode selection. This lets the
            // selector work from allocated steps. Allocation runs again below, after labware
            // allocation with the chosen tip count.
            allocator.AllocateStepsToWells(steps);

            var compoundSteps = CompoundPrepareStep.TranslateToCompoundSteps(steps);
            var mode = preparationModeSelector.SelectPreparationMode(compoundSteps);

            // && binds tighter than ||. So the multi pipette is also used for labware allocation
            // whenever the application script will use it, even if the preparation mode does not.
            var useMultiPipette = (mode.Mode == PreparationMode.enPreparationMode.BothPipettes ||
                mode.Mode == PreparationMode.enPreparationMode.MultiPipetteOnly) &&
                    (mode.UseMultiChannelPipetteForDiluent ||
                    mode.UseMultiChannelPipetteForSerialDilution) ||
                    UseMultiPipetteInApplicationScript(meaPlate);

            allocator.AllocateLabWare(steps, mode.NumTips, useMultiPipette);

            allocator.AllocateStepsToWells(steps);

            // The snippet generator is only invoked here, after both allocations.
            GeneratePreparationSnippet(meaPlate, mode.SnippetGenerator.Invoke());

            // The caller passes this count to GenerateApplicationScript as usedPreparationTips.
            return mode.NumTips;
        }

        /// <summary>
        /// Takes each compound's first well, sorting by grid X and then Y, and orders the compounds
        /// by that well. For example, if A's first well is (2,0) and B's is (0,5), the result is B
        /// then A. First throws for a compound with no allocated well.
        /// </summary>
        List<Compound> GetCompoundOrder(InfoPlate meaPlate)
        {
            var unsortedCompoundOrder = new List<(InfoWell, Compound)>();

            foreach (var compound in settings.Compounds)
            {
                var firstWell = settings.WellAllocation.WellsToCompounds
                    .Where(x => x.Value == compound)
                    .Select(x => meaPlate.Wells[x.Key])
                    .OrderBy(x => x.GridLocation.X)
                    .ThenBy(x => x.GridLocation.Y)
                    .First();

                unsortedCompoundOrder.Add((firstWell, compound));
            }

            var sortedCompoundOrder = unsortedCompoundOrder.OrderBy(x => x.Item1.GridLocation.X)
                .ThenBy(x => x.Item1.GridLocation.Y).Select(x => x.Item2).ToList();

            return sortedCompoundOrder;
        }

        void GeneratePreparationSnippet(InfoPlate meaPlate, string snippet)
        {
            // Order matters: the filled setup snippet comes first, then the start message, the
            // mode snippet and the finish message. The last step runs the whole text through the
            // prepare replacements, so placeholders in the mode snippet get filled too.
            var setupInfo = GetSetupInfo(meaPlate, true);

            var prepSetupSnippet = snippetHandler.GetPreparationSetupSnippet().Snippet;
            settings.PreparationScript = setupTemplateReplacer.ApplyReplacementsToSetupTemplate(prepSetupSnippet, setupInfo);
            settings.PreparationScript += Environment.NewLine;

            settings.PreparationScript += TemplateHelper.CreateLine(
                "protocol._broker.publish(\"Multiwell\", \"Running dilution series preparation\")", 1);

            settings.PreparationScript += snippet + Environment.NewLine;
            settings.PreparationScript += TemplateHelper.CreateLine(
                "protocol._broker.publish(\"Multiwell\", \"Finished protocol\")", 1);

            settings.PreparationScript = ApplyReplacementsToPrepareTemplate(
                settings.PreparationScript, setupInfo, settings.PrepareSteps);
        }

        /// <summary>
        /// True for 96-well plates, or for 24-well plates when UseMultiPipetteFor24Well is set. In
        /// either case the pipettor must also have a multi pipette.
        /// </summary>
        bool UseMultiPipetteInApplicationScript(InfoPlate meaPlate)
        {
            if (meaPlate.WellCount == 96 || (meaPlate.WellCount == 24 && settings.UseMultiPipetteFor24Well))
            {
                if (settings.Pipettor.GetPipette(enPipetteType.Multi) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The multi-channel check wins over the cumulative setting, so a plate that uses the multi
        /// pipette always gets the phased multi-channel layout.
        /// </summary>
        public void GenerateApplicationScript(InfoPlate meaPlate, int usedPreparationTips)
        {
            if (UseMultiPipetteInApplicationScript(meaPlate))
                GenerateApplicationScriptMulti(meaPlate, usedPreparationTips);

            else if (settings.CumulativeDilutionSeries)
                GenerateApplicationScriptSingleCumulative(meaPlate, usedPreparationTips);

            else
                GenerateApplicationScriptSingleNonCumulative(meaPlate, usedPreparationTips);
        }

        /// <summary>
        /// Pauses the protocol before phase 0, so the first transfer waits for an outside resume.
        /// </summary>
        void AddWaitingForStart()
        {
            settings.ApplicationScript += Environment.NewLine;
            settings.ApplicationScript += TemplateHelper.CreateLine(
                "protocol._broker.publish(\"Multiwell\", \"Waiting for pipet phase 0\")", 1);
            settings.ApplicationScript += TemplateHelper.CreateLine(
                "protocol.pause('Waiting for pipet phase 0')", 1);
        }

        /// <summary>
        /// The branch compares against GetTotalNumberOfDilutions() - 1, not against total; every
        /// caller passes that same value as total. With total 3, index 0 publishes "Finished
        /// dilution 0/3, Waiting for pipet phase 1" and pauses. Index 2 publishes "Finished
        /// dilution 2/3" and then the finished-protocol line.
        /// </summary>
        void AddWaitingForNextPipet(int index, int total)
        {
            settings.ApplicationScript += Environment.NewLine;

            if (index < (settings.GetTotalNumberOfDilutions() - 1))
            {
                settings.ApplicationScript += TemplateHelper.CreateLine(
                    "protocol._broker.publish(\"Multiwell\", \"Finished dilution " + index + "/" + total + ", Waiting for pipet phase " + (index + 1) + "\")", 1);
                settings.ApplicationScript += TemplateHelper.CreateLine(
                    "protocol.pause('Waiting for pipet phase " + (index + 1) + "')", 1);
            }
            else
            {
                settings.ApplicationScript += TemplateHelper.CreateLine(
                    "protocol._broker.publish(\"Multiwell\", \"Finished dilution " + index + "/" + total + "\")", 1);

                AddFinishedPipet();
            }
        }

        void AddFinishedPipet()
        {
            settings.ApplicationScript += Environment.NewLine;
            settings.ApplicationScript += TemplateHelper.CreateLine(
                "protocol._broker.publish(\"Multiwell\", \"Finished protocol\")", 1);
        }

        /// <summary>
        /// Each phase i sends one transfer per column set, driven by the compound with the longest
        /// series in that set. Every phase ends with a wait or finish block.
        /// </summary>
        void GenerateApplicationScriptMulti(InfoPlate meaPlate, int usedPreparationTips)
        {
            GenerateApplicationScriptStart(meaPlate, usedPreparationTips, true);

            var totalDilutions = settings.GetTotalNumberOfDilutions();

            for (var i = 0; i < totalDilutions; i++)
            {
                for (var colSetId = 0; colSetId < settings.WellAllocation.WellSetsPerRow; colSetId++)
                {
                    var (longestCompound, steps) = settings.WellAllocation.GetCompoundWithLongestSeriesInColumnSet(colSetId, meaPlate);

                    // Column sets whose longest series has no more than i steps are skipped in
                    // this phase.
                    if (steps > i)
                    {
                        // Find returns a default tuple when nothing matches, which deconstructs to
                        // a null compound, hence the check.
                        var (foundCompound, prepSteps) = settings.PrepareSteps.Find(x => x.Item1 == longestCompound);

                        if (foundCompound != null)
                        {
                            if (prepSteps.Count > i)
                            {
                                // Counts from the end of the list. With 4 steps, phase 0 uses
                                // index 3 and phase 3 uses index 0, so the phases walk the
                                // prepared list backwards.
                                var prepStep = prepSteps[prepSteps.Count - i - 1];

                                var applyStep = new PipetStep();
                                applyStep.SourcePlateSlot = prepStep.TargetPlateID;
                                // The source well comes from the second item of the position
                                // tuple. The single-channel path uses the well ID instead.
                                applyStep.SourcePlatePosition = prepStep.TargetPlateWellPosition.Item2;
                                // One multi-channel transfer covers every column of the set at
                                // once.
                                applyStep.MeaPlateTargetPositions = settings.WellAllocation.GetColumnIDsForColumnSet(colSetId);
                                applyStep.TransferVolume = settings.TransferVolumeToMeaWell;

                                settings.ApplicationScript += Environment.NewLine;
                                settings.ApplicationScript += applyTemplateReplacer.ApplyReplacementsToPipetTemplate(snippetHandler.GetPipetSnippet(true).Snippet, applyStep);
                            }
                        }
                    }
                }
                settings.ApplicationScript += Environment.NewLine;
                AddWaitingForNextPipet(i, totalDilutions);
            }
        }

        /// <summary>
        /// In each phase, every compound with more than i steps gets one transfer to all its wells,
        /// using the same back-to-front indexing as the multi-channel path.
        /// </summary>
        void GenerateApplicationScriptSingleCumulative(InfoPlate meaPlate, int usedPreparationTips)
        {
            GenerateApplicationScriptStart(meaPlate, usedPreparationTips, false);

            var totalDilutions = settings.GetTotalNumberOfDilutions();

            for (var i = 0; i < totalDilutions; i++)
            {
                foreach (var compound in settings.Compounds)
                {
                    var (_, prepSteps) = settings.PrepareSteps.Find(x => x.Item1 == compound);

                    if (prepSteps.Count > i)
                    {
                        var prepStep = prepSteps[prepSteps.Count - i - 1];

                        AddPipetStepToApplicationScriptSinglePipette(prepStep, meaPlate, compound.WellIDs);
                    }
                }
                settings.ApplicationScript += Environment.NewLine;
                AddWaitingForNextPipet(i, totalDilutions);
            }
        }

        /// <summary>
        /// Emits no phase pauses: every nonzero dose of every compound is transferred in a single
        /// run, followed only by the finished message.
        /// </summary>
        void GenerateApplicationScriptSingleNonCumulative(InfoPlate meaPlate, int usedPreparationTips)
        {
            GenerateApplicationScriptStart(meaPlate, usedPreparationTips, false);

            foreach (var compound in settings.Compounds)
            {
                var (_, prepSteps) = settings.PrepareSteps.Find(x => x.Item1 == compound);

                // Skip(1) drops the first dose, so IndexOf(dose) is at least 1 and the index below
                // stays within the list.
                foreach (var dose in compound.DilutionSeries.Skip(1))
                {
                    if (dose.DoseInPicoMole != 0)
                    {
                        // Builds a labelled series "Control, <label>", with a wash-out added when
                        // the compound's series has one. It is used only to find the wells that
                        // carry this dose.
                        var subseries = new DilutionSeries("Control, " + dose.Label, DilutionSeries.enSeriesType.Labelled);

                        if (compound.DilutionSeries.HasWashOutPhase)
                            subseries.AddWashOut();

                        var wellIDs = compound.GetWellsWithSeries(subseries);
                        // With 5 prepare steps, the dose at series index 1 uses prepSteps[4] and
                        // the one at index 4 uses prepSteps[1].
                        var prepStep = prepSteps[prepSteps.Count - compound.DilutionSeries.IndexOf(dose)];

                        AddPipetStepToApplicationScriptSinglePipette(prepStep, meaPlate, wellIDs);
                    }
                }
            }

            AddFinishedPipet();
        }

        void AddPipetStepToApplicationScriptSinglePipette(PrepareStep prepStep, InfoPlate meaPlate, List<int> wellIDs)
        {
            var applyStep = new PipetStep();

            applyStep.SourcePlateSlot = prepStep.TargetPlateID;
            applyStep.SourcePlatePosition = prepStep.TargetPlateWellOpentronsID;
            // Converts grid locations to column-major indices as X * Rows + Y. On an 8-row plate,
            // location (2,3) becomes 19.
            applyStep.MeaPlateTargetPositions = wellIDs.Select(x => meaPlate.Wells[x].GridLocation).Select(l => l.X * meaPlate.Rows + l.Y).ToList();
            applyStep.TransferVolume = settings.TransferVolumeToMeaWell;

            settings.ApplicationScript += Environment.NewLine;
            var tempalte = snippetHandler.GetPipetSnippet(false).Snippet;
            settings.ApplicationScript += applyTemplateReplacer.ApplyReplacementsToPipetTemplate(tempalte, applyStep);
        }

        void GenerateApplicationScriptStart(InfoPlate meaPlate, int usedPreparationTips, bool useMultiPipette)
        {
            // Builds the application setup from the application labware allocation, so it has no
            // compound holder slot.
            var setupInfo = GetSetupInfo(meaPlate, false);

            var applicationSetupSnippet = snippetHandler.GetApplicationSetupSnippet(useMultiPipette).Snippet;
            // Assignment, not +=, so every application script starts fresh from the setup snippet.
            settings.ApplicationScript = setupTemplateReplacer.ApplyReplacementsToSetupTemplate(applicationSetupSnippet, setupInfo);

            // Must come before the first transfer, so the application does not reuse tips the
            // preparation already consumed.
            AddPreparationTipsToApplicationScript(useMultiPipette, usedPreparationTips);

            AddWaitingForStart();
        }

        void AddPreparationTipsToApplicationScript(bool useMultiPipette, int usedPreparationTips)
        {
            settings.ApplicationScript += Environment.NewLine;

            // For the multi pipette, the starting column is the tips used divided by the rack
            // rows, rounded up. With 10 tips and 8 rows, ceil(1.25) = 2, so the partly used second
            // column is skipped.
            if (useMultiPipette)
            {
                settings.ApplicationScript += TemplateHelper.CreateLine(
                    "pipette_multi.starting_tip = tip_racks[0].columns()[" +
                    (int)Math.Ceiling(usedPreparationTips / (double)settings.TipRack.Rows) + "][0]", 1);
            }
            else
            {
                // For the single pipette, the tip index equals the tips used: after 10 tips it
                // starts at wells()[10], the eleventh tip.
                settings.ApplicationScript += TemplateHelper.CreateLine(
                    "pipette_single.starting_tip = tip_racks[0].wells()[" + usedPreparationTips + "]", 1);
            }
        }
    }
}
