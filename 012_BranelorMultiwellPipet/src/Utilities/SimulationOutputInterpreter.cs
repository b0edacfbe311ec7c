/*
 * Replays parsed simulation steps as per-well substance bookkeeping and checks the result against
 * the planned preparation and application. InterpretPreparation and InterpretApplication first
 * seed a map from well position to ISubstance: a Diluent for the reservoir, StockSolution entries
 * for compound-holder wells, and empty or pre-computed Mixture objects elsewhere. They then feed
 * every add or remove step through ParseStep, which expands multichannel moves into one entry per
 * channel. ComparePreparation and CompareApplication walk the plan in the settings and return a
 * fail tuple for the first well whose content, concentration or volume diverges, or an ok tuple
 * otherwise. Planned volumes are multiplied by 1000 wherever they enter or are checked against a
 * Mixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using static Branelor.Multiwell.Settings.Pipetting.InfoLabware;

namespace Branelor.Multiwell.Pipet.Utilities
{
    public class SimulationOutputInterpreter
    {
        /// <summary>
        /// Supplies the labware layout, used for slot lookup in the constructor and for the
        /// compound holder's row count.
        /// </summary>
        private readonly InfoProtocol protocol;
        /// <summary>
        /// Steps whose source is in this slot add plain diluent rather than a substance.
        /// </summary>
        private int reservoirSlot;
        /// <summary>
        /// Wells in this slot hold StockSolution entries and map to compounds column by column.
        /// </summary>
        private int compoundHolderSlot;
        /// <summary>
        /// Fixed at 5; MEA wells get the starting target volume and the 4-row channel layout.
        /// </summary>
        private int meaSlot;

        /// <summary>
        /// Each slot is resolved in the same order: an override entry first, then the first
        /// protocol labware of that type, and otherwise the defaults 3 and 9.
        /// </summary>
        public SimulationOutputInterpreter(InfoProtocol protocol, Dictionary<enLabwareType, int> overrideLabWareAllocation = null)
        {
            this.protocol = protocol;
            reservoirSlot = 3;
            if (overrideLabWareAllocation != null && overrideLabWareAllocation.ContainsKey(enLabwareType.Reservoir))
            {
                reservoirSlot = overrideLabWareAllocation[enLabwareType.Reservoir];
            }
            else if (protocol.Labware.Values.Any(x => x.Type == enLabwareType.Reservoir))
            {
                reservoirSlot = protocol.Labware.Keys.First(x => protocol.Labware[x].Type == enLabwareType.Reservoir);
            }
            compoundHolderSlot = 9;
            if (overrideLabWareAllocation != null && overrideLabWareAllocation.ContainsKey(enLabwareType.CompoundHolder))
            {
                compoundHolderSlot = overrideLabWareAllocation[enLabwareType.CompoundHolder];
            }
            else if (protocol.Labware.Values.Any(x => x.Type == enLabwareType.CompoundHolder))
            {
                compoundHolderSlot = protocol.Labware.Keys.First(x => protocol.Labware[x].Type == enLabwareType.CompoundHolder);
            }
            meaSlot = 5;
        }

        /// <summary>
        /// Steps keyed in the reservoir or compound-holder slots are skipped in both loops, because
        /// AddReservoir and AddStockSolutions have already seeded those wells. The first loop makes
        /// sure every plate well a step can touch has a Mixture before the second loop replays the
        /// steps in order. ParseStep indexes the map directly, so a missing entry would throw.
        /// </summary>
        public Dictionary<SimulationOutputParser.WellPosition, ISubstance> InterpretPreparation(List<(SimulationOutputParser.WellPosition, SimulationOutputParser.VolumeChangeStep)> parsed, List<Compound> compounds)
        {
            Dictionary<SimulationOutputParser.WellPosition, ISubstance> result = new Dictionary<SimulationOutputParser.WellPosition, ISubstance>();
            AddReservoir(parsed, result);
            AddStockSolutions(parsed, compounds, result);
            foreach (var step in parsed.Where(x => x.Item1.Slot != compoundHolderSlot && x.Item1.Slot != reservoirSlot))
            {
                // A multichannel step reserves all 8 wells of the keyed well's column, matching
                // the 8-channel expansion ParseStep uses when is24WellMulti is false.
                if (!step.Item2.UsesSingleChannelPipette && step.Item1.Slot != reservoirSlot && step.Item1.Slot != compoundHolderSlot)
                {
                    foreach (SimulationOutputParser.WellPosition wp in step.Item1.GetWellsInColumn(8))
                    {
                        if (!result.ContainsKey(wp))
                        {
                            result.Add(wp, new Mixture());
                        }
                    }

                    continue;
                }
                if (!result.ContainsKey(step.Item1))
                {
                    result.Add(step.Item1, new Mixture());
                }
            }
            foreach (var step in parsed.Where(x => x.Item1.Slot != compoundHolderSlot && x.Item1.Slot != reservoirSlot))
            {
                ParseStep(step, result, false);
            }
            return result;
        }

        /// <summary>
        /// Both the source and the target of each pair must already be in the map, or the indexer
        /// throws. The exception is a reservoir source, whose entry is never read. Only targets
        /// that are a Mixture receive volume, and only sources that are a Mixture lose volume.
        /// </summary>
        private void ParseStep((SimulationOutputParser.WellPosition, SimulationOutputParser.VolumeChangeStep) p, Dictionary<SimulationOutputParser.WellPosition, ISubstance> result, bool is24WellMulti)
        {
            if (p.Item2 is SimulationOutputParser.VolumeAddStep add)
            {
                var affectedWells = GetSourceAndTargetWells(add, is24WellMulti);
                foreach (var w in affectedWells)
                {
                    if (result[w.Item2] is Mixture target)
                    {
                        if (add.Source.Slot == reservoirSlot)
                        {
                            // Reservoir transfers only raise the diluent volume, which lowers the
                            // concentration without changing the substance.
                            target.AddDiluent(add.Volume);
                        }
                        else if (add.Source.Slot == compoundHolderSlot)
                        {
                            // The compound-holder entry is a StockSolution, so this sets the
                            // target's substance. A second, different substance in the same target
                            // makes AddSubstance throw.
                            target.AddSubstance(result[w.Item1], add.Volume);
                        }
                        else if (result[w.Item1] is Mixture src)
                        {
                            target.AddMixture(src, add.Volume);
                        }
                    }
                }
            }
            else if (p.Item2 is SimulationOutputParser.VolumeRemoveStep remove)
            {
                var affectedWells = GetSourceWells(remove, is24WellMulti);
                foreach (var w in affectedWells)
                {
                    if (result[w] is Mixture source)
                    {
                        source.RemoveVolume(remove.Volume);
                    }
                }
            }
        }

        private List<SimulationOutputParser.WellPosition> GetSourceWells(SimulationOutputParser.VolumeRemoveStep step, bool is24WellMulti)
        {
            return GetWellsAffectedByPipette(step.Source, step.UsesSingleChannelPipette, is24WellMulti);
        }

        /// <summary>
        /// Example: a multichannel step at C5 with is24WellMulti false yields the 8 wells of column
        /// 5, and a single-channel step yields only C5.
        /// </summary>
        private List<SimulationOutputParser.WellPosition> GetWellsAffectedByPipette(SimulationOutputParser.WellPosition well, bool usesSingleChannelPipette, bool is24WellMulti)
        {
            var result = new List<SimulationOutputParser.WellPosition>();
            if (usesSingleChannelPipette)
            {
                result.Add(well);
            }
            else if (is24WellMulti)
            {
                result.AddRange(GetWellsInSameColumnFor24WellMultiPipette(well));
            }
            else
            {
                result.AddRange(well.GetWellsInColumn(8));
            }

            return result;
        }

        /// <summary>
        /// In the 8-channel case each pair keeps the source row and takes the target's slot and
        /// column. A source column 3 sent to target D7 gives A3→A7 through H3→H7. In the 24-well
        /// case Zip pairs sources and targets by index and stops at the shorter list.
        /// </summary>
        private List<(SimulationOutputParser.WellPosition, SimulationOutputParser.WellPosition)> GetSourceAndTargetWells(SimulationOutputParser.VolumeAddStep step, bool is24WellMulti)
        {
            var result = new List<(SimulationOutputParser.WellPosition, SimulationOutputParser.WellPosition)>();
            if (step.UsesSingleChannelPipette)
            {
                result.Add((step.Source, step.Target));
            }
            else if (is24WellMulti)
            {
                var sources = GetWellsInSameColumnFor24WellMultiPipette(step.Source);
                var targets = GetWellsInSameColumnFor24WellMultiPipette(step.Target);
                result.AddRange(sources.Zip(targets, (s, t) => (s, t)));
            }
            else
            {
                foreach (var s in step.Source.GetWellsInColumn(8))
                {
                    string correspondingWell = GetWellString(s, step.Target);
                    var t = new SimulationOutputParser.WellPosition(step.Target.Slot, correspondingWell);
                    result.Add((s, t));
                }
            }

            return result;
        }

        /// <summary>
        /// On the MEA plate the 4 channels cover the 4 wells of the column. On other plates they
        /// land on every other row of an 8-row column: rows 1, 3, 5 and 7, that is A, C, E and G.
        /// </summary>
        private List<SimulationOutputParser.WellPosition> GetWellsInSameColumnFor24WellMultiPipette(SimulationOutputParser.WellPosition well)
        {
            if (well.Slot == meaSlot)
            {
                return well.GetWellsInColumn(4);
            }
            return well.GetWellsInColumn(8).Where(x => (x.GetGridPosition().Item1 - 1) % 2 == 0).ToList();
        }

        /// <summary>
        /// Takes the row from the first well and the column from the second; grid positions are
        /// 1-based.
        /// </summary>
        private string GetWellString(SimulationOutputParser.WellPosition rowWell, SimulationOutputParser.WellPosition columnWell)
        {
            return SimulationOutputParser.WellPosition.GridPositionToWell(rowWell.GetGridPosition().Item1, columnWell.GetGridPosition().Item2);
        }

        /// <summary>
        /// A compound-holder well outside the compound list gets no entry, and the first step seen
        /// for a well wins.
        /// </summary>
        private void AddStockSolutions(List<(SimulationOutputParser.WellPosition, SimulationOutputParser.VolumeChangeStep)> parsed, List<Compound> compounds, Dictionary<SimulationOutputParser.WellPosition, ISubstance> result)
        {
            foreach (var step in parsed.Where(x => x.Item1.Slot == compoundHolderSlot))
            {
                int compoundIndex = GetCompoundIndexFromPosition(step.Item1);
                if (compounds.Count > compoundIndex && !result.ContainsKey(step.Item1))
                {
                    result.Add(step.Item1, new StockSolution(compounds[compoundIndex].CompoundID, compounds[compoundIndex].StockConcentration));
                }
            }
        }

        /// <summary>
        /// Positions are numbered column by column from zero. With 4 rows, B3 gives (3-1)*4 + (2-1)
        /// = 9. The protocol must list labware at the compound-holder slot, or the lookup throws.
        /// </summary>
        private int GetCompoundIndexFromPosition(SimulationOutputParser.WellPosition p)
        {
            return (p.GetGridPosition().Item2 - 1) * protocol.Labware[compoundHolderSlot].Rows + p.GetGridPosition().Item1 - 1;
        }

        /// <summary>
        /// Only well A1 of the reservoir slot is treated as a source of diluent.
        /// </summary>
        private void AddReservoir(List<(SimulationOutputParser.WellPosition, SimulationOutputParser.VolumeChangeStep)> parsed, Dictionary<SimulationOutputParser.WellPosition, ISubstance> result)
        {
            if (parsed.Any(x => x.Item1.Equals(new SimulationOutputParser.WellPosition(reservoirSlot, "A1"))))
            {
                result.Add(new SimulationOutputParser.WellPosition(reservoirSlot, "A1"), new Diluent());
            }
        }

        /// <summary>
        /// TargetPlateWellPosition is zero-based (row, column), so (1, 2) becomes "B3". The
        /// concentration check is a ratio test: with the default 0.001, planned 10 against a
        /// simulated 10.005 gives 0.9995 and passes. A simulated concentration of zero against a
        /// nonzero plan gives infinity and fails. The well must hold enough volume for every
        /// replicate transfer.
        /// </summary>
        public ResultTuple ComparePreparation(PipetAutomationSettings set, Dictionary<SimulationOutputParser.WellPosition, ISubstance> result, double maxDeviation = 0.001)
        {
            foreach((Compound compound, List<PrepareStep> preparation) in set.PrepareSteps)
            {
                foreach (PrepareStep step in preparation)
                {
                    int plateID = step.TargetPlateID;
                    string well = ((char)('A' + step.TargetPlateWellPosition.Item1)) + (step.TargetPlateWellPosition.Item2 + 1).ToString();
                    var pos = new SimulationOutputParser.WellPosition(plateID, well);
                    if (!result.ContainsKey(pos))
                    {
                        return ResultTuple.CreateFailTuple("Well " + well + " in plate in slot " + plateID + " not found in parsed output");
                    }
                    if (!(result[pos] is Mixture mix))
                    {
                        return ResultTuple.CreateFailTuple("Well " + well + " in plate in slot " + plateID + " should be a mixture");
                    }
                    if (mix.Name != compound.CompoundID)
                    {
                        return ResultTuple.CreateFailTuple("Well " + well + " in plate in slot " + plateID + " should contain " + compound.CompoundID + " instead of " + mix.Name);
                    }
                    if (step.ResultConcentration / mix.Concentration() < 1 - maxDeviation || step.ResultConcentration / mix.Concentration() > 1 + maxDeviation)
                    {
                        return ResultTuple.CreateFailTuple("Discrepancy between plan and simulation too large for well " + well + " in plate in slot " + plateID);
                    }

                    if (set.TransferVolumeToMeaWell * set.WellAllocation.NumReplicates * 1000 > mix.TotalVolume())
                    {
                        return ResultTuple.CreateFailTuple("Necessary volume not reached in well " + well + " in plate in slot " + plateID);
                    }
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Each inner list is one application round, and the result has one map per round. Wells
        /// from the preparation plan reuse the Mixture objects of preparationMap in every round.
        /// Because they are the same objects, volume drawn in one round stays drawn in later
        /// rounds.
        /// </summary>
        public List<Dictionary<SimulationOutputParser.WellPosition, ISubstance>> InterpretApplication(List<List<(SimulationOutputParser.WellPosition, SimulationOutputParser.VolumeChangeStep)>> parsed, List<(Compound, List<PrepareStep>)> preparation, long targetVolume, bool is24WellMulti)
        {
            var applicationResult = new List<Dictionary<SimulationOutputParser.WellPosition, ISubstance>>();
            var preparationMap = GetPreparationResult(preparation);
            for (int i = 0; i < parsed.Count; i++)
            {
                var step = parsed[i];
                var result = new Dictionary<SimulationOutputParser.WellPosition, ISubstance>();
                foreach (var p in step)
                {
                    foreach (var pos in GetWellsAffectedByPipette(p.Item1, p.Item2.UsesSingleChannelPipette, is24WellMulti))
                    {
                        if (!result.ContainsKey(pos))
                        {
                            result.Add(pos, !preparationMap.ContainsKey(pos) ? new Mixture() : preparationMap[pos]);
                            // Only the well a step is keyed to decides whether this is an MEA
                            // well. In round 0 such a well starts with the target volume of
                            // diluent. In later rounds it starts as a new Mixture wrapping the
                            // previous round's mixture at the same position. A previous total of
                            // 300 at concentration 2 becomes liquid 300 with concentration 2. The
                            // previous round must contain this position, or the lookup throws.
                            if (p.Item1.Slot == meaSlot && result[pos] is Mixture m)
                            {
                                if (i == 0)
                                {
                                    m.AddDiluent(targetVolume * 1000);
                                }
                                else
                                {
                                    m.AddMixture((Mixture)applicationResult[i - 1][pos], ((Mixture)applicationResult[i - 1][pos]).TotalVolume());
                                }
                            }
                        }
                    }
                }
                foreach (var p in step)
                {
                    ParseStep(p, result, is24WellMulti);
                }
                applicationResult.Add(result);
            }
            return applicationResult;
        }

        /// <summary>
        /// When a step has intermediate steps, only those are recorded and the step itself is not.
        /// Two steps targeting the same well make Dictionary.Add throw.
        /// </summary>
        private Dictionary<SimulationOutputParser.WellPosition, ISubstance> GetPreparationResult(List<(Compound, List<PrepareStep>)> preparation)
        {
            var preparationMap = new Dictionary<SimulationOutputParser.WellPosition, ISubstance>();
            foreach (var prep in preparation)
            {
                foreach (var step in prep.Item2)
                {
                    if (step.HasIntermediateSteps)
                    {
                        foreach (var s in step.IntermediateSteps)
                        {
                            AddPreparationStep(s, preparationMap, prep.Item1.CompoundID);
                        }
                    }
                    else
                    {
                        AddPreparationStep(step, preparationMap, prep.Item1.CompoundID);
                    }
                }
            }
            return preparationMap;
        }

        /// <summary>
        /// The resulting concentration is
        /// TransferVolume*SourceConcentration/(TransferVolume+DiluentVolume). A transfer of 10 into
        /// 90 of diluent from a source of 100 gives 10.
        /// </summary>
        private void AddPreparationStep(PrepareStep step, Dictionary<SimulationOutputParser.WellPosition, ISubstance> prepResult, string name)
        {
            var pos = new SimulationOutputParser.WellPosition(step.TargetPlateID, SimulationOutputParser.WellPosition.GridPositionToWell(step.TargetPlateWellPosition.Item1 + 1, step.TargetPlateWellPosition.Item2 + 1));
            var mixture = new Mixture();
            mixture.AddDiluent(step.DiluentVolume * 1000);
            var dilution = new StockSolution(name, step.SourceConcentration);
            mixture.AddSubstance(dilution, step.TransferVolume * 1000);
            prepResult.Add(pos, mixture);
        }

        /// <summary>
        /// Wells are labelled from a 24-well layout when MeaPlateWellCount is 24 and from the
        /// 96-well layout otherwise. Control compounds skip the concentration ratio but still need
        /// the name and volume checks.
        /// </summary>
        public ResultTuple CompareApplication(PipetAutomationSettings set, List<Dictionary<SimulationOutputParser.WellPosition, ISubstance>> interpreted, double maxDeviation = 0.001)
        {
            var plate = new InfoPlate(set.MeaPlateWellCount == 24 ? InfoPlate.enPlateLayout.Plate_24W300_30GMA : InfoPlate.enPlateLayout.Plate_96W700_100GMA);
            foreach (Compound compound in set.Compounds)
            {
                foreach (int wellID in compound.WellIDs)
                {
                    DilutionSeries dilutionSeries = compound.WellSeries(wellID);
                    var pos = new SimulationOutputParser.WellPosition(meaSlot, plate.Wells[wellID].Label);
                    foreach (InfoDose dose in dilutionSeries)
                    {
                        if (dose.DoseInPicoMole == 0)
                        {
                            continue;
                        }
                        // A dose at series position k is checked against round k-1, so position 1
                        // maps to the first round.
                        int index = dilutionSeries.IndexOf(dose) - 1;
                        if (interpreted.Count <= index)
                        {
                            return ResultTuple.CreateFailTuple("Not enough dilutions applied for compound " + compound.CompoundID);
                        }
                        var simRes = interpreted[index];
                        if (!simRes.ContainsKey(pos))
                        {
                            return ResultTuple.CreateFailTuple("No substance applied for compound " + compound.CompoundID + ", well " + pos.Well + " @ " + dose.Label);
                        }
                        if (!(simRes[pos] is Mixture mix))
                        {
                            return ResultTuple.CreateFailTuple("Well " + pos.Well + " should be a mixture");
                        }
                        if (mix.Name != compound.CompoundID)
                        {
                            return ResultTuple.CreateFailTuple("Well " + pos.Well + " @ " + dose.Label + " should contain " + compound.CompoundID + " instead of " + mix.Name);
                        }

                        if (!compound.IsControl && (dose.DoseInPicoMole / mix.Concentration() < 1 - maxDeviation || dose.DoseInPicoMole / mix.Concentration() > 1 + maxDeviation))
                        {
                            return ResultTuple.CreateFailTuple("Discrepancy between plan and simulation too large for well " + pos.Well + " @ " + dose.Label);
                        }
                        if (set.TargetVolumePerMeaWell * 1000 > mix.TotalVolume())
                        {
                            return ResultTuple.CreateFailTuple("Necessary volume not reached in well " + pos.Well + " @ " + dose.Label);
                        }
                    }
                }
            }

            return ResultTuple.CreateOkTuple();
        }
    }

    /// <summary>
    /// Always reports concentration 0, so it only dilutes.
    /// </summary>
    class Diluent : ISubstance
    {
        public double Concentration() => 0;

        public string Name { get; } = "Diluent";
    }

    /// <summary>
    /// Holds a fixed concentration. ToString truncates it to long before formatting it as a dose.
    /// </summary>
    class StockSolution : ISubstance
    {
        private readonly double concentration;
        public string Name { get; }

        public StockSolution(string name, double concentration)
        {
            Name = name;
            this.concentration = concentration;
        }
        public double Concentration() => concentration;

        public override string ToString()
        {
            return Name + "(" + Tools.Convert.Dose((long)concentration) + ")";
        }
    }

    /// <summary>
    /// LiquidVolume carries Substance and DiluentVolume carries none. Substance may itself be a
    /// Mixture, so Concentration recurses through nested mixtures.
    /// </summary>
    class Mixture : ISubstance
    {
        
        public double DiluentVolume { get; set; }

        public double LiquidVolume { get; set; }
        
        public ISubstance Substance { get; set; }

        /// <summary>
        /// An empty mixture reports "N/A", which also lets AddSubstance replace it.
        /// </summary>
        public string Name => Substance?.Name ?? "N/A";

        public double Concentration()
        {
            if (Substance == null)
            {
                return 0;
            }
            if (LiquidVolume + DiluentVolume == 0)
            {
                return 0;
            }
            return LiquidVolume * Substance.Concentration() / (LiquidVolume + DiluentVolume);
        }

        /// <summary>
        /// Truncates the double volumes to a whole number.
        /// </summary>
        public long TotalVolume()
        {
            return (long)(DiluentVolume + LiquidVolume);
        }

        public void AddDiluent(long volume)
        {
            DiluentVolume += volume;
        }

        /// <summary>
        /// Substances are compared by reference. Adding the same StockSolution object twice is
        /// allowed, but a different object with a real name throws.
        /// </summary>
        public void AddSubstance(ISubstance substance, long volume)
        {
            if (Substance != null && Substance != substance && Substance.Name != "N/A")
            {
                throw new ArgumentException("Can't represent multiple substances");
            }
            LiquidVolume += volume;
            Substance = substance;
        }

        /// <summary>
        /// Removes liquid and diluent in proportion. From 100 liquid and 300 diluent, removing 40
        /// takes 10 liquid and 30 diluent.
        /// </summary>
        public void RemoveVolume(long volume)
        {
            double fracLiquid = volume * LiquidVolume / TotalVolume();
            double fracDiluent = volume - fracLiquid;
            LiquidVolume -= fracLiquid;
            DiluentVolume -= fracDiluent;
        }

        /// <summary>
        /// Three cases apply. An empty mixture takes the whole volume as liquid and wraps mix, and
        /// its existing diluent still dilutes. A different mixture with the same name collapses
        /// into a single StockSolution at the volume-weighted concentration. Anything else,
        /// including a mixture added to itself or one with another name, splits the volume by mix's
        /// liquid fraction and keeps the current substance.
        /// </summary>
        public void AddMixture(Mixture mix, double volume)
        {
            if (LiquidVolume == 0)
            {
                LiquidVolume += volume;
                if (mix != this)
                {
                    Substance = mix;
                }
            }
            else if (this != mix && Name == mix.Name)
            {
                // Example: a total of 200 at concentration 2 plus 100 at 5 gives (500 + 400) / 300
                // = 3.
                var newConc = (mix.Concentration() * volume + Concentration() * TotalVolume()) / (volume + TotalVolume());
                // TotalVolume still includes the old diluent here, so LiquidVolume must be set
                // before DiluentVolume is cleared.
                LiquidVolume = TotalVolume() + volume;
                DiluentVolume = 0;
                Substance = new StockSolution(Substance.Name, newConc);
            }
            else
            {
                var fracLiquid = mix.LiquidVolume / mix.TotalVolume();
                LiquidVolume += volume * fracLiquid;
                DiluentVolume += volume * (1 - fracLiquid);
            }
        }

        /// <summary>
        /// Scales the value down by a multiple of three powers of ten and rounds it to 3 decimals
        /// before scaling back. 1234567 becomes 1.234567, is rounded to 1.235 and is shown as
        /// 1235000. Any exception is printed and the plain name is returned.
        /// </summary>
        public override string ToString()
        {
            try
            {
                double concentration = Concentration();

                if (concentration > 0)
                {
                    double exponent = Math.Log10(concentration);
                    // Integer division truncates toward zero, so floor(log10) of 5 or 4 both give
                    // 3 and -2 gives 0.
                    exponent = (int)Math.Floor(exponent) / 3 * 3;
                    concentration *= Math.Pow(10, -exponent);
                    var conc = (long)(Math.Round((decimal)concentration, 3) * (decimal)Math.Pow(10, exponent));
                    return Name + " Dilution (" + Tools.Convert.Dose(conc) + ")";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return Name;
        }
    }
}
