/*
 * Builds the configuration dialog for one analysis instrument by pairing an instrument-specific
 * settings control with a matching view model and wrapping both in a BaseRunnerConfigDlg.
 * CreateConfigDlg first prepares two closures that capture the shared context (instrument,
 * settings collection, experiment, well, running state). It then switches on the instrument and
 * calls one of those closures with the control, the view model and two titles. The spike and
 * time-segment cases skip the closures and construct their own dialog types. Most branches cast
 * the settings handler to the cardio or neuro handler type, so the handler passed in must match
 * the instrument's application.
 */
using System;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public static class RunnerConfigDlgFactory
  {
    /// <summary>
    /// Returns null for an instrument with no case. A branch that casts settingsHandler throws
    /// InvalidCastException if the handler is not the concrete cardio or neuro type that branch
    /// expects.
    /// </summary>
    public static BaseRunnerConfigDlg CreateConfigDlg(enAnalysisInstrument instrument, 
                                                      AnalyzerSettingsCollection settings,
                                                      BaseAnalysisSettingsHandler settingsHandler,
                                                      ExperimentIdentifier selectedExperiment,
                                                      WellIdentifier selectedWell,
                                                      bool isRunning)
    {
      // Both closures are built on every call, though a branch uses at most one; they only capture
      // the arguments, so the unused one costs just an allocation.
      var dialogCreator = DialogCreator(instrument, settings, selectedExperiment, selectedWell, isRunning);
      var dialogCreatorWithHeight = DialogCreatorWithHeight(instrument, settings, selectedExperiment, selectedWell, isRunning);
      switch (instrument)
      {
        case enAnalysisInstrument.Averager:
        {
          var control = new AverageRunnerSettingsDlg();
          // The outer view model receives the control's own ViewModel, which ties the two together
          // before the wrapping dialog is built.
          var viewModel = new AveragerRunnerConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Heartbeat Averager Configuration", "Heartbeat Averager");
        }

        case enAnalysisInstrument.HBDetector:
        {
          var control = new HBDetectorSettingsDlg();
          var viewModel = new HBRunnerConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Heartbeat Analysis Configuration", "Heartbeat Detector");
        }

        case enAnalysisInstrument.HB2D:
        {
          var control = new HB2DRunnerSettingsDlg();
          var viewModel = new HB2DRunnerConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Heartbeat 2D Analysis Configuration", "Heartbeat 2D");
        }

        case enAnalysisInstrument.QTDetector:
        {
          var control = new QTRunnerSettingsDlg();
          var viewModel = new QTRunnerConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "QT Analysis Configuration", "QT Detector");
        }

        case enAnalysisInstrument.SpikeDetector:
        // SpikeDetector and SpikeAnalyzer fall through to the same dialog.
        case enAnalysisInstrument.SpikeAnalyzer:
        {
          // The triggered flag comes from the handler's own settings collection, not from the
          // settings argument, and is passed on so the spike dialog can account for triggered
          // analysis.
          bool isTriggered = settingsHandler.GetSettingsCollection().IsTriggeredAnalysis;
          return new SpikeRunnerConfigDlg(settings, (NeuroAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, isRunning, isTriggered);
        }

        case enAnalysisInstrument.BurstDetector:
        {
          var control = new BurstRunnerSettingsDlg();
          var viewModel = new BurstRunnerConfigViewModel(settings, (NeuroAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Burst Analysis Configuration", "Burst Detector");
        }

        case enAnalysisInstrument.NetworkBurstDetector:
        {
          var control = new NetworkBurstRunnerSettingsDlg();
          var viewModel = new NetworkBurstRunnerConfigViewModel(settings, (NeuroAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Network Burst Analysis Configuration", "Network Burst Detector");
        }

        case enAnalysisInstrument.TimeSegment:
        {
          // The handler is passed uncast here, so this branch does not depend on the handler being
          // a cardio or neuro type.
          return new TimeSegmentRunnerConfigDlg(settings, settingsHandler, selectedExperiment, selectedWell, isRunning);
        }

        case enAnalysisInstrument.SpectralFilter:
        {
          var control = new SpectralFilterRunnerSettingsDlg();
          // This view model takes the base handler type, so no cast is needed.
          var viewModel = new SpectralFilterRunnerConfigViewModel(settings, settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          // A height of 650 is positive, so the closure overrides the dialog's default Height with
          // 650.
          return dialogCreatorWithHeight(control, viewModel, "Spectral Filter Configuration", "Spectral Filter", 650);
        }

        case enAnalysisInstrument.ChannelSelector:
        {
          // These start as null; if the application is neither Cardio nor Neuro, they remain null
          // when handed to the dialog closure.
          IRunnerSettingsDlg control = null;
          IRunnerConfigViewModel viewModel = null;
          if (settings.Application == Settings.MultiwellSettings.enApplication.Cardio)
          {
            control = new CardioChannelSelectionSettingsDlg();
            // The control is held through the interface type, so it is cast back to the concrete
            // dialog type to reach its ViewModel.
            viewModel = new CardioChannelSelectionConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, ((CardioChannelSelectionSettingsDlg)control).ViewModel);
          }
          else if (settings.Application == Settings.MultiwellSettings.enApplication.Neuro)
          {
            control = new NeuroChannelSelectionSettingsDlg();
            viewModel = new NeuroChannelSelectionConfigViewModel(settings, (NeuroAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, ((NeuroChannelSelectionSettingsDlg)control).ViewModel);
          }

          return dialogCreatorWithHeight(control, viewModel, "Channel Selection Configuration", "Channel Selector", 650);
        }

        case enAnalysisInstrument.MinMaxDetector:
        {
          var control = new MinMaxRunnerSettingsDlg();
          var viewModel = new MinMaxRunnerConfigViewModel(settings, (CardioAnalysisSettingsHandler)settingsHandler, selectedExperiment, selectedWell, control.ViewModel);
          return dialogCreator(control, viewModel, "Min-Max Analysis Configuration", "Min-Max Detector");
        }

        // Any instrument not listed above gives null, so callers have to check the result before
        // showing it.
        default:
          return null;
      }
    }


    /// <summary>
    /// Captures the context shared by every branch and returns a function, so each branch supplies
    /// only what varies: the settings control, its view model, the window title and the tree title.
    /// </summary>
    private static Func<IRunnerSettingsDlg, IRunnerConfigViewModel, string, string, BaseRunnerConfigDlg> DialogCreator(enAnalysisInstrument instrument,
                                                                                                                       AnalyzerSettingsCollection settings,
                                                                                                                       ExperimentIdentifier selectedExperiment,
                                                                                                                       WellIdentifier selectedWell,
                                                                                                                       bool isRunning)
    {
      return (dlg, vm, title, treeTitle) => new BaseRunnerConfigDlg(instrument, settings, selectedExperiment, selectedWell, isRunning,
                                                                    dlg, vm, title, treeTitle);
    }

    /// <summary>
    /// Works like DialogCreator but takes an extra height for the new dialog.
    /// </summary>
    private static Func<IRunnerSettingsDlg, IRunnerConfigViewModel, string, string, int, BaseRunnerConfigDlg> DialogCreatorWithHeight(enAnalysisInstrument instrument,
                                                                                                                                      AnalyzerSettingsCollection settings,
                                                                                                                                      ExperimentIdentifier selectedExperiment,
                                                                                                                                      WellIdentifier selectedWell,
                                                                                                                                      bool isRunning)
    {
      return (dlg, vm, title, treeTitle, height) =>
             {
               var dialog = new BaseRunnerConfigDlg(instrument, settings, selectedExperiment, selectedWell, isRunning,
                                                    dlg, vm, title, treeTitle);
               // Only a positive height is applied: 650 sets Height to 650, while 0 or a negative
               // value keeps the height the dialog gets from its constructor.
               if (height > 0)
                 dialog.Height = height;
               return dialog;
             };
    }
  }
}
