/*
 * Holds application-wide toolbar and menu icons as static Bitmap fields. Most come in pairs of a
 * large image and a Small variant taken from a separate 24-pixel resource, so a control can pick
 * the one that stays sharp at its display size. The type initializer creates all fields together
 * the first time any member of the class is used. Each field is one shared instance, so a caller
 * that disposes of or draws on one changes it for every other user.
 */
using System.Drawing;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// Contains static <see cref="Bitmap"/> objects that are actually the same but with different sizes
    /// This is merely an approach how to ensure that toolbar buttons are sharp enough even higher resolution displays
    /// </summary>
    public static class ControlIcons
    {
        /// <summary>
        /// new Bitmap(Image) copies the resource into an independent bitmap, so later changes to
        /// this field do not touch the resource image itself.
        /// </summary>
        public static Bitmap StartExploring = new Bitmap(Properties.Resources.Multiwell_explore_en);
        /// <summary>
        /// StartExploringSmall, StartExperimentSmall, StartStimulatorSmall and
        /// StartLedStimulatorSmall all come from Start_en_24, but each gets its own Bitmap object.
        /// </summary>
        public static Bitmap StartExploringSmall = new Bitmap(Properties.Resources.Start_en_24);
        public static Bitmap StartExperiment = new Bitmap(Properties.Resources.Multiwell_start_en);
        public static Bitmap StartExperimentSmall = new Bitmap(Properties.Resources.Start_en_24);
        /// <summary>
        /// Built from the same resource as StimulatorSettings, and StartLedStimulator likewise
        /// matches LedStimulatorSettings; they are still separate objects, so changing one leaves
        /// the other as loaded.
        /// </summary>
        public static Bitmap StartStimulator = new Bitmap(Properties.Resources.Multiwell_stimulator_settings_en);
        public static Bitmap StartStimulatorSmall = new Bitmap(Properties.Resources.Start_en_24);
        public static Bitmap StartLedStimulator = new Bitmap(Properties.Resources.Multiwell_led_stimulator_settings_en);
        public static Bitmap StartLedStimulatorSmall = new Bitmap(Properties.Resources.Start_en_24);
        public static Bitmap Stop = new Bitmap(Properties.Resources.Multiwell_stop_en);
        /// <summary>
        /// StopSmall is built from the same resource as Stop, so both fields hold images of the
        /// same pixel size.
        /// </summary>
        public static Bitmap StopSmall = new Bitmap(Properties.Resources.Multiwell_stop_en);
        /// <summary>
        /// OpenFile and SaveResults have no Small variant.
        /// </summary>
        public static Bitmap OpenFile = new Bitmap(Properties.Resources.Multiwell_open_file_en);
        public static Bitmap SaveResults = new Bitmap(Properties.Resources.Multiwell_save_and_report_en);
        public static Bitmap MeaXpress = new Bitmap(Properties.Resources.MEA_Xpress_en_48);
        public static Bitmap MeaXpressSmall = new Bitmap(Properties.Resources.MEA_Xpress_en_24);
        public static Bitmap LabBook = new Bitmap(Properties.Resources.Multiwell_labbook_en);
        public static Bitmap LabBookSmall = new Bitmap(Properties.Resources.Lab_book_en_24);
        public static Bitmap Compounds = new Bitmap(Properties.Resources.Multiwell_experiment_en);
        public static Bitmap CompoundsSmall = new Bitmap(Properties.Resources.Compound_en_24);
        public static Bitmap Cells = new Bitmap(Properties.Resources.Cell_en_32);
        public static Bitmap CellsSmall = new Bitmap(Properties.Resources.Cell_en_24);
        public static Bitmap Groups = new Bitmap(Properties.Resources.Group_en_32);
        public static Bitmap GroupsSmall = new Bitmap(Properties.Resources.Group_en_24);
        public static Bitmap ExperimentalFlow = new Bitmap(Properties.Resources.Multiwell_experimental_flow_en);
        public static Bitmap ExperimentalFlowSmall = new Bitmap(Properties.Resources.Timer_en_24);
        public static Bitmap AnalyzerSettings = new Bitmap(Properties.Resources.Multiwell_analyze_settings_en);
        public static Bitmap AnalyzerSettingsSmall = new Bitmap(Properties.Resources.Analyzer_en_24);
        public static Bitmap DataSourceSettings = new Bitmap(Properties.Resources.Multiwell_datasource_settings_en);
        public static Bitmap DataSourceSettingsSmall = new Bitmap(Properties.Resources.MW_MEA_en_24);
        public static Bitmap StimulatorSettings = new Bitmap(Properties.Resources.Multiwell_stimulator_settings_en);
        public static Bitmap StimulatorSettingsSmall = new Bitmap(Properties.Resources.Estim_en_24);
        public static Bitmap LedStimulatorSettings = new Bitmap(Properties.Resources.Multiwell_led_stimulator_settings_en);
        public static Bitmap LedStimulatorSettingsSmall = new Bitmap(Properties.Resources.OptoStim_en_24);
        public static Bitmap RecorderSettings = new Bitmap(Properties.Resources.Multiwell_recorder_en);
        public static Bitmap RecorderSettingsSmall = new Bitmap(Properties.Resources.Recorder_en_24);
        public static Bitmap ReportSheetSettings = new Bitmap(Properties.Resources.Multiwell_report_en);
        public static Bitmap ReportSheetSettingsSmall = new Bitmap(Properties.Resources.PDF_file_en_24);
        public static Bitmap CodeScanner = new Bitmap(Properties.Resources.CodeScanner_en_128);
        public static Bitmap CodeScannerSmall = new Bitmap(Properties.Resources.CodeScanner_en_24);
        /// <summary>
        /// DigInDigOutSmall has only this small variant; there is no large DigInDigOut field.
        /// </summary>
        public static Bitmap DigInDigOutSmall = new Bitmap(Properties.Resources.DigInDigOut_en_24);
    }
}
