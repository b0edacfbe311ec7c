using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PipetWizard;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellGUITests
    {
        private static T Find<T>(Form dlg, string name) where T : Control => (T)dlg.Controls.Find(name, true)[0];

        // The report sheet dialog opens showing the settings it is given and writes the user's
        // changes back into them on OK.
        [Fact]
        public void ReportSheetSettingsDialogShowsTheSettingsAndHandsBackTheChanges()
        {
            var settings = new ReportSheetSettings
            {
                Enabled = true,
                ShowResultTables = false,
                DoseResponsePlotStyle = DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation
            };
            using (var dlg = new ReportSheetSettingsDlg(settings, MultiwellSettings.enApplication.Neuro, false))
            {
                dlg.Show();
                var style = Find<ComboBox>(dlg, "comboBoxDoseResponsePlotStyle");
                var tables = Find<CheckBox>(dlg, "cbResultTables");
                Assert.Equal("CV", style.Text);
                Assert.False(tables.Checked);

                style.SelectedIndex = style.FindStringExact("BoxPlot");
                tables.Checked = true;
                Find<Button>(dlg, "buttonOK").PerformClick();
            }
            Assert.Equal(DoseResponsePlotSettings.enDisplayStyle.BoxPlot, settings.DoseResponsePlotStyle);
            Assert.True(settings.ShowResultTables);
            Assert.True(settings.Enabled);
        }

        // The customization dialog shows the experiment's name and writes each clicked choice
        // into the settings, leaving the other choices of the group unchanged.
        [Fact]
        public void CustomizationDialogShowsTheExperimentAndWritesTheClickedChoices()
        {
            var settings = new ExperimentDefinitionSettings { Experiment = ExperimentDefinitionSettings.enExperiment.TimeEffectTesting };
            Exception error = null;
            ThreadExceptionEventHandler onError = (s, e) => error = e.Exception;
            Application.ThreadException += onError;
            using (var dlg = new ExperimentSettingsCustomizationDlg(settings))
            {
                dlg.Show();
                Assert.Equal("Time-dependent Effects", Find<Label>(dlg, "labelExperimentName").Text);
                Find<RadioButton>(dlg, "radioButtonStimElectrical").PerformClick();
                Find<RadioButton>(dlg, "radioButtonRecordMultiple").PerformClick();
            }
            Application.ThreadException -= onError;
            Assert.Null(error);
            Assert.Equal(ExperimentDefinitionSettings.enStimulation.Electrical, settings.Stimulation);
            Assert.Equal(ExperimentDefinitionSettings.enRecording.MultiFile, settings.Recording);
            Assert.Equal(ExperimentDefinitionSettings.enExperiment.TimeEffectTesting, settings.Experiment);
        }

        // A click on a well in the compound's wells dialog assigns the well to the compound and
        // shows it in the compound's colour.
        [Fact]
        public void ClickOnAWellAssignsItToTheCompound()
        {
            var plate = TestPlates.TwoWells();
            var compound = new Compound(1) { Color = Color.Red };
            using (var dlg = new CompoundWellsDlg(plate, ExperimentAliasGenerator.GetExperimentAliases(ExperimentDefinitionSettings.enExperiment.CompoundTesting)))
            {
                dlg.Initialize(plate.Wells.Keys.ToList(), compound);
                dlg.Show();
                Application.DoEvents();
                var wells = Find<PictureBox>(dlg, "pictureBoxPlateRegion");
                var wellA1 = new Point(wells.Width / 4, wells.Height / 2);
                Cursor.Position = wells.PointToScreen(wellA1);
                var click = new MouseEventArgs(MouseButtons.Left, 1, wellA1.X, wellA1.Y, 0);
                foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wells, new object[] { click });
                Assert.Equal(new[] { 0 }, compound.WellIDs);
                Assert.True(Find<Button>(dlg, "buttonNext").Enabled);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)wells.Image).GetPixel(wellA1.X, wellA1.Y).ToArgb());
            }
        }

        // In the per-well phase dialog, Auto Fill gives each well of the group one phase, which
        // makes the assignment valid, so OK turns on.
        [Fact]
        public void AutoFillOfAPerWellPhaseGroupEnablesOK()
        {
            var plate = TestPlates.TwoWells();
            var group = new Compound(1);
            group.AddWells(plate.Wells.Keys, new DilutionSeries(DilutionSeries.enSeriesType.Labelled));
            using (var dlg = new WellDoseAssignmentDlg(plate, ExperimentAliasGenerator.GetExperimentAliases(ExperimentDefinitionSettings.enExperiment.SimpleRecording)))
            {
                dlg.Initialize(group, new DilutionSeries("Control, Phase 1, Phase 2", DilutionSeries.enSeriesType.Labelled));
                dlg.Show();
                Find<Button>(dlg, "buttonAutoFill").PerformClick();
                Assert.True(Find<Button>(dlg, "buttonOK").Enabled);
            }
        }

        // A dose view of the raw data explorer is laid out in a page of the tab control's size
        // before the tab control receives the page and creates its handles: its nav panel has a
        // height then, and drawing the overview on handle creation does not fail.
        [Fact]
        public void ExplorerViewLaidOutInItsPageKeepsANavPanelWithHeight()
        {
            var guid = Guid.NewGuid();
            var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { Plate = TestPlates.TwoWells(), ExperimentID = new ExperimentIdentifier(guid, 0, 0) };
            settings.RawDataSettings.TimeSegmentFilterSettings.Add(0, new TimeSegmentFilterAlgorithmSettings(0, 100));
            var series = new DilutionSeries(new List<long>(), true, false);
            Exception error = null;
            ThreadExceptionEventHandler onError = (s, e) => error = e.Exception;
            Application.ThreadException += onError;
            using (var form = new Form { Size = new Size(320, 900) })
            {
                var explorer = new RawDataExplorer { Dock = DockStyle.Fill };
                form.Controls.Add(explorer);
                form.Show();
                explorer.SetWell(new WellIdentifier(guid, 0), settings);
                explorer.BeginAddExplorerViews();
                explorer.AddExplorerView(series.First(), series);
                explorer.EndAddExplorerViews();
                Assert.True(Find<NavPanelControl>(form, "navPanelControl").NavPanelHeight > 0);
            }
            Application.ThreadException -= onError;
            Assert.Null(error);
        }

        // SetWells with a shorter well list for a shown experiment leaves only those wells in its view.
        [Fact]
        public void ExperimentOverviewDropsTheWellsThatSetWellsLeavesOut()
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var wells = new List<WellIdentifier> { new WellIdentifier(exp.ExperimentGuid, 0), new WellIdentifier(exp.ExperimentGuid, 1) };
            var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { Plate = TestPlates.TwoWells(), ExperimentID = exp, Wells = wells };
            using (var form = new Form())
            {
                var overview = new ExperimentWellOverview(new AnalyzerSettingsCollection { { exp, settings } });
                form.Controls.Add(overview);
                form.Show();
                overview.SetWells(exp, wells.Take(1).ToList());
                Func<Control, int> count = null;
                count = c => (c is WellPanelWithLabel ? 1 : 0) + c.Controls.Cast<Control>().Sum(count);
                Assert.Equal(1, count(overview));
            }
        }

        // The experiment overview is built for settings that already hold an experiment and
        // starts on the well labels, without the dose choice.
        [Fact]
        public void ExperimentOverviewBuildsWithAnExperimentLoaded()
        {
            var exp = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var wells = new List<WellIdentifier> { new WellIdentifier(exp.ExperimentGuid, 0), new WellIdentifier(exp.ExperimentGuid, 1) };
            var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { Plate = TestPlates.TwoWells(), ExperimentID = exp, Wells = wells };
            using (var overview = new ExperimentOverviewDisplay(new AnalyzerSettingsCollection { { exp, settings } },
                new Branelor.Multiwell.Results.ResultsCompound(1, -9), new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.None)))
                Assert.False(((ToolStrip)overview.Controls.Find("toolStrip1", true)[0]).Items["toolStripComboBoxDose"].Available);
        }

        // A channel selection in one experiment is drawn on that experiment's plate, not on the
        // plate of the experiment drawn last: its channel shows as inactive (red).
        [Fact]
        public void ExperimentOverviewDrawsAChannelSelectionOnItsExperimentsPlate()
        {
            var a = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var b = new ExperimentIdentifier(Guid.NewGuid(), 0, 0);
            var well = new WellIdentifier(a.ExperimentGuid, 1);
            var settings = new AnalyzerSettingsCollection
            {
                { a, new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { Plate = TestPlates.TwoWells(), ExperimentID = a, Wells = new List<WellIdentifier> { well } } },
                { b, new AnalyzerSettings(MultiwellSettings.enApplication.Cardio) { Plate = TestPlates.OneWell(), ExperimentID = b, Wells = new List<WellIdentifier> { new WellIdentifier(b.ExperimentGuid, 0) } } }
            };
            var results = new Branelor.Multiwell.Results.ResultsCompound(1, -9);
            results.AddDose(DilutionSeries.ControlLabel);
            results.Doses[DilutionSeries.ControlLabel].AddCardioWell(well.ExperimentGuid, well.ID, null);
            results.AddChannel(DilutionSeries.ControlLabel, well, 0);
            using (var overview = new ExperimentOverviewDisplay(settings, results, new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.None)))
            {
                ((ToolStripComboBox)((ToolStrip)overview.Controls.Find("toolStrip1", true)[0]).Items["toolStripComboBoxParameter"]).SelectedIndex = 1;
                Bitmap map = null;
                ((OverviewBitmapTool)typeof(ExperimentOverviewDisplay).GetField("bitmapCreator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overview)).EvtNewBitmap += (s, e) => map = e.Bitmap;
                results.SetResultChannelsForWell(well, new[] { 0 });
                Assert.Equal(Color.Red.ToArgb(), map.GetPixel(25, 17).ToArgb());
            }
        }

        // RR intervals in µs are scaled down to fit the dose-response plot's axis; the CVs keep
        // their values, shown and exported.
        [Fact]
        public void DoseResponsePlotKeepsTheCVsWhenItScalesTheMeans()
        {
            string dose = DilutionSeries.ControlLabel;
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            var results = RRIntervalDoseResponse(dose, well);
            using (var plot = new DoseResponsePlot(0))
            {
                plot.Settings.Plate = TestPlates.TwoWells();
                plot.Settings.Doses = new DilutionSeries(new List<long>(), true, false);
                plot.Settings.DisplayStyle = DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation;
                plot.Settings.YAxisExponent = -6;
                plot.Settings.ScalingAllowed = true;
                plot.SetAllRawResults(results);
                plot.AdjustYAxis();
                Assert.Equal(results[dose].CVs[well], double.Parse(plot.GetData().Split('\n')[1].Split(',')[1], System.Globalization.CultureInfo.InvariantCulture), 9);
            }
        }

        /// <summary>
        /// The RR interval dose response of one well of two channels at the control dose, in µs.
        /// </summary>
        private static Dictionary<string, Branelor.Multiwell.Results.DoseResponseResult> RRIntervalDoseResponse(string dose, WellIdentifier well)
        {
            var compound = new Branelor.Multiwell.Results.ResultsCompound(1, -9);
            compound.AddDose(dose);
            compound.Doses[dose].AddCardioWell(well.ExperimentGuid, well.ID, null);
            compound.Doses[dose].Wells[well].AddDefaultSegment();
            foreach (int ch in new[] { 10, 11 })
                compound.Doses[dose].Wells[well].AddChannel(ch);
            compound.SetResultChannelsForWell(well, new[] { 10, 11 });
            foreach (int ch in new[] { 10, 11 })
                foreach (long t in new long[] { 0, 800000 + ch * 20000 })
                    compound.AddNaPeak(new Branelor.Multiwell.Results.ChannelResultAddress(dose, well, 0, ch), new Branelor.CardioTools.NaPeak { MaximumTimeStamp = t }, Branelor.CardioTools.enHBTimeStampType.Maximum);
            return compound.GetDoseResponse(Branelor.Multiwell.Results.Results.enParameter.RRInterval);
        }

        // Means scaled down to fit the axis keep their scale through a switch to the CV style and
        // back: the same results loaded again export the same. A plot without a plate exports the
        // wells under their numbers.
        [Fact]
        public void DoseResponsePlotKeepsTheMeansScaleThroughTheCVStyle()
        {
            string dose = DilutionSeries.ControlLabel;
            var results = RRIntervalDoseResponse(dose, new WellIdentifier(Guid.NewGuid(), 0));
            using (var plot = new DoseResponsePlot(0))
            {
                plot.Settings.Doses = new DilutionSeries(new List<long>(), true, false);
                plot.Settings.DisplayStyle = DoseResponsePlotSettings.enDisplayStyle.MeanScatter;
                plot.Settings.YAxisExponent = -6;
                plot.Settings.ScalingAllowed = true;
                plot.SetAllRawResults(results);
                plot.AdjustYAxis();
                string data = plot.GetData();
                Assert.StartsWith("Dose,Mean,Well 1", data);
                plot.Settings.DisplayStyle = DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation;
                plot.Settings.DisplayStyle = DoseResponsePlotSettings.enDisplayStyle.MeanScatter;
                plot.SetAllRawResults(results);
                plot.AdjustYAxis();
                Assert.Equal(data, plot.GetData());
            }
        }

        // Timing settings stored with the analysis phase on open with its start and duration
        // editable, in the common timing settings and in the experiment timing dialog.
        [Fact]
        public void TimingSettingsWithTheAnalysisPhaseOnOpenWithItsFieldsEnabled()
        {
            var experiment = new ExperimentSettings();
            experiment.CommonPhaseTiming.AnalysisInTestPhase = ExperimentSettings.enAnalysisInTestPhase.Segment;
            using (var dlg = new CommonTimingSettingsDlg(experiment, new GalmeNex.DigitalInSettings(), false, false, false))
                Assert.True(dlg.Controls.Find("nudAnalysisPhaseStart", true)[0].Enabled);
            using (var dlg = new ExperimentSettingsTimingDlg(experiment, false, false))
                Assert.True(Find<NumericUpDown>(dlg, "nudAnalysisPhaseStart").Enabled && Find<NumericUpDown>(dlg, "nudAnalysisPhaseDuration").Enabled);
        }

        // Timing settings kept per step open for a Simple Recording, which hides the scheduler,
        // and OK saves them with the common timing that the dialog shows.
        [Fact]
        public void SimpleRecordingTimingDialogSavesTheCommonTimingItShows()
        {
            var experiment = new ExperimentSettings { HasCommonPhaseTiming = false };
            using (var dlg = new ExperimentTimingConfigDlg(experiment, new GalmeNex.DigitalInSettings(), false, false, false, false))
            {
                dlg.ApplyExperimentDefinition(new ExperimentDefinitionSettings { Experiment = ExperimentDefinitionSettings.enExperiment.SimpleRecording }, false);
                dlg.Show();
                Find<Button>(dlg, "buttonOK").PerformClick();
            }
            Assert.True(experiment.HasCommonPhaseTiming);
        }

        // An electrode selected before the well is initialized again is selected by one click
        // afterwards.
        [Fact]
        public void ElectrodeSelectedBeforeTheWellIsInitializedAgainIsSelectedByOneClick()
        {
            var plate = TestPlates.OneWell();
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            var electrodes = plate.Wells[0].RecordingElectrodes;
            using (var selection = new ElectrodeSelection())
            {
                selection.Initialize(plate, well, electrodes);
                selection.SetGroup(0, Color.Red);
                selection.SelectedElectrodes = new Dictionary<int, List<GalmeNex.InfoElectrode>> { { 0, new List<GalmeNex.InfoElectrode> { electrodes[0] } } };
                selection.Initialize(plate, well, electrodes);
                selection.SetGroup(0, Color.Red);
                var panel = selection.Controls[0].Controls.Cast<Control>().Single(c => c.Tag == electrodes[0]);
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(panel, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
                Assert.Equal(new[] { electrodes[0] }, selection.SelectedElectrodes[0]);
                Assert.Equal(Color.Red.ToArgb(), panel.BackColor.ToArgb());
            }
        }

        // A stimulation phase switched to Once and back to Timer stores the duration it shows
        // again, not the -1 that Once left.
        [Fact]
        public void StimulationPhaseSwitchedFromOnceBackToTimerKeepsItsDuration()
        {
            var timing = new StimulatorPhaseTiming(StimulatorTiming.enStimulatorExperimentPhase.Pipet, "Pipet")
                { Enabled = true, Timing = StimulatorTiming.enStimulatorTiming.Timer, Duration = 30000000 };
            using (var form = new Form())
            {
                form.Controls.Add(new StimulationPhaseTimingDlg(timing, false));
                form.Show();
                var mode = Find<ComboBox>(form, "comboBoxStimulationMode");
                mode.SelectedIndex = 2; // Once
                mode.SelectedIndex = 1; // Timer
            }
            Assert.Equal(30000000, timing.Duration);
        }

        // The PSTH view per channel is built for a well before any channel was chosen: its
        // channel tabs show.
        [Fact]
        public void PSTHViewPerChannelBuildsBeforeAChannelIsChosen()
        {
            var guid = Guid.NewGuid();
            var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Neuro) { Plate = TestPlates.TwoWells(), ExperimentID = new ExperimentIdentifier(guid, 0, 0) };
            settings.ApplicationSettings.SetExperimentGuid(guid);
            ((NeuroSettings)settings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.Add(new WellIdentifier(guid, 0), new SpikeAnalyzerAlgorithmSettings(0, 100));
            var series = new DilutionSeries(new List<long>(), true, false);
            using (var form = new Form())
            {
                var psth = new PSTHControlAnalyzer { Dock = DockStyle.Fill };
                form.Controls.Add(psth);
                form.Show();
                psth.SetAccessMode(Branelor.Multiwell.RawData.RawDataManager.enAccessMode.Channel);
                psth.SetWell(new WellIdentifier(guid, 0), settings);
                psth.BeginAddDisplayPanels();
                psth.AddDisplayPanel(1, series);
                psth.AddDisplayPanel(2, series);
                psth.EndAddDisplayPanels();
                Assert.Equal(2, Find<TabControl>(form, "tabControl").TabCount);
            }
        }

        // Run closes the modal runner dialog before it raises the run command: an analysis that
        // starts from the command finds the forms behind the dialog enabled (under Mono they read
        // as disabled while it is open, and the analysis keeps that state for its end).
        [Fact]
        public void RunnerDialogRaisesTheRunCommandOnceClosed()
        {
            using (var owner = new Form())
            using (var dlg = new BaseRunnerConfigDlg(enAnalysisInstrument.HBDetector, null, default, null, true))
            {
                owner.Show();
                bool? ownerEnabled = null;
                dlg.EvtRunCommand += (s, e) => ownerEnabled = owner.Enabled;
                dlg.Shown += (s, e) => Find<Button>(dlg, "buttonRun").PerformClick();
                dlg.ShowDialog(owner);
                Assert.True(ownerEnabled);
            }
        }

        // Opening the editor of an LED pulse shows its times in whole ms and keeps the stored
        // ones: a 2.5 ms pulse with a 1.5 ms pause stays 2500 and 1500 µs.
        [Fact]
        public void LedPulseEditorKeepsTheStoredTimesWhenItOpens()
        {
            var pulse = new Branelor.Multiwell.Settings.Stimulator.LedStimulusLedSequenceElement(0) { Duration = 2500, Pause = 1500 };
            using (var editor = new LedStimulusLedSettingsDlg())
                editor.Populate(new GalmeNex.InfoLed(0), pulse, 0, 20);
            Assert.Equal(2500, pulse.Duration);
            Assert.Equal(1500, pulse.Pause);
        }

        // With every LED disabled, the LED assignment turns single well selection on and off
        // again; no group is left selected.
        [Fact]
        public void LedAssignmentLeavesSingleWellSelectionWithAllLedsDisabled()
        {
            var stimulator = new GalmeNex.InfoLedStimulator();
            stimulator.Initialize24Well();
            using (var form = new Form())
            {
                var selection = new MultiwellLEDSelection { Dock = DockStyle.Fill };
                form.Controls.Add(selection);
                selection.Initialize(new List<Compound>(), stimulator.StimulatorPlate);
                form.Show();
                selection.SetGroupSequence(new List<(int, int)>(), new List<(int, int)> { (2, -2) });
                var pointer = Find<ToolStrip>(form, "toolStrip1").Items.OfType<ToolStripButton>().Single(b => b.ToolTipText == "Enable Single Well Selection");
                pointer.PerformClick();
                pointer.PerformClick();
                Assert.Equal(-1, selection.SelectedGroup);
            }
        }

        // A mix plate's calibrate button in the pipetting wizard stays off until labware calibration is allowed.
        [Fact]
        public void MixPlateCalibrationWaitsUntilLabwareCalibrationIsAllowed()
        {
            var settings = new PipetAutomationSettings();
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            using (var form = new Form())
            {
                var row = new LabwareCalibrationInterface();
                form.Controls.Add(row);
                row.Populate(6, settings.MixingPlate, new List<InfoPipette> { settings.Pipettor.LeftPipette }, false);
                form.Show();
                var calibrate = Find<Button>(form, "buttonCalibrateLeft");
                Assert.False(calibrate.Enabled);
                row.EnableCalibrate(true);
                Assert.True(calibrate.Enabled);
            }
        }

        // Clearing the checked channel selection type outside populate, so that neither type is
        // checked, leaves the type unset; no type is chosen for the user.
        [Fact]
        public void ChannelSelectionTypeClearedOutsidePopulateStaysUnset()
        {
            var settings = new NeuroOfflineChannelSelectionAlgorithmSettings(0);
            using (var form = new Form())
            {
                var dlg = new NeuroChannelSelectionSettingsDlg();
                form.Controls.Add(dlg);
                form.Show();
                dlg.ViewModel.Populate(settings, new DilutionSeries("Control", DilutionSeries.enSeriesType.Numeric), 12, -12, settings.GetParameterNames().ToDictionary(x => x, x => true));
                Find<RadioButton>(form, "rbBestChannel").Checked = false;
                Assert.Null(dlg.ViewModel.GetChannelSelectionType());
            }
        }

        // A calibration row populated again with a pipette on each mount shows the button of the
        // mount that had no pipette before.
        [Fact]
        public void CalibrationRowRepopulatedWithTwoPipettesShowsBothMounts()
        {
            var settings = new PipetAutomationSettings();
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Multi_Gen2, InfoPipettor.enMount.Right);
            using (var form = new Form())
            {
                var row = new LabwareCalibrationInterface();
                form.Controls.Add(row);
                row.Populate(6, settings.MixingPlate, new List<InfoPipette> { settings.Pipettor.LeftPipette });
                row.Populate(6, settings.MixingPlate, new List<InfoPipette> { settings.Pipettor.LeftPipette, settings.Pipettor.RightPipette });
                form.Show();
                Assert.True(Find<Button>(form, "buttonCalibrateRight").Visible);
            }
        }
    }
}
