/*
 * Sets up the Heartbeat 2D analysis for each experiment and well, and sends one runner config per
 * active well. The HB2D settings are copied from the handler into a local collection that the
 * editor, command building and config generation all read from. To copy settings between wells,
 * the checked tree labels are turned into typed RunnerSettingsCommand objects tagged with the HB2D
 * instrument. These reach this dialog through PushSettingToLocalSettings and PushSettingToDialog,
 * which ignore commands for any other instrument.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	public class HB2DRunnerConfigDlg : BaseRunnerConfigDlg
	{
		#region Private fields / instances

		/// <summary>
		/// Editor control handed to the base dialog in the constructor and refreshed through
		/// Populate.
		/// </summary>
		private HB2DRunnerSettingsDlg			hB2DRunnerSettingsDlg = new HB2DRunnerSettingsDlg();
		/// <summary>
		/// Local HB2D settings keyed by experiment, then well; filled in the constructor and
		/// reloaded by ResetLocalSettings.
		/// </summary>
		private HB2DAnalysisSettingsCollection	local2DSettings;
		#endregion

		#region Public methods

		public HB2DRunnerConfigDlg(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier exp, WellIdentifier well, bool isRunning) : 
			base(enAnalysisInstrument.HB2D, settings, settingsHandler, exp, well, isRunning)
		{
			Initialize(hB2DRunnerSettingsDlg);
			Text = "Heartbeat 2D Analysis Configuration";
			local2DSettings = new HB2DAnalysisSettingsCollection();
			local2DSettings.CloneFrom(settingsHandler.HB2DSettings);
		}

		#endregion

		#region Abstract methods

		protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
		{
			// Only HB2D-tagged commands reach the editor; after the field is entered, Populate()
			// redraws it.
			if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HB2D)
			{
				hB2DRunnerSettingsDlg.EnterSetting(command.SettingState.FieldName, value);
				hB2DRunnerSettingsDlg.Populate();
			}
		}

		protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
		{
			// A well that has no entry in local2DSettings under the command's experiment is
			// skipped without error.
			if ((command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HB2D) && (local2DSettings[command.ExperimentID].ContainsKey(command.WellID)))
			{
				local2DSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
			}
		}

		protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
		{
			// Unlike the channel-selection dialog, only the well's settings and the data-source
			// settings are passed here.
			hB2DRunnerSettingsDlg.Populate(local2DSettings[compID][wellID], settings[compID].DataSourceSettings);
		}

		protected override void SendRunnerConfigs()
		{
			HB2DRunnerConfigList configs = GenerateConfigs();
			// An empty config list raises no event.
			if (configs.Count > 0) SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.HB2D, configs));

		}

		private HB2DRunnerConfigList GenerateConfigs()
		{
			HB2DRunnerConfigList configList = new HB2DRunnerConfigList();
			foreach (ExperimentIdentifier comp in settings.Keys)
			{
				foreach (int wellID in GetWellsForCompound(comp))
				{
					WellIdentifier wellIdentifier = new WellIdentifier(comp.ExperimentGuid, wellID);
					// Inactive wells get no config; active wells take their settings entry from
					// local2DSettings.
					if (IsActiveWell(comp, wellIdentifier))
					{
						HB2DRunnerConfig config = new HB2DRunnerConfig();
						config.ExperimentID = comp;
						config.WellID = wellIdentifier;
						config.AnalysisSettings = local2DSettings[config.ExperimentID][config.WellID];
						configList.Add(config);
					}
				}

			}

			return configList;
		}

		protected override void FillTree(TreeView tree)
		{

			// The child node text "Heartbeat 2D" is the key MakeWellCommandList reads from
			// checkedItems.
			TreeNode node = new TreeNode("All settings");

			TreeNode fn = GenerateTreeNodeList(tree, MakeHB2DDetectorTreeViewLabels());
			fn.Text = "Heartbeat 2D";
			node.Nodes.Add(fn);

			tree.Nodes.Add(node);
		}



		/// <summary>
		/// Both labels must match cases in MakeHB2DDetectorCommandList.
		/// </summary>
		private Dictionary<string, bool> MakeHB2DDetectorTreeViewLabels()
		{
			return new Dictionary<string, bool>
				{
					{"Propagation Time" , true},
					{"Min. Cluster Channels", true}
				};
		}
		

		protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			List<ICommand> list = new List<ICommand>();
			// The Dictionary indexer throws KeyNotFoundException if "Heartbeat 2D" is missing from
			// checkedItems.
			list.AddRange(MakeHB2DDetectorCommandList(checkedItems["Heartbeat 2D"], fromExperiment, toExperiment, fromWellID, toWellID));
			return list;
		}


		private List<ICommand> MakeHB2DDetectorCommandList(List<string> fieldNames, ExperimentIdentifier fromExperiment,
					ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			List<ICommand> settingList = new List<ICommand>();
			foreach (string cell in fieldNames)
			{
				string fieldName = "";
				switch (cell)
				{
					case "Propagation Time":
						fieldName = nameof(HB2DAlgorithmSettings.PropagationTime);
						break;
					case "Min. Cluster Channels":
						fieldName = nameof(HB2DAlgorithmSettings.MinimumClusterChannels);
						break;
				}
				
				// MinimumClusterChannels is built as int; anything else, including PropagationTime
				// and an unmatched label with an empty name, is built as long, matching the cast
				// in MakeCommand.
				if (fieldName == nameof(HB2DAlgorithmSettings.MinimumClusterChannels))
				{
					settingList.Add(MakeCommand(SettingStateChange<int>.enAnalyzerInstrument.HB2D, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}
				else
				{
					settingList.Add(MakeCommand(SettingStateChange<long>.enAnalyzerInstrument.HB2D, fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
				}
				
			}

			return settingList;
		}


		/// <summary>
		/// NewValue is taken from the source well and OldValue from the target well; the command is
		/// addressed to the target well and subscribed to the base execute and unexecute handlers.
		/// </summary>
		private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, string field, ExperimentIdentifier fromExperiment,
			ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
		{
			RunnerSettingsCommand<T> command = new RunnerSettingsCommand<T>();
			SettingStateChange<T> settingsState = new SettingStateChange<T>();

			settingsState.Instrument = instrument;
			settingsState.FieldName  = field;
			// Both callers pass HB2D, so the values are always filled in.
			if (instrument == SettingStateChange<T>.enAnalyzerInstrument.HB2D)
			{
				settingsState.NewValue = (T)local2DSettings[fromExperiment][fromWellID].GetSetting(field);
				settingsState.OldValue = (T)local2DSettings[toExperiment][toWellID].GetSetting(field);
			}
			command.SettingState = settingsState;

			command.ExperimentID = toExperiment;
			command.WellID = toWellID;
			command.EvtExecute += OnExecuteCommand;
			command.EvtUnExecute += OnUnExecuteCommand;

			return command;
		}

		protected override void ResetLocalSettings()
		{
			// Reloads local2DSettings from the handler's current HB2D settings.
			local2DSettings.CloneFrom(((CardioAnalysisSettingsHandler) settingsHandler).HB2DSettings);

		}

		#endregion

	}
}
