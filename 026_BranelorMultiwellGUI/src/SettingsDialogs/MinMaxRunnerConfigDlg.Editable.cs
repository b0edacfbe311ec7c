/*
 * Keeps a working copy of min-max detector settings for each experiment and well, cloned from the
 * handler when built and again on reset. Incoming RunnerSettingsCommand objects are applied to the
 * embedded panel or to that copy, but only for the min-max instrument. Checked tree labels are
 * mapped to setting field names, each of which is turned into a typed command that copies a value
 * from a source well to a target well. Sending builds a config for each active well and raises it
 * as one event.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public partial class MinMaxRunnerConfigDlg : BaseRunnerConfigDlg
  {
    /// <summary>
    /// Embedded editor panel given to the base dialog by Initialize and refilled per well by
    /// Populate.
    /// </summary>
    private readonly MinMaxRunnerSettingsDlg minMaxRunnerSettingsDlg = new MinMaxRunnerSettingsDlg();
    /// <summary>
    /// Working copy indexed by experiment and then by well; edits and generated configs both read
    /// from it.
    /// </summary>
    private AverageMinMaxAnalysisSettingsCollection localSettings;

    public MinMaxRunnerConfigDlg(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler,
      ExperimentIdentifier exp, WellIdentifier well, bool isRunning) : base(enAnalysisInstrument.MinMaxDetector, settings,
      settingsHandler, exp, well, isRunning)
    {
      Initialize(minMaxRunnerSettingsDlg);
      Text = "Min-Max Analysis Configuration";
      localSettings = new AverageMinMaxAnalysisSettingsCollection();
      // Filled from the handler's MinMaxSettings; ResetLocalSettings repeats this to discard local
      // edits.
      localSettings.CloneFrom(settingsHandler.MinMaxSettings);
    }

    #region Implementation of abstracts

    protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
    {
      // Commands tagged with another instrument leave this dialog unchanged.
      if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.MinMaxDetector)
      {
        minMaxRunnerSettingsDlg.EnterSetting(command.SettingState.FieldName, value);
        minMaxRunnerSettingsDlg.Populate();
      }
    }

    protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
    {
      if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.MinMaxDetector)
      {
        // Wells missing from the experiment's entry are skipped without change.
        if (localSettings[command.ExperimentID].ContainsKey(command.WellID))
          localSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
      }
    }

    protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
    {
      // Besides the well's settings, the panel also receives that experiment's data source
      // settings and plate from the analyzer settings.
      minMaxRunnerSettingsDlg.Populate(localSettings[compID][wellID], settings[compID].DataSourceSettings, settings[compID].Plate);
    }

    protected override void SendRunnerConfigs()
    {
      var configList = GenerateConfigs();
      // Nothing is raised when no active well produced a config.
      if (configList.Count > 0)
        SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.MinMaxDetector, configList));
    }

    private MinMaxDetectorRunnerConfigList GenerateConfigs()
    {
      MinMaxDetectorRunnerConfigList list = new MinMaxDetectorRunnerConfigList();
      foreach (var experimentIdentifier in settings.Keys)
      {
        // Each well identifier is rebuilt from the experiment's Guid and the well number before
        // the active-well check.
        foreach (var wellNumber in GetWellsForCompound(experimentIdentifier))
        {
          WellIdentifier wellIdentifier = new WellIdentifier(experimentIdentifier.ExperimentGuid, wellNumber);
          if (IsActiveWell(experimentIdentifier, wellIdentifier))
          {
            MinMaxDetectorRunnerConfig config = new MinMaxDetectorRunnerConfig();
            config.ExperimentID = experimentIdentifier;
            config.WellID = wellIdentifier;
            // Unlike the heartbeat dialog, the config holds the working entry itself rather than a
            // new settings object.
            config.AnalysisSettings = localSettings[config.ExperimentID][config.WellID];
            list.Add(config);
          }
        }
      }

      return list;
    }

    #region Hierarchical list view namegeneration and command generation

    protected override void FillTree(TreeView tree)
    {
      // Root "All settings" gets one group node whose children are the label dictionary's keys.
      TreeNode rootNode = new TreeNode("All settings");
      TreeNode minMaxNode = GenerateTreeNodeList(tree, MakeMinMaxTreeViewLabels());
      // This text must equal the key MakeWellCommandList reads from checkedItems.
      minMaxNode.Text = "Min-Max Detector";
      rootNode.Nodes.Add(minMaxNode);
      tree.Nodes.Add(rootNode);
    }

    private Dictionary<string, bool> MakeMinMaxTreeViewLabels()
    {
      // Each key must match a case in MakeMinMaxCommandList; a label with no case produces no
      // command.
      Dictionary<string, bool> dictionary = new Dictionary<string, bool>()
      {
        {"Enabled",true},
        {"Raw Data Channel Label",true},
        {"Trigger Type",true},
        {"Trigger Channel Auto",true},
        {"Trigger Channel",true},
        {"Averaging Start",true},
        {"Averaging Stop",true}
      };

      return dictionary;
    }

    protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems,
      ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
      WellIdentifier toWellID)
    {
      List<ICommand> list = new List<ICommand>();
      list.AddRange(MakeMinMaxCommandList(checkedItems["Min-Max Detector"], fromExperiment, toExperiment,
        fromWellID, toWellID));
      return list;
    }

    private List<ICommand> MakeMinMaxCommandList(List<string> fieldNames,
        ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
        WellIdentifier toWellID)
    {
      List<ICommand> list = new List<ICommand>();
      foreach (var field in fieldNames)
      {
        string fieldName = "";
        // Each case chooses the field name and its value type together: Enabled and
        // TriggerChannelAuto are bool, the label and trigger type fields are string, and both
        // interval fields are long.
        switch (field)
        {
          case "Enabled":
            fieldName = "Enabled";
            list.Add(MakeCommand<bool>(SettingStateChange<bool>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Raw Data Channel Label":
            fieldName = "RawDataSourceChannelLabel";
            list.Add(MakeCommand<string>(SettingStateChange<string>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Trigger Type":
            fieldName = "TriggerSourceType";
            list.Add(MakeCommand<string>(SettingStateChange<string>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Trigger Channel Auto":
            fieldName = "TriggerChannelAuto";
            list.Add(MakeCommand<bool>(SettingStateChange<bool>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Trigger Channel":
            fieldName = "TriggerSourceChannelLabel";
            list.Add(MakeCommand<string>(SettingStateChange<string>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Averaging Start":
            // The "Averaging Start" and "Averaging Stop" labels map to the PreTriggerInterval and
            // PostTriggerInterval fields.
            fieldName = "PreTriggerInterval";
            list.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
          case "Averaging Stop":
            fieldName = "PostTriggerInterval";
            list.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.MinMaxDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
            break;
        }       
      }

      return list;
    }

    private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument,
      string field, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
      WellIdentifier toWellID)
    {
      RunnerSettingsCommand<T> retVal = new RunnerSettingsCommand<T>();
      SettingStateChange<T> state = new SettingStateChange<T>();
      state.Instrument = instrument;
      state.FieldName = field;
      if (instrument == SettingStateChange<T>.enAnalyzerInstrument.MinMaxDetector)
      {
        // NewValue is read from the source well and OldValue from the target well; copying Enabled
        // from well A to well B gives NewValue = A's value and OldValue = B's, which undo
        // restores.
        state.NewValue = (T)localSettings[fromExperiment][fromWellID].GetSetting(field);
        state.OldValue = (T)localSettings[toExperiment][toWellID].GetSetting(field);
      }

      retVal.SettingState = state;
      // The command targets the destination experiment and well only.
      retVal.ExperimentID = toExperiment;
      retVal.WellID = toWellID;
      retVal.EvtExecute += OnExecuteCommand;
      // Both handlers are attached so the command can be both applied and undone.
      retVal.EvtUnExecute += OnUnExecuteCommand;
      return retVal;
    }

    protected override void ResetLocalSettings()
    {
      // The stored handler is cast back to the cardio handler to reach its MinMaxSettings.
      localSettings.CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).MinMaxSettings);
    }

    #endregion

    #endregion
  }
}
