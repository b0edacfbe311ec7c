/*
 * Sets up the Cardio channel-selection analysis for each experiment and well, and sends the
 * resulting runner configs. The constructor fills a local settings collection, indexed by
 * experiment and then by well, from the handler's channel-selection settings. Populate,
 * GenerateConfigs and MakeCommand all read from that collection, and ResetLocalSettings reloads
 * it. To copy settings from one well to another, the checked labels of the tree built in FillTree
 * are mapped to setting field names and wrapped in typed RunnerSettingsCommand objects. Those
 * commands then come back through PushSettingToLocalSettings and PushSettingToDialog.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	public partial class CardioChannelSelectionConfigDlg : BaseRunnerConfigDlg
	{
		#region Private fields / instances

		/// <summary>
		/// Embedded settings editor that is handed to the base dialog in the constructor; it is
		/// refreshed through its Populate overloads.
		/// </summary>
		private CardioChannelSelectionSettingsDlg		 settingsDlg			= new CardioChannelSelectionSettingsDlg();
		/// <summary>
		/// Working copy of the channel-selection settings, keyed by experiment and then well, which
		/// the command and config methods read from.
		/// </summary>
		private CardioOfflineChannelSelectionAnalysisSettingsCollection localSettings;
		#endregion

		#region Public methods

		public CardioChannelSelectionConfigDlg(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning) : 
			base(enAnalysisInstrument.Cardio, settings, settingsHandler, selectedExperiment, selectedWell, isRunning)
		{
			Initialize(settingsDlg);
			Text   = "Channel Selection Configuration";
			Height = 650;
	
			localSettings = new CardioOfflineChannelSelectionAnalysisSettingsCollection();
			// Filled with CloneFrom from the handler, so later reads in this class go to
			// localSettings and not to the handler's collection.
			localSettings.CloneFrom(settingsHandler.ChannelSelectionSettings);
		}

		#endregion

		#region Abstract methods


		protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
		{
			// Commands aimed at any other instrument are ignored; after a matching field is
			// entered, Populate() refreshes the editor.
			if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector)
			{
				settingsDlg.EnterSetting(command.SettingState.FieldName, value);
				settingsDlg.Populate();
			}
		}

		protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
		{
			// A command for a well that has no entry under its experiment in localSettings is
			// skipped without error.
			if ((command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector) && (localSettings[command.ExperimentID].ContainsKey(command.WellID)))
			{
				localSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
			}
		}

		protected override  void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
		{
			// The dilution series always comes from the experiment's first compound
			// (Compounds[0]), looked up by the well's numeric ID; the editor is also given that
			// well's recording-electrode count.
			DilutionSeries	series = settings[compID].ExperimentSettings.Compounds[0].WellSeries(wellID.ID);
			settingsDlg.Populate(localSettings[compID][wellID], settings[compID].DataSourceSettings, series, settings[compID].Plate.Wells[wellID.ID].RecordingElectrodes.Count);
		}

		protected override void SendRunnerConfigs()
		{
			CardioOfflineChannelSelectorRunnerConfigList configs = GenerateConfigs();
			// An empty list raises no event, so listeners never receive a config set with zero
			// entries.
			if (configs.Count > 0) SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.Cardio, configs));

		}

		private CardioOfflineChannelSelectorRunnerConfigList GenerateConfigs()
		{
			CardioOfflineChannelSelectorRunnerConfigList configList = new CardioOfflineChannelSelectorRunnerConfigList();
			foreach (ExperimentIdentifier comp in settings.Keys)
			{
				foreach (int wellID in GetWellsForCompound(comp))
				{
					WellIdentifier wellIdentifier = new WellIdentifier(comp.ExperimentGuid, wellID);
					// Only wells that pass IsActiveWell get a config; each config carries that
					// well's entry from localSettings.
					if (IsActiveWell(comp, wellIdentifier))
					{
						CardioOfflineChannelSelectorRunnerConfig config = new CardioOfflineChannelSelectorRunnerConfig();
						config.ExperimentID = comp;
						config.WellID		= wellIdentifier;
						config.AnalysisSettings = localSettings[config.ExperimentID][config.WellID];
						configList.Add(config);
					}
				}

			}

			return configList;
		}

		protected override void FillTree(TreeView tree)
		{


			// Builds a root "All settings" with a single "Channel Selector" child; that child's
			// text is the key MakeWellCommandList looks up in checkedItems.
			TreeNode node = new TreeNode("All settings");

			TreeNode fn = GenerateTreeNodeList(tree, MakeChannelSelectorTreeViewLabels());
			fn.Text = "Channel Selector";
			node.Nodes.Add(fn);

			tree.Nodes.Add(node);
		}



		/// <summary>
		/// Each label here must match a case in MakeChannelSelectorCommandList, or it maps to an
		/// empty field name.
		/// </summary>
		private Dictionary<string, bool> MakeChannelSelectorTreeViewLabels()
		{
			return new Dictionary<string, bool>
				{
					{"Use Min. Beats per Minute" , true},
					{"Min. Beats per Minute" , true},
					{"Use Min. Amplitude", true},
					{"Min. Amplitude", true},
					{"Use Has T Detection", true},
					{"Min. Active Channels", true},
					{"Selection Type", true},
					{"Selection for Dose", true},
					{"Include Previous Doses", true},
					{"Only Active Wells", true},
					{"Auto Update Selection", true}

				};

		}

		protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			List<ICommand>  list    = new List<ICommand>();
			// The Dictionary indexer throws KeyNotFoundException if checkedItems has no "Channel
			// Selector" entry.
			list.AddRange(MakeChannelSelectorCommandList(checkedItems[@"Channel Selector"], fromExperiment, toExperiment, fromWellID, toWellID));
			return list;
		}

		private IEnumerable<ICommand> MakeChannelSelectorCommandList(List<string> checkedItem, ExperimentIdentifier fromExperiment,
			ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			List<ICommand> settingList = new List<ICommand>();
			foreach (string cell in checkedItem)
			{
				// A label that matches no case leaves fieldName empty and falls through to the
				// bool branch below.
				string fieldName = "";
				switch (cell)
				{
					case "Use Min. Beats per Minute":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.UseMinBeatsPerMinute);
						break;
					case "Min. Beats per Minute":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinBeatsPerMinute);
						break;
					case "Use Min. Amplitude":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.UseMinNaPeakAmplitude);
						break;
					case "Min. Amplitude":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinNaPeakAmplitude);
						break;
					case "Use Has T Detection":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.UseHasTDetection);
						break;
					case "Min. Active Channels":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinActiveChannelsPerWell);
						break;
					case "Selection Type":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.ChannelSelectionType);
						break;
					case "Selection for Dose":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.SelectionForDose);
						break;
					case "Include Previous Doses":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.IncludePreviousDoses);
						break;
					case "Only Active Wells":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.OnlyActiveWells);
						break;
					case "Auto Update Selection":
						fieldName = nameof(CardioOfflineChannelSelectionAlgorithmSettings.AutoUpdateSelection);
						break;
				}

				// Picks T for each field, because MakeCommand casts the GetSetting result to T and
				// the types must agree. For example, "Min. Amplitude" maps to MinNaPeakAmplitude
				// and gets long, "Min. Active Channels" gets int, the two selection fields get
				// string, and the remaining flags get bool.
				if ((fieldName == nameof(CardioOfflineChannelSelectionAlgorithmSettings.ChannelSelectionType)) ||
				    (fieldName == nameof(CardioOfflineChannelSelectionAlgorithmSettings.SelectionForDose)))
				{
					settingList.Add(MakeCommand(SettingStateChange<string>.enAnalyzerInstrument.ChannelSelector, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}
				else if (fieldName == nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinNaPeakAmplitude))
				{
					settingList.Add(MakeCommand(SettingStateChange<long>.enAnalyzerInstrument.ChannelSelector, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}
				else if ((fieldName == nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinActiveChannelsPerWell)) ||
				         (fieldName == nameof(CardioOfflineChannelSelectionAlgorithmSettings.MinBeatsPerMinute)))
				{
					settingList.Add(MakeCommand(SettingStateChange<int>.enAnalyzerInstrument.ChannelSelector, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}
				else
				{
					settingList.Add(MakeCommand(SettingStateChange<bool>.enAnalyzerInstrument.ChannelSelector, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}

			}

			return settingList;
		}


		/// <summary>
		/// Builds a command that targets toExperiment/toWellID. NewValue is read from the source
		/// well and OldValue from the target well, so the command holds both values for the execute
		/// and unexecute handlers it is subscribed to.
		/// </summary>
		private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, string field, ExperimentIdentifier fromExperiment,
			ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			RunnerSettingsCommand<T> command = new RunnerSettingsCommand<T>();
			SettingStateChange<T> settingsState = new SettingStateChange<T>();

			settingsState.Instrument = instrument;
			settingsState.FieldName  = field;
			// Every caller in this class passes ChannelSelector, so both values are always filled
			// in here.
			if (instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector)
			{
				settingsState.NewValue = (T)localSettings[fromExperiment][fromWellID].GetSetting(field);
				settingsState.OldValue = (T)localSettings[toExperiment][toWellID].GetSetting(field);
			}
			command.SettingState = settingsState;

			command.ExperimentID = toExperiment;
			command.WellID = toWellID;
			command.EvtExecute		+= OnExecuteCommand;
			command.EvtUnExecute	+= OnUnExecuteCommand;

			return command;
		}

		protected override void ResetLocalSettings()
		{
			// Reloads the local copy from the handler's current channel-selection settings; the
			// cast is needed to reach ChannelSelectionSettings.
			localSettings.CloneFrom(((CardioAnalysisSettingsHandler) settingsHandler).ChannelSelectionSettings);

		}

		protected override void Dispose(bool disposing)
		{
			// components comes from the designer partial and may still be null, so it is checked
			// first.
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components		   = new System.ComponentModel.Container();
			AutoScaleMode	   = System.Windows.Forms.AutoScaleMode.Font;
			Text			   = @"CardioChannelSelectionConfigDlg";
		}

		#endregion
	}
}
