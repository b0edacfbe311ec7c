/*
 * Shows a dilution preparation plan as well plate views (an MEA plate, the compound holder and one
 * or more mix plates) beside a details pane, and exports the plan as a text log or hands a chosen
 * PDF path to subscribers. Populate must be called first. It stores the settings, rebuilds every
 * plate view, and seeds wellInfos with a title and header text for each well, keyed by the view's
 * Tag string and the well ID. When the last mix plate's handle is created, ShowPrepareSteps
 * colours and enables the wells and appends each step's pipetting text to the matching wellInfos
 * entries. Focusing a well shows its entry, and CreateLog reuses the stored titles and the
 * plateInfos well labels to write the plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using System.Reflection;
using Branelor.Multiwell.Pipet.Utilities;
using GalmeNex;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Step of the prepare allocation slide that shows the details of compound dilution plan
    /// </summary>
    public partial class PipetWizardPrepAllocation : UserControl
    {
        #region Fields

        /// <summary>
        /// Settings from the last Populate call; null until then, so ShowPrepareSteps and CreateLog
        /// only work after Populate has run.
        /// </summary>
        PipetAutomationSettings settings = null;
        /// <summary>
        /// Outer key is a plate view's Tag string ("5" for the MEA plate, otherwise the slot number
        /// as text); inner key is a well ID; the value is the label title and the multi-line
        /// details shown when that well is focused. Details start as a header and grow as
        /// ShowPrepareSteps appends step text.
        /// </summary>
        private Dictionary<string, Dictionary<int, (string title, string details)>> wellInfos = new Dictionary<string, Dictionary<int, (string title, string details)>>();
        /// <summary>
        /// Plate views keyed by the same slot numbers as wellInfos, but as int; ShowPrepareSteps
        /// treats every key other than 5 and the compound holder slot as a mix plate.
        /// </summary>
        private Dictionary<int, BitmapMultiwellSelection> plates = new Dictionary<int, BitmapMultiwellSelection>();
        /// <summary>
        /// Plate models parallel to plates, used to turn a slot number and well ID into a printable
        /// well label.
        /// </summary>
        private Dictionary<int, IWellPlate> plateInfos = new Dictionary<int, IWellPlate>();

        #endregion

        #region C'tor

        /// <summary>
        /// C'tor
        /// </summary>
        public PipetWizardPrepAllocation()
        {
            InitializeComponent();
            // Covers only this control; the inner table layout panels are double buffered in
            // OnLoad.
            DoubleBuffered = true;
        }

        #endregion

        #region Double Buffering

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // DoubleBuffered is a protected property of Control, so reflection is used to switch
            // it on for each of these layout panels, which reduces flicker when they resize.
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                tableLayoutPanel1, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                tableLayoutPanel2, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                tableLayoutPanel3, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                tableLayoutPanel4, new object[] { true });
        }

        #endregion

        #region Method - Populate

        /// <summary>
        /// Populate the dialog
        /// </summary>
        /// <param name="set">pipet automation settings</param>
        /// <param name="meaPlateLayout">layout of the MEA plate</param>
        public void Populate( PipetAutomationSettings set, GalmeNex.InfoPlate.enPlateLayout meaPlateLayout)
        {
            settings = set;
            // Disposes the previous plate views and clears wellInfos, so Populate can run again
            // without the Add calls below throwing on existing keys.
            CleanUp();

            var preparations = set.PrepareSteps;
            // Sums diluent over every step of every compound, taking the sum of the intermediate
            // steps' diluent instead of the step's own when a step has intermediates. Example:
            // steps with 100 and 50 µl plus a step whose intermediates use 30 and 20 µl give 200
            // µl. This one total appears in every compound holder well's details.
            long totalDiluentVolume = preparations.SelectMany(x => x.Item2).Select(x =>
            {
                if (!x.HasIntermediateSteps)
                    return x.DiluentVolume;
                else
                {
                    return x.IntermediateSteps.Select(y => y.DiluentVolume).Sum();
                }
            }).Sum();

            // Cleared here rather than in CleanUp; both must be empty before the views are added,
            // since the mix plate loop uses Add, which throws on a repeated key.
            plateInfos.Clear();
            plates.Clear();

            #region Setup Wellplates

            // Add MEA Plate
            {
                BitmapMultiwellSelection meaPlateSelection = new BitmapMultiwellSelection();
                InfoPlate meaPlate = new InfoPlate();
                meaPlate.Initialize(meaPlateLayout);
                meaPlateSelection.Initialize(meaPlate, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
                meaPlateSelection.AllowActiveStateChange = false;
                // The MEA plate is registered under slot 5 in all three dictionaries (Tag "5",
                // plates[5], plateInfos[5]); ShowPrepareSteps looks it up by that same number.
                meaPlateSelection.Tag = "5";
                meaPlateSelection.Dock = DockStyle.Fill;
                meaPlateSelection.GroupIDUpdater = (state) => state.Item2; // Set group ID from groupID
                meaPlateSelection.EvtWellFocused += OnWellFocused;
                // OnPlateHandleCreated repeats the SetFocusedWell call below once the view has a
                // window handle.
                meaPlateSelection.EvtHandleCreatedFinished += OnPlateHandleCreated;
                meaPlateSelection.SetFocusedWell(-1, false);
                // Only wells allocated to a compound get an entry; focusing any other MEA well
                // leaves the details pane unchanged, because OnWellFocused checks ContainsKey
                // first.
                wellInfos.Add("5", set.WellAllocation.WellsToCompounds.Keys.ToDictionary(x => x, x => (
                                                      $"MEA Plate, Well {meaPlate.Wells[x].Label}", 
                                                      $"Well {meaPlate.Wells[x].Label}{Environment.NewLine}{Environment.NewLine}" +
                                                      $"Compound:\t{set.WellAllocation.WellsToCompounds[x].CompoundID}{Environment.NewLine}" +
$"Series:\t{set.WellAllocation.WellsToCompounds[x].WellSeries(x).ToString(true)}{Environment.NewLine}" +
$"Target Volume:\t{set.TargetVolumePerMeaWell}" + " µl" + Environment.NewLine
                                                      )));
                plates[5] = meaPlateSelection;
                plateInfos[5] = meaPlate;
                groupBoxMeaPlate.Controls.Add(meaPlateSelection);
            }

            // Add CompoundHolder
            {
                // First throws InvalidOperationException when no labware in
                // PreparationLabwareAllocation is a compound holder. The slot found becomes this
                // view's Tag and its dictionary key.
                var compoundPlateSlot = set.PreparationLabwareAllocation
                                    .First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
                BitmapMultiwellSelection compoundPlate = new BitmapMultiwellSelection();
                compoundPlate.Initialize(settings.CompoundHolder, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
                compoundPlate.AllowActiveStateChange = false;
                compoundPlate.Tag = compoundPlateSlot.ToString();
                compoundPlate.GroupIDUpdater = (state) => state.Item2; // Set group ID from groupID
                compoundPlate.EvtWellFocused += OnWellFocused;
                compoundPlate.EvtHandleCreatedFinished += OnPlateHandleCreated; 
                compoundPlate.Dock = DockStyle.Fill;
                compoundPlate.SetFocusedWell(-1, false);
                // One entry per compound, keyed by the source well of that compound's first step.
                // This needs PrepareSteps to hold at least Compounds.Count entries, each with a
                // step, and ToDictionary throws if two compounds share a first source well.
                // Minimum Volume sums the volume each InitialPrepareStep draws from this well: the
                // first intermediate's TransferVolume when the step has intermediates, otherwise
                // the step's own. For example, transfers of 10 and 5 µl give 15 µl.
                wellInfos.Add(compoundPlate.Tag.ToString(), Enumerable.Range(0, set.Compounds.Count).ToDictionary(x => preparations[x].Item2[0].SourcePlateWellBranelorID, x => (
                                                      $"Compound Holder, Well { settings.CompoundHolder.GetWellLabel(preparations[x].Item2[0].SourcePlateWellBranelorID) }", 
                                                      $"Well { settings.CompoundHolder.GetWellLabel(preparations[x].Item2[0].SourcePlateWellBranelorID) }" + Environment.NewLine + Environment.NewLine +
$"Compound ID:\t{preparations[x].Item1.CompoundID}{Environment.NewLine}" +
$"Is Control:\t{preparations[x].Item1.IsControl}{Environment.NewLine}" +
(preparations[x].Item1.IsControl ? $"Concentration:\tControl{Environment.NewLine}" : $"Concentration:\t{Convert.Dose(preparations[x].Item1.StockConcentration)}{Environment.NewLine}") +
$"Name:\t{preparations[x].Item1.CompoundName}{Environment.NewLine}" +
$"Medium:\t{preparations[x].Item1.Medium}{Environment.NewLine}" +
$"Notes:\t{preparations[x].Item1.Notes}{Environment.NewLine}" +
$"Minimum Volume:\t{preparations[x].Item2.Where(s => s is InitialPrepareStep).Sum(s => s.HasIntermediateSteps ? s.IntermediateSteps[0].TransferVolume : s.TransferVolume)}" + " µl" + Environment.NewLine +
$"Total Diluent Volume:\t{totalDiluentVolume}" + " µl"
                                                      )));
                // The Tag stays text for OnWellFocused and wellInfos and is parsed back to int for
                // the plates and plateInfos keys.
                plates[int.Parse((string)compoundPlate.Tag )] = compoundPlate;
                plateInfos[int.Parse((string)compoundPlate.Tag)] = settings.CompoundHolder;
                groupBoxCompounds.Controls.Add(compoundPlate);
            }

            #endregion
            #region  Setup Preparation Plates

            // Collects every slot that a step or intermediate step pipettes into; the HashSet
            // drops repeats, so each mix plate view is created once.
            HashSet<int> preparationPlates = new HashSet<int>();

            foreach (var prep in preparations)
                foreach (var step in prep.Item2)
                {
                    preparationPlates.Add(step.TargetPlateID);
                    if (!step.HasIntermediateSteps)
                        continue;
                    foreach (var intermediate in step.IntermediateSteps)
                    {
                        preparationPlates.Add(intermediate.TargetPlateID);
                    }
                }

            // Sorted ascending so the views appear in slot order in the flow panel and Last() is
            // the highest slot.
            var plateNumbers = preparationPlates.OrderBy(x => x).ToList();

            foreach (var plateID in plateNumbers)
            {
                BitmapMultiwellSelection preparationPlateSelection = new BitmapMultiwellSelection();
                // Mix plates are drawn with the 96-well layout of the generated steps (as in
                // PipetPlateAnalyzer). Every well gets a details entry, so any target well on a
                // mix plate can be looked up.
                InfoPlate mixPlate = new InfoPlate(InfoPlate.enPlateLayout.Plate_96W700_100GMA);
                preparationPlateSelection.Initialize(mixPlate, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
                preparationPlateSelection.AllowActiveStateChange = false;
                preparationPlateSelection.Tag = plateID.ToString();
                preparationPlateSelection.GroupIDUpdater = (state) => state.Item2; // Set group ID from groupID
                preparationPlateSelection.EvtWellFocused += OnWellFocused; 
                // The width is fixed; OnFlowLayoutPanelPlatesSizeChanged makes the height follow
                // the flow panel.
                preparationPlateSelection.Width = 300;
                // Only the highest-numbered plate subscribes, so ShowPrepareSteps runs once that
                // plate's handle is created. When no step has a target plate, the loop never runs
                // and neither does ShowPrepareSteps.
                if (plateID == plateNumbers.Last())
                    preparationPlateSelection.EvtHandleCreatedFinished += OnPreparationPlateHandleCreated;
                preparationPlateSelection.SetFocusedWell(-1, false);
                // Each collected ID becomes a new mix plate view. The IDs must therefore differ
                // from 5 and from the compound holder slot, or this Add and the wellInfos.Add
                // below throw on the duplicate key.
                plates.Add(plateID, preparationPlateSelection);
                // Each entry starts with only the well header; GenerateWellInfosForControlCompound
                // and GenerateWellInfosForRegularCompound append the step text later.
                wellInfos.Add(plateID.ToString(), mixPlate.Wells.Keys.ToDictionary(x => x, x => (
                                                      $"Mix Plate (Slot {plateID.ToString()}), Well {mixPlate.Wells[x].Label}", 
                                                      $"Well {mixPlate.Wells[x].Label}{Environment.NewLine}{Environment.NewLine}"
                                                      )));
                plateInfos.Add(plateID, mixPlate);
                flowLayoutPanelPlates.Controls.Add(preparationPlateSelection);
            }

            #endregion
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Detaches handlers from the plate views in all three containers and disposes them, then
        /// empties the containers and wellInfos; plates and plateInfos are cleared by Populate
        /// instead. Mix plates are detached from OnPreparationPlateHandleCreated and the other two
        /// from OnPlateHandleCreated, matching how Populate subscribed them; removing a handler
        /// that was never added does nothing.
        /// </summary>
        private void CleanUp()
        {
            // Unregister Event Handler
            foreach (var child in flowLayoutPanelPlates.Controls)
            {
                var childBMPS = child as BitmapMultiwellSelection;
                if (childBMPS == null)
                    continue;
                childBMPS.EvtWellFocused -= OnWellFocused;
                childBMPS.EvtHandleCreatedFinished -= OnPreparationPlateHandleCreated;
                childBMPS.Dispose();
            }
            foreach (var child in this.groupBoxMeaPlate.Controls)
            {
                var childBMPS = child as BitmapMultiwellSelection;
                if (childBMPS == null)
                    continue;
                childBMPS.EvtWellFocused -= OnWellFocused;
                childBMPS.EvtHandleCreatedFinished -= OnPlateHandleCreated;
                childBMPS.Dispose();
            }
            foreach (var child in this.groupBoxCompounds.Controls)
            {
                var childBMPS = child as BitmapMultiwellSelection;
                if (childBMPS == null)
                    continue;
                childBMPS.EvtWellFocused -= OnWellFocused;
                childBMPS.EvtHandleCreatedFinished -= OnPlateHandleCreated;
                childBMPS.Dispose();
            }


            flowLayoutPanelPlates.Controls.Clear();
            groupBoxMeaPlate.Controls.Clear();
            groupBoxCompounds.Controls.Clear();
            wellInfos.Clear();
        }

        #endregion

        #region PlateHandleCreated

        /// <summary>
        /// Repeats the focus reset from Populate once the view has its handle; a sender that is not
        /// a BitmapMultiwellSelection is ignored.
        /// </summary>
        private void OnPlateHandleCreated(object sender, EventArgs e)
        {
            BitmapMultiwellSelection wellPlatePanel = sender as BitmapMultiwellSelection;
            wellPlatePanel?.SetFocusedWell(-1, false);
        }

        /// <summary>
        /// Raised only by the highest-numbered mix plate, so every plate view already exists when
        /// this runs. It fills in the plates and the well details before resetting that plate's
        /// focus.
        /// </summary>
        private void OnPreparationPlateHandleCreated(object sender, EventArgs e)
        {
            ShowPrepareSteps();
            BitmapMultiwellSelection wellPlatePanel = sender as BitmapMultiwellSelection;
            wellPlatePanel?.SetFocusedWell(-1, false);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Shows the prepare steps on the plates and generates the well details
        /// </summary>
        private void ShowPrepareSteps()
        {
            // Finds the compound holder slot the same way Populate did, so both resolve to the
            // same slot while the settings are unchanged.
            var compoundPlateSlot = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            BitmapMultiwellSelection compoundPlateSelection = plates[compoundPlateSlot];
            IWellPlate compoundPlate = plateInfos[compoundPlateSlot];
            var preparations = settings.PrepareSteps;
            IWellPlate meaPlate = plateInfos[5];
            BitmapMultiwellSelection meaPlateSelection = plates[5];

            // Every remaining view is a mix plate, keyed by its slot.
            var prepareStepsPlates = plates.Where(x => x.Key != 5 && x.Key != compoundPlateSlot).ToDictionary(x => x.Key, x => x.Value);
            #region Setup initial configuration

            // A holder well is Active only if it is the first source well of some compound; every
            // other holder well is Disabled.
            var compoundPlateInitial = compoundPlate.GetWellIDs().
                ToDictionary(x => x, x => preparations.Any(p => p.Item2[0].SourcePlateWellBranelorID == x) ? BitmapWellPanel.enState.Active : BitmapWellPanel.enState.Disabled); // Compound plate: All compounds active
            compoundPlateSelection.SetWellStates(compoundPlateInitial, false);

            var meaPlateInitial = meaPlate.GetWellIDs().
                ToDictionary(x => x, x => BitmapWellPanel.enState.Disabled); // MEA plate: Only wells w/ compounds active
            foreach (var wellID in settings.WellAllocation.WellsToCompounds.Keys)
            {
                meaPlateInitial[wellID] = BitmapWellPanel.enState.Active;
            }
            meaPlateSelection.SetWellStates(meaPlateInitial, false);

            // Mix plate well states and compound wells come from PipetPlateAnalyzer. Every plate
            // ID it returns must be one Populate created, or the prepareStepsPlates lookups below
            // throw KeyNotFoundException.
            var prepareStepPlatesInitial = PipetPlateAnalyzer.GetMixPlateWellStates(settings); // Mix Plates: Only wells w/ compounds active
            var prepareStepPlatesWells = PipetPlateAnalyzer.GetMixPlateWellsForCompounds(settings);

            #endregion
            #region Update GUI corresponding to Prepare Step

            foreach (var prep in preparations)
            {
                var compound = prep.Item1;
                var steps = prep.Item2;

                // Each compound is one colour group on both plates: its WellIDs mark its MEA
                // wells, and its first step's source well marks its holder well.
                meaPlateSelection.SetGroup(compound.InternalCompoundID, compound.Color);
                meaPlateSelection.SetGroupSelection(compound.InternalCompoundID, compound.WellIDs, false);
                compoundPlateSelection.SetGroup(compound.InternalCompoundID, compound.Color);
                compoundPlateSelection.SetGroupSelection(compound.InternalCompoundID, new List<int> { steps[0].SourcePlateWellBranelorID }, false);

                // Control compounds get only volume lines; the others also get concentrations and
                // onward transfers. Both append to wellInfos, so every step's target must already
                // have an entry and every source slot must be in plateInfos.
                if (compound.IsControl)
                {
                    GenerateWellInfosForControlCompound(steps);
                }
                else
                {
                    GenerateWellInfosForRegularCompound(steps);
                }

            }

            foreach (var wellsForSteps in prepareStepPlatesWells)
            {
                var compound = wellsForSteps.Item1;

                foreach (var plateID in wellsForSteps.Item2.Keys)
                {
                    // A compound's wells can span several mix plates, so its group is set on each
                    // plate the analyzer lists for it.
                    prepareStepsPlates[plateID].SetGroup(compound.InternalCompoundID, compound.Color);
                    prepareStepsPlates[plateID].SetGroupSelection(compound.InternalCompoundID, wellsForSteps.Item2[plateID].ToList(), false);
                }
                
            }
                
            foreach (var prepareStepPlateInitials in prepareStepPlatesInitial)
            {
                // The analyzer's true becomes Active and false becomes Disabled.
                prepareStepsPlates[prepareStepPlateInitials.Key].SetWellStates(prepareStepPlateInitials.Value.ToDictionary(x => x.Key, x => x.Value ? BitmapWellPanel.enState.Active : BitmapWellPanel.enState.Disabled), false);
            }

            #endregion
        }

        /// <summary>
        /// For each step, appends the added volume, the source well and slot, and the resulting
        /// volume to the target well's details. The entry is read and written back whole, because
        /// the dictionary indexer returns a copy of the value tuple.
        /// </summary>
        private void GenerateWellInfosForControlCompound(List<PrepareStep> steps)
        {
            foreach (var step in steps)
            {
                var (title, details) = wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID];
                string newDetails = $"{details}{Environment.NewLine}" +
$"Add { step.TransferVolume } µl  from { plateInfos[step.SourcePlateID].GetWellLabel(step.SourcePlateWellBranelorID) } in slot {step.SourcePlateID.ToString()}" +
$"{Environment.NewLine}" +
$"Resulting in {step.IntermediateVolume} µl{Environment.NewLine}";
                wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID] = (title, newDetails);
            }
        }

        /// <summary>
        /// Appends each step's pipetting text to its target well's details. For a step with
        /// intermediates, each intermediate is written both into that intermediate well's own entry
        /// and, indented by two tabs, into the outer step's entry. The outer step's title, read at
        /// the top of the loop, is named in each intermediate well as "Intermediate Step for".
        /// </summary>
        private void GenerateWellInfosForRegularCompound(List<PrepareStep> steps)
        {
            foreach (var step in steps)
            {
                var (title, details) = wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID];
                string newDetails = $"{details}{Environment.NewLine}" +
$"Target Concentration:\t{Convert.Dose(step.TargetConcentration)}{Environment.NewLine}" +
$"Diluent:\t{step.DiluentVolume} µl{Environment.NewLine}" +
$"Add {step.TransferVolume} µl" +
$" @ {Convert.Dose(step.SourceConcentration)}" +
$" from {plateInfos[step.SourcePlateID].GetWellLabel(step.SourcePlateWellBranelorID)} in slot {step.SourcePlateID.ToString()}" +
$"{Environment.NewLine}";

                // When liquid is passed on, the volume shown is the final volume minus what Next
                // takes. For example, IntermediateVolume 200 µl and Next.TransferVolume 50 µl give
                // "Resulting in 150 µl". With intermediates, the final volume is that of the last
                // intermediate step.
                if (step.Next != null)
                {
                    long intermediateVolume = step.HasIntermediateSteps ? step.IntermediateSteps.Last().IntermediateVolume - step.Next.TransferVolume : step.IntermediateVolume - step.Next.TransferVolume;
                    newDetails += $"Transfer {step.Next.TransferVolume} µl" +
$" to {plateInfos[step.Next.TargetPlateID].GetWellLabel(step.Next.TargetPlateWellBranelorID)} in slot {step.Next.TargetPlateID.ToString()}" +
$"{Environment.NewLine}" +
$"Resulting in {intermediateVolume} µl" +
$" @ {Convert.Dose(step.ResultConcentration)}" +
$"{Environment.NewLine}";
                }
                else
                {
                    // With no Next, the whole final volume stays in the well.
                    long intermediateVolume = step.HasIntermediateSteps ? step.IntermediateSteps.Last().IntermediateVolume : step.IntermediateVolume;
                    newDetails += $"Resulting in {intermediateVolume} µl" +
$" @ {Convert.Dose(step.ResultConcentration)}" +
$"{Environment.NewLine}";
                }

                if (step.HasIntermediateSteps)
                {
                    newDetails += $"\tvia intermediate step(s){Environment.NewLine}";
                    foreach (var intermediateStep in step.IntermediateSteps)
                    {

                        var (titleIntermediate, detailsIntermediate) = wellInfos[intermediateStep.TargetPlateID.ToString()][intermediateStep.TargetPlateWellBranelorID];
                        string newIntermediateDetails = $"Well {plateInfos[intermediateStep.TargetPlateID].GetWellLabel(intermediateStep.TargetPlateWellBranelorID)}" +
                            $"(Slot {intermediateStep.TargetPlateID.ToString()})" +
                            $"{Environment.NewLine}";
                        // The intermediate well's entry begins with its own label and slot,
                        // followed by the outer step's title.
                        detailsIntermediate += $"{newIntermediateDetails}Intermediate Step for {title}{Environment.NewLine}";
                        newDetails += $"\t\t{newIntermediateDetails}";
                        newIntermediateDetails = $"Target Concentration:\t{Convert.Dose(intermediateStep.TargetConcentration)}{Environment.NewLine}";
                        detailsIntermediate += newIntermediateDetails;
                        newDetails += $"\t\t{newIntermediateDetails}";
                        newIntermediateDetails= $"Diluent:\t{intermediateStep.DiluentVolume} µl{Environment.NewLine}";
                        detailsIntermediate += newIntermediateDetails;
                        newDetails += $"\t\t{newIntermediateDetails}";
                        newIntermediateDetails = $"Add {intermediateStep.TransferVolume} µl" +
                            $" @ {Convert.Dose(intermediateStep.SourceConcentration)}" +
                            $" from {plateInfos[intermediateStep.SourcePlateID].GetWellLabel(intermediateStep.SourcePlateWellBranelorID)}" +
                            $" in slot {intermediateStep.SourcePlateID.ToString()}" +
                            $"{Environment.NewLine}";
                        detailsIntermediate += newIntermediateDetails;
                        newDetails += $"\t\t{newIntermediateDetails}";
                        if (intermediateStep.Next != null)
                        {
                            newIntermediateDetails = $"Transfer {intermediateStep.Next.TransferVolume} µl" +
$" to {plateInfos[intermediateStep.Next.TargetPlateID].GetWellLabel(intermediateStep.Next.TargetPlateWellBranelorID)}" +
$" in slot {intermediateStep.Next.TargetPlateID.ToString()}" +
$"{Environment.NewLine}";
                            detailsIntermediate += newIntermediateDetails;
                            newDetails += $"\t\t{newIntermediateDetails}";
                            // The same remainder rule as for the outer step, applied to each
                            // intermediate: its volume minus what its own Next takes.
                            newIntermediateDetails = $"Resulting in {intermediateStep.IntermediateVolume - intermediateStep.Next.TransferVolume} µl" +
$" @ {Convert.Dose(intermediateStep.ResultConcentration)}{Environment.NewLine}{Environment.NewLine}";
                            detailsIntermediate += newIntermediateDetails;
                            newDetails += $"\t\t{newIntermediateDetails}";
                        }
                        else
                        {
                            newIntermediateDetails = $"Resulting in {intermediateStep.IntermediateVolume} µl" +
$" @ {Convert.Dose(intermediateStep.ResultConcentration)}" +
$"{Environment.NewLine}{Environment.NewLine}";
                            detailsIntermediate += newIntermediateDetails;
                            newDetails += $"\t\t{newIntermediateDetails}";
                        }
                        // Written back before the next intermediate is read, so a later
                        // intermediate in the same well appends to this text instead of
                        // overwriting it.
                        wellInfos[intermediateStep.TargetPlateID.ToString()][intermediateStep.TargetPlateWellBranelorID] = (titleIntermediate, detailsIntermediate);
                    }
                }
                // The outer step's entry is written last. It holds the text read at the top of
                // this iteration plus everything appended since.
                wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID] = (title, newDetails);
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Shows the focused well's entry in the label and details box, choosing the plate's entry
        /// by the sender's Tag. Wells without an entry leave the previous text in place. The
        /// wellInfos[tag] indexer throws if no entry exists for the tag.
        /// </summary>
        private void OnWellFocused(object sender, WellPanel.WellClickedEventArgs e)
        {
            var wellPlatePanel = sender as BitmapMultiwellSelection;
            if (wellPlatePanel != null)
            {
                var tag = wellPlatePanel.Tag as string;
                if (tag != null)
                {
                    if (wellInfos[tag].ContainsKey(e.WellID))
                    {
                        var (title, details) = wellInfos[tag][e.WellID];
                        labelPlateAndWell.Text = title;
                        labelPlateAndWell.Visible = true;
                        richTextBoxDetails.Clear();
                        // Splitting on Environment.NewLine matches how the details were built;
                        // word wrap is turned off so the tab-separated columns stay on one line.
                        String[] lines = details.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None);
                        richTextBoxDetails.Lines = lines;
                        richTextBoxDetails.WordWrap = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps every mix plate view as tall as the panel. With the fixed width and content
        /// wrapping off, the views line up side by side and scroll horizontally.
        /// </summary>
        private void OnFlowLayoutPanelPlatesSizeChanged(object sender, EventArgs e)
        {
            foreach (var control in flowLayoutPanelPlates.Controls)
            {
                var wellPlatePanel = control as BitmapMultiwellSelection;
                if (wellPlatePanel != null)
                {
                    wellPlatePanel.Height = flowLayoutPanelPlates.Height;
                }
            }

        }

        #endregion

        #region Write Log To File

        /// <summary>
        /// Cancelling the dialog writes nothing. CreateLog also runs inside the try, so an
        /// exception while building or writing the log is shown in an error box and goes no
        /// further.
        /// </summary>
        private void WriteLogToFile()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.Title = "Select location for log file with Dilution Series Preparation Plan";
                dialog.Filter = "Text File (*.txt)|*.txt";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        System.IO.File.WriteAllText(dialog.FileName, CreateLog()); 
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show($"Error writing Dilution Series Preparation Plan to file! {exc.Message}", "Error writing file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the plan text: a header from the settings, then for each compound its properties
        /// and one block per step. It needs Populate to have run, because step titles come from
        /// wellInfos and well labels from plateInfos.
        /// </summary>
        private string CreateLog()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("MEA Xpress: Dilution Series Preparation Plan");
            output.AppendLine("--------------------------------------------");
            output.AppendLine(string.Empty);
            // Date and time are formatted with the current culture's short date and long time
            // patterns.
            output.AppendLine($"Date:\t{DateTime.Now.ToShortDateString()}, {DateTime.Now.ToLongTimeString()}");
            output.AppendLine($"Version:\t1");
            output.AppendLine($"MEA Plate:\t{settings.MeaPlateWellCount} Wells");
            output.AppendLine($"Dosing:\t {(settings.CumulativeDilutionSeries ? "Cumulative" : "Non-Cumulative")}");
            output.AppendLine($"Reservoir:\t{settings.Reservoir.OpentronsID}");
            output.AppendLine($"Mix Plate:\t{settings.MixingPlate.OpentronsID}");
            output.AppendLine($"Compound Holder:\t{settings.CompoundHolder.OpentronsID}");
            output.AppendLine($"Tip Rack:\t{settings.TipRack.OpentronsID}");
            output.AppendLine(string.Empty);
            output.AppendLine("--------------------------------------------");
            output.AppendLine(string.Empty);


            foreach (var prep in settings.PrepareSteps)
            {
                var compound = prep.Item1;
                var steps = prep.Item2;

                output.AppendLine(string.Empty);
                output.AppendLine($"Compound:\t{compound.CompoundID}");
                output.AppendLine($"Is Control:\t {compound.IsControl}");
                // Controls have no stock concentration or dilution series, so those lines are left
                // out.
                if (!compound.IsControl)
                {
                    output.AppendLine($"Stock Concentration:\t{Convert.Dose(compound.StockConcentration)}");
                    output.AppendLine($"Dilution Series:\t{compound.DilutionSeries.ToString(true)}");
                }
                output.AppendLine(string.Empty);

                foreach (var step in steps)
                {
                    // Control compounds list only volumes. For a step with intermediates, each
                    // intermediate is written, the last one without its result lines, and
                    // AddInfoForLastIntermediateStepToLog then adds the outer step's onward
                    // transfer and the final result taken from the last intermediate.
                    if (compound.IsControl)
                    {
                        WriteControlStepToLog(output, step);
                    }
                    else if (step.HasIntermediateSteps)
                    {
                        foreach (var intermediate in step.IntermediateSteps)
                        {
                            WriteStepToLog(output, intermediate, intermediate == step.IntermediateSteps.Last());
                        }
                        AddInfoForLastIntermediateStepToLog(output, step);
                    }
                    else
                    {
                        WriteStepToLog(output, step);
                    }
                }
                
            }
            return output.ToString();
        }

        /// <summary>
        /// Writes one step block. skipResultVolume suppresses only the result concentration and
        /// volume; the onward transfer lines still appear. The result volume subtracts what Next
        /// takes, as in the details pane: 200 µl with 50 µl transferred gives 150 µl.
        /// </summary>
        private void WriteStepToLog(StringBuilder sb, PrepareStep step, bool skipResultVolume = false)
        {
            sb.AppendLine(string.Empty);
            // Only the title is used; it names the target plate and well.
            var (title, details) = wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID];
            sb.AppendLine($"\t{title}");
            sb.AppendLine($"\tTarget Concentration:\t{Convert.Dose(step.TargetConcentration)}");
            sb.AppendLine($"\tDiluent Volume:\t\t{step.DiluentVolume} µl");
            sb.AppendLine($"\tAdded Volume:\t\t{step.TransferVolume} µl");
            sb.AppendLine($"\tAdded Concentration:\t{Convert.Dose(step.SourceConcentration)}");
            sb.AppendLine($"\tSource Plate Slot:\t{step.SourcePlateID.ToString()}");
            sb.AppendLine($"\tSource Plate Well:\t{plateInfos[step.SourcePlateID].GetWellLabel(step.SourcePlateWellBranelorID)}");
            if (step.Next != null)
            {
                sb.AppendLine($"\tTransferred Volume:\t{step.Next.TransferVolume} µl");
                sb.AppendLine($"\tTarget Plate Slot:\t{step.Next.TargetPlateID.ToString()}");
                sb.AppendLine($"\tTarget Plate Well:\t{plateInfos[step.Next.TargetPlateID].GetWellLabel(step.Next.TargetPlateWellBranelorID)}");
                if (!skipResultVolume)
                {
                    sb.AppendLine($"\tResult Concentration:\t{Convert.Dose(step.ResultConcentration)}");
                    sb.AppendLine($"\tResult Volume:\t\t{step.IntermediateVolume - step.Next.TransferVolume} µl");
                }
            }
            else if (!skipResultVolume)
            {
                sb.AppendLine($"\tResult Concentration:\t{Convert.Dose(step.ResultConcentration)}");
                sb.AppendLine($"\tResult Volume:\t\t{step.IntermediateVolume } µl");
            }
        }

        /// <summary>
        /// Control steps carry no concentrations, so only volumes and source are written, and the
        /// result volume is the step's whole IntermediateVolume.
        /// </summary>
        private void WriteControlStepToLog(StringBuilder sb, PrepareStep step, bool skipResultVolume = false)
        {
            sb.AppendLine(string.Empty);
            var (title, details) = wellInfos[step.TargetPlateID.ToString()][step.TargetPlateWellBranelorID];
            sb.AppendLine($"\t{title}");
            sb.AppendLine($"\tAdded Volume:\t\t{step.TransferVolume} µl");
            sb.AppendLine($"\tSource Plate Slot:\t{step.SourcePlateID.ToString()}");
            sb.AppendLine($"\tSource Plate Well:\t{plateInfos[step.SourcePlateID].GetWellLabel(step.SourcePlateWellBranelorID)}");
            sb.AppendLine($"\tResult Volume:\t\t{step.IntermediateVolume} µl");
        }

        /// <summary>
        /// Completes the block left open after the last intermediate. The onward transfer comes
        /// from the outer step's Next, while the concentration and volume come from the last
        /// intermediate; when Next exists, its transfer volume is subtracted.
        /// </summary>
        private void AddInfoForLastIntermediateStepToLog(StringBuilder sb, PrepareStep step)
        {
            if (step.Next != null)
            {
                sb.AppendLine($"\tTransferred Volume:\t{step.Next.TransferVolume} µl");
                sb.AppendLine($"\tTarget Plate Slot:\t{step.Next.TargetPlateID.ToString()}");
                sb.AppendLine($"\tTarget Plate Well:\t{plateInfos[step.Next.TargetPlateID].GetWellLabel(step.Next.TargetPlateWellBranelorID)}");
                sb.AppendLine($"\tResult Concentration:\t{Convert.Dose(step.IntermediateSteps.Last().ResultConcentration)}");
                sb.AppendLine($"\tResult Volume:\t\t{step.IntermediateSteps.Last().IntermediateVolume - step.Next.TransferVolume} µl");
            }
            else
            {
                sb.AppendLine($"\tResult Concentration:\t{Convert.Dose(step.IntermediateSteps.Last().ResultConcentration)}");
                sb.AppendLine($"\tResult Volume:\t\t{step.IntermediateSteps.Last().IntermediateVolume} µl");
            }

        }

        #endregion

        #region Write Plate Allocation To File

        private void OnButtonSaveLogClick(object sender, EventArgs e)
        {
            WriteLogToFile();
        }

        /// <summary>
        /// This control does not write the PDF itself: it only raises EvtSavePlates with the chosen
        /// path, so nothing is saved if the dialog is cancelled or there are no subscribers.
        /// </summary>
        private void OnButtonSavePlatesClick(object sender, EventArgs e)
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.Title = "Select location for plate overview file";
                dialog.Filter = "PDF Files (*.pdf)|*.pdf";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    EvtSavePlates?.Invoke(this, new SavePlatesEventArgs(dialog.FileName));
                }
            }
        }

        /// <summary>
        /// Carries the file path chosen in the save dialog to EvtSavePlates subscribers.
        /// </summary>
        public class SavePlatesEventArgs : EventArgs
        {
            public string FileName { get; set; }

            public SavePlatesEventArgs(string fileName)
            {
                FileName = fileName;
            }

        }

        /// <summary>
        /// Raised only from OnButtonSavePlatesClick, after a PDF path has been chosen.
        /// </summary>
        public event EventHandler<SavePlatesEventArgs> EvtSavePlates;

        #endregion
    }
}
