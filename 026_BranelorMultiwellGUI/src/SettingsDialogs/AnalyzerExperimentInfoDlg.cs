/*
 * Shows one or more multiwell settings for viewing only: each tab page gets an existing settings
 * control, which is disabled or has its controls switched off. When several settings are given,
 * their compounds are merged into one ExperimentSettings built from a copy of the first; every
 * other tab reads the first settings. Two tabs choose between two controls: Timing picks common
 * phase timing or a scheduler, and Stimulus Definition picks an imported-file view or a definition
 * view. An LED tab is added only when an LED definition exists. The Close button reads out the lab
 * book before closing, and the compound control is finished in FormClosing, which also runs when
 * the window is closed another way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using StimulatorSettings = Branelor.Multiwell.Settings.Stimulator.StimulatorSettings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class AnalyzerExperimentInfoDlg : Form
    {
        /// <summary>
        /// These three are fields, unlike the other tab controls, because the close handlers and
        /// Dispose use them after Initialize has returned.
        /// </summary>
        private CompoundSettingsDlg compound;
        private MultiwellElectrodeSelection multiwellElectrodeSelection;
        private LabBookSettingsDlg labBook;

        #region Construction

        /// <summary>
        /// A single settings object is shown with its own ExperimentSettings.
        /// </summary>
        public AnalyzerExperimentInfoDlg(MultiwellSettings settings, bool isAnalyzer)
            : base()
        {
            Initialize(settings, settings.ExperimentSettings, isAnalyzer);
        }

        /// <summary>
        /// The list must hold at least one entry, because both branches read settings[0]. Only the
        /// compounds are merged across entries.
        /// </summary>
        public AnalyzerExperimentInfoDlg(List<MultiwellSettings> settings, bool isAnalyzer)
        {
            if (settings.Count > 1)
            {
                var exp = CreateCommonExperimentSettings(settings);
                Initialize(settings[0], exp, isAnalyzer);
            }
            else
            {
                Initialize(settings[0], settings[0].ExperimentSettings, isAnalyzer);
            }
        }

        /// <summary>
        /// InitializeComponent has to run first, since every tab page filled below is created
        /// there.
        /// </summary>
        private void Initialize(MultiwellSettings settings, ExperimentSettings experimentSettings, bool isAnalyzer)
        {
            this.InitializeComponent();
            // The window icon follows the isAnalyzer flag.
            this.Icon = isAnalyzer ? Resources.Multiwell_Analyzer_AppIcon : Resources.Multiwell_Screen_AppIcon;

            this.labBook = new LabBookSettingsDlg(settings.LabBook, false, null);
            this.labBook.Dock = DockStyle.Fill;
            this.labBook.EnableControls(isAnalyzer, settings.DataSourceSettings.SelectedDataSource);
            this.tabPageLabBook.Controls.Add(this.labBook);

            // This gets experimentSettings, which may be the merged copy, so compounds from all
            // given settings appear on this tab.
            this.compound = new CompoundSettingsDlg(settings.Plate, experimentSettings, settings.ExperimentDefinition.Experiment);
            this.compound.Dock = DockStyle.Fill;
            this.compound.EnableControls(false, true);
            this.tabPageCompound.Controls.Add(this.compound);

            // With common phase timing the Timing tab gets a CommonTimingSettingsDlg. Otherwise it
            // gets a disabled SchedulerSettingsDlg.
            if (experimentSettings.HasCommonPhaseTiming)
            {
                // The last argument is true when at least one digital-out entry is enabled.
                CommonTimingSettingsDlg common = new CommonTimingSettingsDlg(
                    experimentSettings, 
                    settings.DataSourceSettings.DigitalInSettings, 
                    false, 
                    settings.Plate.IsMultiplexPlate(),
                    settings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos.Values.Any(i=>i.Enabled));

                common.Dock = DockStyle.Fill;
                common.EnableControls(false);
                this.tabPageTiming.Controls.Add(common);
            }
            else 
            {
                SchedulerSettingsDlg scheduler = new SchedulerSettingsDlg(settings.Plate.IsMultiplexPlate());
                scheduler.Dock = DockStyle.Fill;
                scheduler.Enabled = false;
                scheduler.Initialize(experimentSettings, settings.DataSourceSettings.AutomaticHeadstageBoot);
                this.tabPageTiming.Controls.Add(scheduler);
            }

            // Stimulator settings, and the LED and data source tabs below, always come from the
            // first settings, even when a merged list was given.
            StimulatorSettings set = settings.ApplicationSettings.StimulatorSettings;
            this.multiwellElectrodeSelection = new MultiwellElectrodeSelection();
            this.multiwellElectrodeSelection.Dock = DockStyle.Fill;
            this.multiwellElectrodeSelection.Enabled = false;
            // Multiple selection is allowed only in Voltage stimulation mode.
            this.multiwellElectrodeSelection.MultiSelect = set.StimulationMode == StimulatorSettings.enStimulationMode.Voltage;
            // The selection is filled before the control is added to its tab page.
            this.PopulateStimulationElectrodes(set, settings.Plate, experimentSettings.Compounds);
            this.tabPageStimulationElectrodes.Controls.Add(this.multiwellElectrodeSelection);

            // Stimuli loaded from an imported file are shown in an import view. Other stimuli get
            // a definition view that is fed hardware info built here from the plate and the data
            // source.
            if (set.FromImportedFile)
            {
                StimulusImportView stimImpView = new StimulusImportView();
                stimImpView.Dock = DockStyle.Fill;
                stimImpView.Enabled = false;
                stimImpView.Initialize(set);
                tabPageStimulusDefinition.Controls.Add(stimImpView);
            }
            else
            {
                StimulusSettingsDlg stimulationControls = new StimulusSettingsDlg();
                stimulationControls.Dock = DockStyle.Fill;
                var hw = new StimulatorHardwareInfo();
                hw.StimulatorSettings = new GalmeNex.StimulatorSettings(settings.Plate);
                // The tick, voltage range and current range depend only on whether the data source
                // is MultiwellSysavik; every other source gets 20, 10000000 and 1000000.
                hw.StimulatorSettings.Tick = settings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik ? 40 : 20;
                hw.StimulatorSettings.VoltageRange = settings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik ? 5000000 : 10000000;
                // A MultiwellSysavik source gets a current range of 0.
                hw.StimulatorSettings.CurrentRange = settings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik ? 0 : 1000000;
                stimulationControls.Initialize(settings.Application, set, hw);
                stimulationControls.EnableControls(false);
                this.tabPageStimulusDefinition.Controls.Add(stimulationControls);

            }
            // The Schedule tab always gets a timing control, whichever stimulus view was chosen
            // above.
            StimulatorTimingDlg stimulationTimingControls = new StimulatorTimingDlg();
            stimulationTimingControls.Initialize(set.Timing, null, false);
            stimulationTimingControls.EnableControls(false);
            stimulationTimingControls.Dock = DockStyle.Fill;
            this.tabPageSchedule.Controls.Add(stimulationTimingControls);

            if (settings.ApplicationSettings.LedStimulatorSettings.HasDefinition())
            {
                LedStimulatorSettingsDlg ledStimulatorDlg = new LedStimulatorSettingsDlg(false);
                ledStimulatorDlg.Initialize(
                    settings.ApplicationSettings.LedStimulatorSettings,
                    settings.ExperimentSettings.Compounds,
                    settings.ApplicationSettings.LedStimulatorSettings.LedStimulator);
                ledStimulatorDlg.EnableControls(false);
                ledStimulatorDlg.Dock = DockStyle.Fill;

                TabPage tab = new TabPage("LED Stimulation");
                tab.Controls.Add(ledStimulatorDlg);

                // TabPages.Add appends, so the LED tab sits after Data Source.
                this.tabControlInfos.TabPages.Add(tab);
            }

            DataSourceConfigDlg dataSourceDlg = new DataSourceConfigDlg();
            // The third argument is the inverse of AutomaticHeadstageBoot.
            dataSourceDlg.Initialize(settings.DataSourceSettings, true, !settings.DataSourceSettings.AutomaticHeadstageBoot);
            dataSourceDlg.EnableControls(false, false);
            dataSourceDlg.Dock = DockStyle.Fill;
            this.tabPageDataSource.Controls.Add(dataSourceDlg);
        }

        /// <summary>
        /// Marks each well's stimulation electrodes in one of two groups. An ID in the
        /// defined-pattern list goes to group 0, and an ID found only in the inverted-pattern list
        /// goes to group 1. Because of the else-if, an ID in both lists lands in group 0 only, and
        /// an ID in neither list stays unselected.
        /// </summary>
        private void PopulateStimulationElectrodes(StimulatorSettings set, InfoPlate plat, List<Compound> compounds)
        {
            this.multiwellElectrodeSelection.Initialize(plat, compounds, BaseMultiwellElectrodeSelection.enElectrodeType.Stimulation);
            this.multiwellElectrodeSelection.SetElectrodeGroup(0, Color.Red, Resources.Multiwell_stimulator_stimulus_posneg_red, "Regular stimulus pattern");
            this.multiwellElectrodeSelection.SetElectrodeGroup(1, Color.LimeGreen, Resources.Multiwell_stimulator_stimulus_negpos_green, "Inverted stimulus pattern (bipolar stimulation)");
            // Current mode hides the inverted group and puts everything in group 0. MultiSelect
            // is set only for Voltage, so group 1 stays visible in every other mode.
            if (set.StimulationMode == StimulatorSettings.enStimulationMode.Current)
            {
                this.multiwellElectrodeSelection.SetGroupVisibility(1, false);
                this.multiwellElectrodeSelection.SetSelectedGroup(0);
            }
            foreach (InfoWell well in plat.Wells.Values)
            {
                // A dictionary is built for every well and always holds both keys, even when both
                // lists stay empty.
                Dictionary<int, List<InfoElectrode>> selected = new Dictionary<int, List<InfoElectrode>>();
                selected.Add(0, new List<InfoElectrode>());
                selected.Add(1, new List<InfoElectrode>());
                foreach (InfoElectrode channel in well.StimulationElectrodes)
                {
                    if (set.StimulationElectrodeIDsDefinedPattern.Contains(channel.ChannelID))
                    {
                        selected[0].Add(channel);
                    }
                    else if (set.StimulationElectrodeIDsInvertedPattern.Contains(channel.ChannelID))
                    {
                        selected[1].Add(channel);
                    }
                }
                // Wells are identified with Guid.Empty plus the well ID.
                this.multiwellElectrodeSelection.SetSelectedElectrodes(new WellIdentifier(Guid.Empty, well.ID), selected);

                // Only the well with ID 0 is selected for display. If no well has that ID, none is
                // selected.
                if (well.ID == 0)
                {
                    this.multiwellElectrodeSelection.SelectWellAndElectrodes(new WellIdentifier(Guid.Empty, well.ID), well.StimulationElectrodes, selected, true);
                }
            }

            // Clearing the history after all setup calls leaves none of these programmatic
            // selections in it.
            this.multiwellElectrodeSelection.ClearHistory();
        }

        /// <summary>
        /// Starts from a copy of the first experiment settings, then walks every settings object,
        /// the first included. A compound counts as the same only when both InternalCompoundID and
        /// CompoundID match. An unmatched compound is copied in, and wells missing from the match
        /// are added with a copied dilution series. For example, if A has compound X in wells 1 and
        /// 2 and B has X in wells 2 and 3, the result has X in wells 1, 2 and 3, and well 2 keeps
        /// A's series.
        /// </summary>
        private ExperimentSettings CreateCommonExperimentSettings(List<MultiwellSettings> settings)
        {
            ExperimentSettings result = new ExperimentSettings();
            result.Copy(settings[0].ExperimentSettings);
            foreach (var set in settings)
            {
                foreach (var comp in set.ExperimentSettings.Compounds)
                {
                    var existingComp = result.Compounds.FirstOrDefault(x => x.InternalCompoundID == comp.InternalCompoundID && x.CompoundID == comp.CompoundID);
                    if (existingComp == null)
                    {
                        Compound c = new Compound(comp.InternalCompoundID);
                        c.Copy(comp);
                        result.Compounds.Add(c);
                        existingComp = c;
                    }
                    foreach (var well in comp.WellIDs)
                    {
                        if (!existingComp.WellIDs.Contains(well))
                        {
                            // A new series is filled by Copy, so the result does not hold the
                            // source compound's series object.
                            DilutionSeries series = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
                            series.Copy(comp.WellSeries(well));
                            existingComp.AddWell(well, series);
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Events

        /// <summary>
        /// ReadOut runs before Close, while the lab book control is still alive.
        /// </summary>
        private void OnButtonCloseClick(object sender, EventArgs e)
        {
            this.labBook.ReadOut();
            this.Close();

        }


        /// <summary>
        /// This also runs when the window is closed by other means than the Close button.
        /// </summary>
        private void OnAnalyzerExperimentInfoDlgFormClosing(object sender, FormClosingEventArgs e)
        {
            this.compound.Finish();
        }
        #endregion
        #region Disposal

        /// <summary>
        /// The null-conditional calls cover fields left null if Initialize stopped before creating
        /// them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                this.labBook?.Dispose();
                this.multiwellElectrodeSelection?.Dispose();
                this.compound?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
