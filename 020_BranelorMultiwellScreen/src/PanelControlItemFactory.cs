/*
 * Turns a panel item kind into a ready PanelControlItem for the Multiwell screen's control panel.
 * CreateItem takes an enPanelControlItem value, a location and a showText flag, and passes them to
 * one private static builder per kind. Each builder fills a PanelControlItemConfiguration with the
 * pictures, captions, tooltip and flags for that button. It then passes the kind, location and
 * flag to the PanelControlItem constructor. Start/stop style items fill both the enabled and the
 * running sets and set CanRun, while settings items fill only the disabled and enabled sets and
 * set CanRun to false. The builders keep no state, so items can be created in any order and each
 * call constructs a new item.
 */
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PanelControls;
using Branelor.MultiwellScreen.Properties;
using System;
using System.Drawing;

namespace Branelor.MultiwellScreen
{
    /// <summary>
    /// Holds no fields, and its only public member is the virtual dispatcher. A derived factory can
    /// therefore replace or extend the mapping and still reach the private builders through
    /// base.CreateItem for the kinds it does not handle itself.
    /// </summary>
    public class PanelControlItemFactory
    {
        /// <summary>
        /// Maps each enum kind to its builder and returns that builder's item unchanged. The
        /// location and showText arguments are forwarded as given, with no checks, so a caller
        /// laying out several items must work out each Point itself. The return type is the
        /// interface, which lets an override return another implementation for some kinds. For
        /// example, CreateItem(enPanelControlItem.Compounds, new Point(0, 0), true) goes to
        /// CreateSettingsCompounds and yields an item whose configuration has CanRun false.
        /// </summary>
        public virtual IPanelControlItem CreateItem(enPanelControlItem item, Point location, bool showText)
        {
            // Every case returns at once, so none falls through. Two cases reach builders with
            // different names: MeaStimSettings goes to CreateSettingsStimulator and
            // OptoStimSettings goes to CreateSettingsLedStimulator.
            switch (item)
            {
                case enPanelControlItem.ExperimentStartStop:
                {
                    return CreateExperimentStartStop(location, showText);
                }

                case enPanelControlItem.ExploreStartStop:
                {
                    return CreateExploreStartStop(location, showText);
                }

                case enPanelControlItem.StimulatorStartStop:
                {
                    return CreateStimulatorStartStop(location, showText);
                }

                case enPanelControlItem.PlateInsertEject:
                {
                    return CreatePlateInsertEject(location, showText);
                }

                case enPanelControlItem.OpenFile:
                {
                    return CreateOpenFile(location, showText);
                }

                case enPanelControlItem.SaveResults:
                {
                    return CreateSaveResults(location, showText);
                }

                case enPanelControlItem.Compounds:
                {
                    return CreateSettingsCompounds(location, showText);
                }

                case enPanelControlItem.ExperimentalFlow:
                {
                    return CreateSettingsExperimentFlow(location, showText);
                }

                case enPanelControlItem.DataSourceSettings:
                {
                    return CreateSettingsDataSource(location, showText);
                }

                case enPanelControlItem.LabBook:
                {
                    return CreateSettingsLabbook(location, showText);
                }

                case enPanelControlItem.RecorderSettings:
                {
                    return CreateSettingsRecorder(location, showText);
                }

                case enPanelControlItem.MeaStimSettings:
                {
                    return CreateSettingsStimulator(location, showText);
                }

                case enPanelControlItem.AnalyzerSettings:
                {
                    return CreateSettingsAnalyzer(location, showText);
                }

                case enPanelControlItem.ReportSettings:
                {
                    return CreateSettingsReport(location, showText);
                }

                case enPanelControlItem.OptoStimulatorStartStop:
                {
                    return CreateOptoStimulatorStartStop(location, showText);
                }

                case enPanelControlItem.OptoStimSettings:
                {
                    return CreateSettingsLedStimulator(location, showText);
                }

                case enPanelControlItem.HeadstagePower:
                {
                    return CreateHeadstagePower(location, showText);
                }

                case enPanelControlItem.MeaXpress:
                {
                    return CreateMeaXpress(location, showText);
                }

                // Any value without a case above ends here, such as an integer cast to the enum or
                // a kind that has no builder. The exception carries the parameter name "item" and
                // the offending value, and supplies no message text of its own.
                default:
                {
                    throw new ArgumentOutOfRangeException("item", item, null);
                }
            }
        }

        /// <summary>
        /// Builds the experiment button. The enabled pictures show start and the running pictures
        /// show stop, and the running caption changes from "Experiment Running" to "Stop
        /// Experiment" under the mouse, so one button both starts and stops. The three non-running
        /// captions are the same text. ItemWidth 120 is set here and in three other builders
        /// (stimulator, save results, MEA Xpress), while the rest leave the configuration's default
        /// width.
        /// </summary>
        private static PanelControlItem CreateExperimentStartStop(Point location, bool showText)
        {
            // The object initializer fills the whole configuration before the item is constructed,
            // so the constructor receives complete settings. Any field not named here keeps its
            // default value.
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_start_dis,
                ImageEnabled = Resources.Multiwell_start_en,
                ImageEnabledMouseOver = Resources.Multiwell_start_over,
                ImageRunning = Resources.Multiwell_stop_en,
                ImageRunningMouseOver = Resources.Multiwell_stop_over,
                TextDisabled = "Start Experiment",
                TextEnabled = "Start Experiment",
                TextEnabledMouseOver = "Start Experiment",
                TextRunning = "Experiment Running",
                TextRunningMouseOver = "Stop Experiment",
                ToolTipText = "Start or stop the experiment.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true,
                ItemWidth = 120
            };
            // The kind given to the constructor is written out here rather than taken from
            // CreateItem. When a builder is copied for a new kind, this argument must be changed
            // as well, or the item will carry the wrong kind.
            return new PanelControlItem(enPanelControlItem.ExperimentStartStop, location, showText, config);
        }

        /// <summary>
        /// Same shape as the experiment button, but with the explore pictures and the shorter
        /// running captions "Running" and "Stop". No ItemWidth is set, so the default width
        /// applies.
        /// </summary>
        private static PanelControlItem CreateExploreStartStop(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_explore_start_dis,
                ImageEnabled = Resources.Multiwell_explore_start_en,
                ImageEnabledMouseOver = Resources.Multiwell_explore_start_over,
                ImageRunning = Resources.Multiwell_explore_stop_en,
                ImageRunningMouseOver = Resources.Multiwell_explore_stop_over,
                TextDisabled = "Explore",
                TextEnabled = "Explore",
                TextEnabledMouseOver = "Explore",
                TextRunning = "Running",
                TextRunningMouseOver = "Stop",
                ToolTipText = "Explore cell culture.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.ExploreStartStop, location, showText, config);
        }
        /// <summary>
        /// Start/stop toggle for the stimulator, built like the explore button apart from its
        /// stimulate pictures, its tooltip and the 120 width.
        /// </summary>
        private static PanelControlItem CreateStimulatorStartStop(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_stimulate_start_dis,
                ImageEnabled = Resources.Multiwell_stimulate_start_en,
                ImageEnabledMouseOver = Resources.Multiwell_stimulate_start_over,
                ImageRunning = Resources.Multiwell_stimulate_stop_en,
                ImageRunningMouseOver = Resources.Multiwell_stimulate_stop_over,
                TextDisabled = "Stimulate",
                TextEnabled = "Stimulate",
                TextEnabledMouseOver = "Stimulate",
                TextRunning = "Running",
                TextRunningMouseOver = "Stop",
                ToolTipText = "Start or stop the stimulator.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true,
                ItemWidth = 120
            };
            return new PanelControlItem(enPanelControlItem.StimulatorStartStop, location, showText, config);
        }

        /// <summary>
        /// Toggle whose enabled pictures and captions offer insertion and whose running ones offer
        /// ejection. The running caption stays "Eject Plate" with or without the mouse. Here the
        /// running state is the one in which ejecting is offered, not a process that is under way.
        /// </summary>
        private static PanelControlItem CreatePlateInsertEject(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_eject_dis,
                ImageEnabled = Resources.Multiwell_insert_en,
                ImageEnabledMouseOver = Resources.Multiwell_insert_over,
                ImageRunning = Resources.Multiwell_eject_en,
                ImageRunningMouseOver = Resources.Multiwell_eject_over,
                TextDisabled = "Insert Plate",
                TextEnabled = "Insert Plate",
                TextEnabledMouseOver = "Insert Plate",
                TextRunning = "Eject Plate",
                TextRunningMouseOver = "Eject Plate",
                ToolTipText = "Insert or eject the plate.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.PlateInsertEject, location, showText, config);
        }

        /// <summary>
        /// CanRun is true, but the running pictures and captions repeat the enabled ones. The
        /// button therefore looks the same in the enabled and running states, and only the
        /// mouse-over picture differs. The caption "Open File" is used in all five states.
        /// </summary>
        private static PanelControlItem CreateOpenFile(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_open_file_dis,
                ImageEnabled = Resources.Multiwell_open_file_en,
                ImageEnabledMouseOver = Resources.Multiwell_open_file_over,
                ImageRunning = Resources.Multiwell_open_file_en,
                ImageRunningMouseOver = Resources.Multiwell_open_file_over,
                TextDisabled = "Open File",
                TextEnabled = "Open File",
                TextEnabledMouseOver = "Open File",
                TextRunning = "Open File",
                TextRunningMouseOver = "Open File",
                ToolTipText = "Open a file for replaying.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.OpenFile, location, showText, config);
        }

        /// <summary>
        /// Like the open-file button, the running set repeats the enabled set, and "Save Results"
        /// is the caption in all five states. This builder also sets the wider 120 item width.
        /// </summary>
        private static PanelControlItem CreateSaveResults(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_save_and_report_dis,
                ImageEnabled = Resources.Multiwell_save_and_report_en,
                ImageEnabledMouseOver = Resources.Multiwell_save_and_report_over,
                ImageRunning = Resources.Multiwell_save_and_report_en,
                ImageRunningMouseOver = Resources.Multiwell_save_and_report_over,
                TextDisabled = "Save Results",
                TextEnabled = "Save Results",
                TextEnabledMouseOver = "Save Results",
                TextRunning = "Save Results",
                TextRunningMouseOver = "Save Results",
                ToolTipText = "Save results after replaying.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true,
                ItemWidth = 120
            };
            return new PanelControlItem(enPanelControlItem.SaveResults, location, showText, config);
        }

        /// <summary>
        /// The first of the settings buttons. Only the disabled, enabled and enabled mouse-over
        /// pictures and captions are given, and CanRun is false, so the running pictures and
        /// captions stay at their defaults. The tooltip "Define Compounds" differs from the
        /// caption.
        /// </summary>
        private static PanelControlItem CreateSettingsCompounds(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_experiment_dis,
                ImageEnabled = Resources.Multiwell_experiment_en,
                ImageEnabledMouseOver = Resources.Multiwell_experiment_over,
                TextDisabled = "Compounds",
                TextEnabled = "Compounds",
                TextEnabledMouseOver = "Compounds",
                ToolTipText = "Define Compounds",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.Compounds, location, showText, config);
        }

        /// <summary>
        /// A settings button laid out like Compounds. Its kind is ExperimentalFlow while the
        /// builder name says ExperimentFlow, so a search on one spelling misses the other.
        /// </summary>
        private static PanelControlItem CreateSettingsExperimentFlow(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_experimental_flow_dis,
                ImageEnabled = Resources.Multiwell_experimental_flow_en,
                ImageEnabledMouseOver = Resources.Multiwell_experimental_flow_over,
                TextDisabled = "Experimental Flow",
                TextEnabled = "Experimental Flow",
                TextEnabledMouseOver = "Experimental Flow",
                ToolTipText = "Define Experimental Flow",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.ExperimentalFlow, location, showText, config);
        }

        /// <summary>
        /// A settings button whose caption and tooltip both read "Data Acquisition Setup", although
        /// its kind is DataSourceSettings. CanRun is false and the running set is left unset.
        /// </summary>
        private static PanelControlItem CreateSettingsDataSource(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_datasource_settings_dis,
                ImageEnabled = Resources.Multiwell_datasource_settings_en,
                ImageEnabledMouseOver = Resources.Multiwell_datasource_settings_over,
                TextDisabled = "Data Acquisition Setup",
                TextEnabled = "Data Acquisition Setup",
                TextEnabledMouseOver = "Data Acquisition Setup",
                ToolTipText = "Data Acquisition Setup",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.DataSourceSettings, location, showText, config);
        }

        /// <summary>
        /// A settings button for the lab book, with the same text as caption and tooltip. The
        /// running set is left unset because CanRun is false.
        /// </summary>
        private static PanelControlItem CreateSettingsLabbook(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_labbook_dis,
                ImageEnabled = Resources.Multiwell_labbook_en,
                ImageEnabledMouseOver = Resources.Multiwell_labbook_over,
                TextDisabled = "Lab Book",
                TextEnabled = "Lab Book",
                TextEnabledMouseOver = "Lab Book",
                ToolTipText = "Lab Book",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };

            return new PanelControlItem(enPanelControlItem.LabBook, location, showText, config);
        }

        /// <summary>
        /// A settings button for the recorder, built like the other settings items, with one text
        /// used for caption and tooltip.
        /// </summary>
        private static PanelControlItem CreateSettingsRecorder(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_recorder_dis,
                ImageEnabled = Resources.Multiwell_recorder_en,
                ImageEnabledMouseOver = Resources.Multiwell_recorder_over,
                TextDisabled = "Recorder Settings",
                TextEnabled = "Recorder Settings",
                TextEnabledMouseOver = "Recorder Settings",
                ToolTipText = "Recorder Settings",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.RecorderSettings, location, showText, config);
        }

        /// <summary>
        /// Reached from the MeaStimSettings case, and tags the item with that kind. Its pictures
        /// are the stimulator settings set, not the start/stop set used by
        /// CreateStimulatorStartStop, so the two stimulator buttons can be told apart.
        /// </summary>
        private static PanelControlItem CreateSettingsStimulator(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_stimulator_settings_dis,
                ImageEnabled = Resources.Multiwell_stimulator_settings_en,
                ImageEnabledMouseOver = Resources.Multiwell_stimulator_settings_over,
                TextDisabled = "Stimulator Settings",
                TextEnabled = "Stimulator Settings",
                TextEnabledMouseOver = "Stimulator Settings",
                ToolTipText = "Stimulator Settings",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.MeaStimSettings, location, showText, config);
        }

        /// <summary>
        /// A settings button for the analyzer, laid out like the other settings items, with CanRun
        /// false and no running pictures or captions.
        /// </summary>
        private static PanelControlItem CreateSettingsAnalyzer(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_analyze_settings_dis,
                ImageEnabled = Resources.Multiwell_analyze_settings_en,
                ImageEnabledMouseOver = Resources.Multiwell_analyze_settings_over,
                TextDisabled = "Analyzer Settings",
                TextEnabled = "Analyzer Settings",
                TextEnabledMouseOver = "Analyzer Settings",
                ToolTipText = "Analyzer Settings",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.AnalyzerSettings, location, showText, config);
        }

        /// <summary>
        /// A settings button whose caption "Report Sheet Settings" is longer than its
        /// ReportSettings kind suggests. No ItemWidth is set, so it keeps the default width like
        /// the other settings items.
        /// </summary>
        private static PanelControlItem CreateSettingsReport(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_report_dis,
                ImageEnabled = Resources.Multiwell_report_en,
                ImageEnabledMouseOver = Resources.Multiwell_report_over,
                TextDisabled = "Report Sheet Settings",
                TextEnabled = "Report Sheet Settings",
                TextEnabledMouseOver = "Report Sheet Settings",
                ToolTipText = "Report Sheet Settings",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.ReportSettings, location, showText, config);
        }

        /// <summary>
        /// Start/stop toggle built like the stimulator button, but with the led stimulator pictures
        /// and the caption "Stimulate Opto", and without the 120 width. The running captions
        /// "Running" and "Stop" are the same as those of the explore and stimulator buttons.
        /// </summary>
        private static PanelControlItem CreateOptoStimulatorStartStop(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_led_stimulator_start_dis,
                ImageEnabled = Resources.Multiwell_led_stimulator_start_en,
                ImageEnabledMouseOver = Resources.Multiwell_led_stimulator_start_over,
                ImageRunning = Resources.Multiwell_led_stimulator_stop_en,
                ImageRunningMouseOver = Resources.Multiwell_led_stimulator_stop_over,
                TextDisabled = "Stimulate Opto",
                TextEnabled = "Stimulate Opto",
                TextEnabledMouseOver = "Stimulate Opto",
                TextRunning = "Running",
                TextRunningMouseOver = "Stop",
                ToolTipText = "Start or stop the opto stimulator.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.OptoStimulatorStartStop, location, showText, config);
        }

        /// <summary>
        /// Reached from the OptoStimSettings case. It uses the led stimulator settings pictures and
        /// the caption "LED Stimulator Settings", so the opto kind and the LED wording name the
        /// same button. Like the other settings items, it has CanRun false.
        /// </summary>
        private static PanelControlItem CreateSettingsLedStimulator(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_led_stimulator_settings_dis,
                ImageEnabled = Resources.Multiwell_led_stimulator_settings_en,
                ImageEnabledMouseOver = Resources.Multiwell_led_stimulator_settings_over,
                TextDisabled = "LED Stimulator Settings",
                TextEnabled = "LED Stimulator Settings",
                TextEnabledMouseOver = "LED Stimulator Settings",
                ToolTipText = "LED Stimulator Settings",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.OptoStimSettings, location, showText, config);
        }

        /// <summary>
        /// Power toggle in which the states stand for off and on. The enabled state uses the dis
        /// picture with "Power Off", and the running state uses the en picture with "Power On", so
        /// running means powered. The disabled and enabled states share one picture and differ only
        /// in caption ("Power Headstage" against "Power Off"). Both mouse-over states share the
        /// over picture. Unlike the other builders, these resource names lack the Multiwell_
        /// prefix.
        /// </summary>
        private static PanelControlItem CreateHeadstagePower(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.headstage_power_dis,
                ImageEnabled = Resources.headstage_power_dis,
                ImageEnabledMouseOver = Resources.headstage_power_over,
                ImageRunning = Resources.headstage_power_en,
                ImageRunningMouseOver = Resources.headstage_power_over,
                TextDisabled = "Power Headstage",
                TextEnabled = "Power Off",
                TextEnabledMouseOver = "Power Off",
                TextRunning = "Power On",
                TextRunningMouseOver = "Power On",
                ToolTipText = "Switch Headstage on or off.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true
            };
            return new PanelControlItem(enPanelControlItem.HeadstagePower, location, showText, config);
        }

        /// <summary>
        /// Uses the 48-sized MEA Xpress pictures, with the same set for enabled and running, so
        /// entering the running state changes nothing visible. Under the mouse the caption becomes
        /// "Configure MEA Xpress" in both states, matching the tooltip. The width is 120, as for
        /// the experiment, stimulator and save buttons.
        /// </summary>
        private static PanelControlItem CreateMeaXpress(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.MW_MEA_Xpress_dis_48,
                ImageEnabled = Resources.MW_MEA_Xpress_en_48,
                ImageEnabledMouseOver = Resources.MW_MEA_Xpress_over_48,
                ImageRunning = Resources.MW_MEA_Xpress_en_48,
                ImageRunningMouseOver = Resources.MW_MEA_Xpress_over_48,
                TextDisabled = "MEA Xpress",
                TextEnabled = "MEA Xpress",
                TextEnabledMouseOver = "Configure MEA Xpress",
                TextRunning = "MEA Xpress",
                TextRunningMouseOver = "Configure MEA Xpress",
                ToolTipText = "Configure MEA Xpress.",
                ToolTipEnabled = true,
                CanRun = true,
                CanClick = true,
                ItemWidth = 120
            };
            // The item is tagged with MeaXpress, the same kind its case dispatches on, so the
            // switch and the item agree.
            return new PanelControlItem(enPanelControlItem.MeaXpress, location, showText, config);
        }
    }
}
