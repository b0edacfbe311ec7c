/*
 * Keeps a working copy of heartbeat detector settings for each experiment and well, cloned from
 * the settings handler at construction and again on reset. Incoming RunnerSettingsCommand objects
 * are applied either to the embedded detector panel or to that copy. Labels checked in the tree
 * are translated into setting field names, and each becomes a command that copies one value from a
 * source well to a target well. On send, one config is built for each active well and raised in a
 * single event.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.CardioTools;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public class HBRunnerConfigDlg : BaseRunnerConfigDlg
  {
    /// <summary>
    /// Embedded editor panel handed to the base dialog by Initialize and refilled from the working
    /// copy by Populate.
    /// </summary>
    private readonly HBDetectorSettingsDlg hbDetectorSettingsDlg = new HBDetectorSettingsDlg();
    /// <summary>
    /// Working copy indexed by experiment and then by well, which all edits and generated configs
    /// read from; ResetLocalSettings refills it from the handler.
    /// </summary>
    private HBAnalysisSettingsCollection localHBSettings;

    public HBRunnerConfigDlg(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler,
      ExperimentIdentifier exp, WellIdentifier well, bool isRunning) : base(enAnalysisInstrument.HBDetector, settings,
      settingsHandler, exp, well, isRunning)
    {
      Initialize(hbDetectorSettingsDlg);
      Text = "Heartbeat Analysis Configuration";
      localHBSettings = new HBAnalysisSettingsCollection();
      // Filled from the handler's HBSettings here, and ResetLocalSettings repeats this to discard
      // edits.
      localHBSettings.CloneFrom(settingsHandler.HBSettings);
    }

    #region Implementation of abstracts

    protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
    {
      // Commands for any other instrument are ignored by this dialog.
      if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HBDetector)
      {
        hbDetectorSettingsDlg.EnterSetting(command.SettingState.FieldName, value);
        hbDetectorSettingsDlg.Populate();
      }
    }

    protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
    {
      if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HBDetector)
      {
        // A well that has no entry under the command's experiment is skipped without change.
        if (localHBSettings[command.ExperimentID].ContainsKey(command.WellID))
          localHBSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
      }
    }

    protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
    {
      // Indexes the working copy directly, so both IDs must already be present in it.
      hbDetectorSettingsDlg.Populate(localHBSettings[compID][wellID]);
    }

    protected override void SendRunnerConfigs()
    {
      var configList = GenerateConfigs();
      // The event is raised only when at least one active well produced a config; an empty list
      // sends nothing.
      if (configList.Count > 0)
        SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.HBDetector, configList));
    }

    private HBRunnerConfigList GenerateConfigs()
    {
      HBRunnerConfigList list = new HBRunnerConfigList();
      foreach (var experimentIdentifier in settings.Keys)
      {
        // Wells are enumerated per experiment in the analyzer settings, and each identifier is
        // built from that experiment's Guid and the well number.
        foreach (var wellNumber in GetWellsForCompound(experimentIdentifier))
        {
          WellIdentifier wellIdentifier = new WellIdentifier(experimentIdentifier.ExperimentGuid, wellNumber);
          if (IsActiveWell(experimentIdentifier, wellIdentifier))
          {
            HBRunnerConfig config = new HBRunnerConfig();
            config.ExperimentID = experimentIdentifier;
            config.WellID = wellIdentifier;
            // The config gets a new settings instance, filled by Copy from the well's working
            // entry, rather than the working entry itself.
            config.AnalysisSettings = new HBDetectorAlgorithmSettings(0, 1, 0);
            config.AnalysisSettings.Copy(localHBSettings[config.ExperimentID][config.WellID]);
            list.Add(config);
          }
        }
      }

      return list;
    }

    #region Hierarchical list view namegeneration and command generation

    protected override void FillTree(TreeView tree)
    {
      // Builds a root "All settings" with one group node whose children come from the label
      // dictionary.
      TreeNode rootNode = new TreeNode("All settings");
      TreeNode hbDetectorNode = GenerateTreeNodeList(tree, MakeHBDetectorTreeViewLabels());
      // This group text must match the key that MakeWellCommandList reads from checkedItems.
      hbDetectorNode.Text = "Heartbeat Detector";
      rootNode.Nodes.Add(hbDetectorNode);
      tree.Nodes.Add(rootNode);
    }

    private Dictionary<string, bool> MakeHBDetectorTreeViewLabels()
    {
      // Each key must match a case in MakeHBDetectorCommandList, or no setting field name is
      // chosen for it.
      Dictionary<string, bool> dictionary = new Dictionary<string, bool>()
      {
        {"Detection Threshold Mode",true},
        {"Threshold",true},
        {"Duration",true},
        {"Minimum Rise Time",true},
        {"Maximum Rise Time",true},
        {"Min/Max Mode",true},
        {"Search Interval",true},
        {"Dead Time",true},
        {"Timestamp Type",true}
      };

      return dictionary;
    }

    protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems,
      ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
      WellIdentifier toWellID)
    {
      List<ICommand> list = new List<ICommand>();
      list.AddRange(MakeHBDetectorCommandList(checkedItems["Heartbeat Detector"], fromExperiment, toExperiment,
        fromWellID, toWellID));
      return list;
    }

    private List<ICommand> MakeHBDetectorCommandList(List<string> fieldNames,
        ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
        WellIdentifier toWellID)
    {
      List<ICommand> list = new List<ICommand>();
      foreach (var field in fieldNames)
      {
        string fieldName = "";
        switch (field)
        {
          case "Detection Threshold Mode":
            fieldName = "HBDetectMode";
            break;
          case "Threshold":
            // The threshold field depends on the source well's detection mode; if its HBDetectMode
            // string equals UserDefined, UserDefinedThreshold is copied, otherwise
            // SignalDefinedThreshold.
            fieldName = ((string)localHBSettings[fromExperiment][fromWellID].GetSetting("HBDetectMode")
             == enHBDetectMode.UserDefined.ToString()) ? "UserDefinedThreshold" : "SignalDefinedThreshold";
            break;
          case "Duration":
            fieldName = "SignalDefinedThresholdDuration";
            break;
          case "Minimum Rise Time":
            fieldName = "MinRiseTime";
            break;
          case "Maximum Rise Time":
            fieldName = "MaxRiseTime";
            break;
          case "Min/Max Mode":
            fieldName = "HBMinMaxMode";
            break;
          case "Search Interval":
            fieldName = "DetectSearchInterval";
            break;
          case "Dead Time":
            fieldName = "DeadTime";
            break;
          case "Timestamp Type":
            fieldName = "HBTimeStampType";
            break;
         }

        // The three mode fields are handled as strings and every other field as long, so the cast
        // in MakeCommand must match the type stored for that field.
        if (fieldName == "HBTimeStampType" || fieldName == "HBDetectMode" || fieldName == "HBMinMaxMode")
          list.Add(MakeCommand<string>(SettingStateChange<string>.enAnalyzerInstrument.HBDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
        else
          list.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.HBDetector, fieldName,
            fromExperiment, toExperiment, fromWellID, toWellID));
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
      if (instrument == SettingStateChange<T>.enAnalyzerInstrument.HBDetector)
      {
        // NewValue comes from the source well and OldValue from the target well; copying DeadTime
        // from well A to well B gives NewValue = A's DeadTime and OldValue = B's.
        state.NewValue = (T)localHBSettings[fromExperiment][fromWellID].GetSetting(field);
        state.OldValue = (T)localHBSettings[toExperiment][toWellID].GetSetting(field);
      }

      retVal.SettingState = state;
      // The command is addressed to the target, so executing or undoing it changes only the target
      // well.
      retVal.ExperimentID = toExperiment;
      retVal.WellID = toWellID;
      retVal.EvtExecute += OnExecuteCommand;
      retVal.EvtUnExecute += OnUnExecuteCommand;
      return retVal;
    }

    protected override void ResetLocalSettings()
    {
      // The stored handler is cast back to the cardio handler to reach its HBSettings.
      localHBSettings.CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).HBSettings);
    }

    #endregion

    #endregion
  }
}
