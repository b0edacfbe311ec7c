/*
 * Builds the clickable panel items of the multiwell screen from an enPanelControlItem value.
 * CreateItem picks one private static builder per value. Each builder fills a
 * PanelControlItemConfiguration with images from the project Resources, captions for each visual
 * state, a tooltip and behaviour flags, then wraps it in a new PanelControlItem at the caller's
 * location. The factory has no fields, and no builder shares data with another, so calls can come
 * in any order and from any instance. Start/stop style items get an extra pair of running images
 * and captions; settings items get only the disabled, enabled and mouse-over sets.
 */
using System;
using System.Drawing;
using Branelor.Multiwell.GUI;
using static Branelor.Multiwell.GUI.PanelControls;
using Branelor.MultiwellScreen.Properties;

namespace Branelor.MultiwellScreen
{
	/// <summary>
	/// Has no state. CreateItem is the only public member and is virtual, so a subclass can change
	/// the item chosen for a value; the builders are private and cannot be reused by a subclass.
	/// </summary>
	public class PanelControlItemFactory
	{
		/// <summary>
		/// Returns a new item on every call, even for the same value twice; location and showText
		/// go unchanged to the PanelControlItem constructor, and showText defaults to false. A
		/// value with no case below throws ArgumentOutOfRangeException naming the parameter "item"
		/// and carrying the value.
		/// </summary>
		public virtual IPanelControlItem CreateItem(enPanelControlItem item, Point location, bool showText = false)
		{
			// Most cases tag the new item with the same value that was matched, but seven tag it
			// with another one: Definitions gives Compounds, SystemSettings gives
			// ExperimentalFlow, TestInterface gives LabBook, ElectricalStim gives Stimulator,
			// LedLib gives Analyzer, NetworkSubsystem gives Report and LedStimulation gives
			// LightStimulator. Adding an item needs both a case here and a builder.
			return item switch
			{
				enPanelControlItem.StartMeasurement => CreateExperimentStartStop(location, showText), 
				enPanelControlItem.InsertPlateAndReset => CreateExploreStartStop(location, showText), 
				enPanelControlItem.Stimulate1 => CreateStimulatorStartStop(location, showText), 
				enPanelControlItem.EjectPlate => CreatePlateInsertEject(location, showText), 
				enPanelControlItem.OpenFileButton => CreateOpenFile(location, showText), 
				enPanelControlItem.SaveData => CreateSaveResults(location, showText), 
				enPanelControlItem.Definitions => CreateSettingsCompounds(location, showText), 
				enPanelControlItem.SystemSettings => CreateSettingsExperimentFlow(location, showText), 
				enPanelControlItem.SettingsDataSource => CreateSettingsDataSource(location, showText), 
				enPanelControlItem.TestInterface => CreateSettingsLabbook(location, showText), 
				enPanelControlItem.SettingsRecorder => CreateSettingsRecorder(location, showText), 
				enPanelControlItem.ElectricalStim => CreateSettingsStimulator(location, showText), 
				enPanelControlItem.LedLib => CreateSettingsAnalyzer(location, showText), 
				enPanelControlItem.NetworkSubsystem => CreateSettingsReport(location, showText), 
				enPanelControlItem.Stimulate2 => CreateOptoStimulatorStartStop(location, showText), 
				enPanelControlItem.LedStimulation => CreateSettingsLedStimulator(location, showText), 
				enPanelControlItem.PowerUpDown => CreateHeadstagePower(location, showText), 
				enPanelControlItem.PlateLocationAutomatic => CreateRemoveInsertIncubatorPlate(location, showText), 
				enPanelControlItem.MEAXpress => CreateMeaXpress(location, showText), 
				_ => throw new ArgumentOutOfRangeException("item", item, null), 
			};
		}

		/// <summary>
		/// Start/stop toggle for the experiment, reached by StartMeasurement. When idle it shows
		/// the start images. In the running state it shows the stop images and reads "Experiment
		/// Running", switching to "Stop Experiment" on hover, so the hover caption names what a
		/// click will do.
		/// </summary>
		private static PanelControlItem CreateExperimentStartStop(Point location, bool showText)
		{
			// Every builder with CanRun set to true also fills both running images and both
			// running captions, while every CanRun false builder leaves them unset; keep that
			// pairing when adding or changing an item. ItemWidth 120 is set here and in three
			// other builders; the rest keep whatever default the configuration type gives.
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			// Constructor order is identity, location, showText, configuration; the identity here
			// matches the case that selected this builder.
			return new PanelControlItem(enPanelControlItem.StartMeasurement, location, showText, configuration);
		}

		/// <summary>
		/// Reached by InsertPlateAndReset and tagged with that same value, though its images and
		/// captions are the explore ones. The running captions are the short "Running" and "Stop"
		/// also used by both stimulator toggles.
		/// </summary>
		private static PanelControlItem CreateExploreStartStop(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			// No ItemWidth is set above, so this item takes the configuration's default width.
			return new PanelControlItem(enPanelControlItem.InsertPlateAndReset, location, showText, configuration);
		}

		/// <summary>
		/// Start/stop toggle reached by Stimulate1. It is the only configuration in this factory
		/// that sets DigitalIn to true, and it also uses the wider 120 width.
		/// </summary>
		private static PanelControlItem CreateStimulatorStartStop(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
				DigitalIn = true,
				ItemWidth = 120
			};
			return new PanelControlItem(enPanelControlItem.Stimulate1, location, showText, configuration);
		}

		/// <summary>
		/// Reached by EjectPlate. The disabled state pairs the eject image with the "Insert Plate"
		/// caption. Enabled shows the insert image, and running switches to the eject image and
		/// caption, so one control toggles between the two actions.
		/// CreateRemoveInsertIncubatorPlate reuses this exact image set.
		/// </summary>
		private static PanelControlItem CreatePlateInsertEject(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.EjectPlate, location, showText, configuration);
		}

		/// <summary>
		/// Has CanRun true, but its running images and captions are the same as the enabled ones,
		/// so a switch into the running state leaves its look unchanged.
		/// </summary>
		private static PanelControlItem CreateOpenFile(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.OpenFileButton, location, showText, configuration);
		}

		/// <summary>
		/// Same pattern as CreateOpenFile: it can run, but running and enabled look identical. It
		/// is one of the four items set to width 120.
		/// </summary>
		private static PanelControlItem CreateSaveResults(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.SaveData, location, showText, configuration);
		}

		/// <summary>
		/// First of the settings builders. Each has CanRun false and only three images and three
		/// captions, so it offers no running look. This one is reached by Definitions and tagged
		/// Compounds.
		/// </summary>
		private static PanelControlItem CreateSettingsCompounds(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			// The identity passed here differs from the Definitions value that CreateItem matched
			// to reach this builder.
			return new PanelControlItem(enPanelControlItem.Compounds, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by SystemSettings and tagged ExperimentalFlow. Its tooltip reads
		/// "Define Experimental Flow" rather than repeating the caption.
		/// </summary>
		private static PanelControlItem CreateSettingsExperimentFlow(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.ExperimentalFlow, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by SettingsDataSource and tagged with that same value. Its caption
		/// and tooltip are the same text.
		/// </summary>
		private static PanelControlItem CreateSettingsDataSource(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.SettingsDataSource, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by TestInterface but tagged LabBook, with "Lab Book" as both
		/// caption and tooltip.
		/// </summary>
		private static PanelControlItem CreateSettingsLabbook(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.LabBook, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by SettingsRecorder and tagged with that same value.
		/// </summary>
		private static PanelControlItem CreateSettingsRecorder(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.SettingsRecorder, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by ElectricalStim but tagged Stimulator. It is distinct from the
		/// Stimulate1 toggle, which can run.
		/// </summary>
		private static PanelControlItem CreateSettingsStimulator(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.Stimulator, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by LedLib but tagged Analyzer.
		/// </summary>
		private static PanelControlItem CreateSettingsAnalyzer(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.Analyzer, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by NetworkSubsystem but tagged Report.
		/// </summary>
		private static PanelControlItem CreateSettingsReport(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.Report, location, showText, configuration);
		}

		/// <summary>
		/// Second stimulator toggle, reached by Stimulate2 and tagged with it. Unlike
		/// CreateStimulatorStartStop it does not set DigitalIn or ItemWidth, so both keep the
		/// configuration defaults.
		/// </summary>
		private static PanelControlItem CreateOptoStimulatorStartStop(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.Stimulate2, location, showText, configuration);
		}

		/// <summary>
		/// Settings item reached by LedStimulation but tagged LightStimulator. It uses the LED
		/// stimulator settings images rather than the start/stop ones of
		/// CreateOptoStimulatorStartStop.
		/// </summary>
		private static PanelControlItem CreateSettingsLedStimulator(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.LightStimulator, location, showText, configuration);
		}

		/// <summary>
		/// The enabled state reuses the disabled image and reads "Power Off", while the running
		/// state shows the enabled image and reads "Power On". Here the running state stands for a
		/// powered headstage, and the idle state for an unpowered one. Hover captions match the
		/// resting ones, so only the image changes on mouse-over.
		/// </summary>
		private static PanelControlItem CreateHeadstagePower(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.PowerUpDown, location, showText, configuration);
		}

		/// <summary>
		/// Reached by PlateLocationAutomatic. It shares all five images with CreatePlateInsertEject
		/// but extends the captions to cover the headstage. Its tooltip says the running action
		/// removes plate and headstage, and the enabled action continues the measurement after they
		/// are inserted again.
		/// </summary>
		private static PanelControlItem CreateRemoveInsertIncubatorPlate(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
			{
				ImageDisabled = Resources.Multiwell_eject_dis,
				ImageEnabled = Resources.Multiwell_insert_en,
				ImageEnabledMouseOver = Resources.Multiwell_insert_over,
				ImageRunning = Resources.Multiwell_eject_en,
				ImageRunningMouseOver = Resources.Multiwell_eject_over,
				TextDisabled = "Insert Plate/Headstage",
				TextEnabled = "Insert Plate/Headstage",
				TextEnabledMouseOver = "Insert Plate/Headstage",
				TextRunning = "Remove Plate/headstage",
				TextRunningMouseOver = "Remove Plate/Headstage",
				ToolTipText = "Remove Plate/Headstage or Continue Measurement after Insertion.",
				ToolTipEnabled = true,
				CanRun = true,
				CanClick = true
			};
			return new PanelControlItem(enPanelControlItem.PlateLocationAutomatic, location, showText, configuration);
		}

		/// <summary>
		/// Reached by MEAXpress and tagged with it. Running and enabled images are the same "_48"
		/// resources, so the running state does not change the look. Only the hover caption
		/// differs: "Configure MEA Xpress" in both enabled and running states. It uses the wider
		/// 120 width.
		/// </summary>
		private static PanelControlItem CreateMeaXpress(Point location, bool showText)
		{
			PanelControlItem.PanelControlItemConfiguration configuration = new PanelControlItem.PanelControlItemConfiguration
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
			return new PanelControlItem(enPanelControlItem.MEAXpress, location, showText, configuration);
		}
	}
}
