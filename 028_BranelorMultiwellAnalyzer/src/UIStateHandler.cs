/*
 * Turns application events into disabled, idle, active or modified states of controls on two
 * panels. The file-controls panel holds the Import, Clear, Save and Analyze tasks, and the
 * analysis-graph panel holds one task per analysis instrument. File-level methods set file-control
 * states directly and toggle the whole graph panel's Enabled flag. Instrument-level methods first
 * map an enAnalysisInstrument to its enTask through GetTaskForInstrument and then call the graph
 * panel. The handler keeps no state of its own beyond the two panel references given at
 * construction.
 */
using System;
using Branelor.MultiwellAnalyzer.Panels;
using Branelor.Multiwell.Settings;

namespace Branelor.MultiwellAnalyzer
{
  /// <summary>
  /// Class for handling the enabling and disabling of different GUI Elements, so the user is only allowed to do actions which don't cause problems.
  /// This should remove all the if(Analysis running) checks from all the files which just disable / enable controls...
  /// </summary>
  public class UIStateHandler
  {
    /// <summary>
    /// Member names must match those of BaseAnalysisSettingsHandler.enInstrumentState, because
    /// InstrumentState converts between the two enums by name.
    /// </summary>
    public enum enTaskState
    {
      Disabled,
      Idle,
      Active,
      Modified
    }

    /// <summary>
    /// One enum covers both panels; Import, Clear, Save and Analyze have no instrument mapping and
    /// are only set on the file-controls panel here.
    /// </summary>
    public enum enTask
    {
      Import,
      Clear,
      Save,
      QTAnalysis,
      HBAnalysis,
      HB2DAnalysis,
      AvgAnalysis,
      RawDataReading,
      ROISelection,
      Filter,
      SpikeAnalysis,
      BurstAnalysis,
      ChannelSelection,
      Results,
      Analyze,
      MinMaxDetection,
      NetworkBurstAnalysis
    }

    private readonly PanelFileControls panelFileControls;
    private readonly PanelAnalysisGraph panelAnalysisGraph;

    public UIStateHandler(PanelFileControls fileControls, PanelAnalysisGraph analysisGraph)
    {
      panelFileControls = fileControls;
      panelAnalysisGraph = analysisGraph;
    }

    /// <summary>
    /// Reverses FileImportRunning by re-enabling the graph panel and returning Import to Idle.
    /// </summary>
    public void FileImportCancelled()
    {
      panelAnalysisGraph.Enabled = true;
      panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);
    }

    public void FileImportRunning()
    {
      panelFileControls.SetTaskState(enTask.Import, enTaskState.Active);
      panelAnalysisGraph.Enabled = false;
    }

    /// <summary>
    /// Only re-enables the graph panel, so Import keeps whatever state it had, such as Active from
    /// FileImportRunning, until another call such as Idle resets it.
    /// </summary>
    public void FileImportFinished()
    {
      panelAnalysisGraph.Enabled = true;
    }

    /// <summary>
    /// With no files, only Import is reset, and Clear, Save, Analyze and the graph panel keep their
    /// earlier states. With files, Analyze is enabled only when some settings were modified, so
    /// (true, false) leaves Analyze Disabled.
    /// </summary>
    public void Idle(bool filesPresent, bool anyModifiedSettings)
    {
      panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);

      if (filesPresent)
      {
        panelFileControls.SetTaskState(enTask.Clear, enTaskState.Idle);
        panelFileControls.SetTaskState(enTask.Save, enTaskState.Idle);
        if (anyModifiedSettings)
        {
          panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Idle);
        }
        else
        {
          panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Disabled);
        }
        panelAnalysisGraph.Enabled = true;
      }
    }

    /// <summary>
    /// Analyze is disabled here; callers rely on Idle to set it again once files are present.
    /// </summary>
    public void FileClear()
    {
      panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);

      panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Save, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Disabled);

      panelAnalysisGraph.Enabled= false;
    }

    public void FileSaveRunning()
    {
      // Analyze is not touched here, so it keeps its earlier state while saving.
      panelFileControls.SetTaskState(enTask.Save, enTaskState.Active);

      panelFileControls.SetTaskState(enTask.Import, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
      panelAnalysisGraph.Enabled = false;
    }

    private void DisableAnalysis()
    {
      panelAnalysisGraph.SetTaskState(enTask.AvgAnalysis, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.Filter, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.HB2DAnalysis, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.HBAnalysis, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.QTAnalysis, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.MinMaxDetection, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.ROISelection, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.RawDataReading, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.Results, enTaskState.Disabled);
      panelAnalysisGraph.SetTaskState(enTask.ChannelSelection, enTaskState.Disabled);
    }

    /// <summary>
    /// Only the file controls change; the graph panel's Enabled flag is left as it was.
    /// </summary>
    public void AnalysisRunning()
    {
      panelFileControls.SetTaskState(enTask.Save, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Import, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
      panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Active);
    }

    public void InstrumentState(enAnalysisInstrument instrument, BaseAnalysisSettingsHandler.enInstrumentState state)
    {
      var task = GetTaskForInstrument(instrument);
      // Converts through the name string, so state Idle becomes enTaskState.Idle; a name that
      // enTaskState lacks makes Enum.Parse throw ArgumentException.
      var taskState = (enTaskState)Enum.Parse(typeof(enTaskState), state.ToString());

      panelAnalysisGraph.SetTaskState(task, taskState);
    }

    /// <summary>
    /// Any instrument without a case, including one newly added to enAnalysisInstrument, throws
    /// ArgumentOutOfRangeException, so every caller below fails for it.
    /// </summary>
    private enTask GetTaskForInstrument(enAnalysisInstrument instrument)
    {
      switch (instrument)
      {
        case enAnalysisInstrument.HeartBeat:
          return enTask.HBAnalysis;
        case enAnalysisInstrument.HeartBeat2DColorPlot:
          return enTask.HB2DAnalysis;
        case enAnalysisInstrument.AverageWaves:
          return enTask.AvgAnalysis;
        case enAnalysisInstrument.QT:
          return enTask.QTAnalysis;
        case enAnalysisInstrument.Filter:
          return enTask.Filter;
        case enAnalysisInstrument.RoiSelection:
          return enTask.ROISelection;
        case enAnalysisInstrument.RawDataReader:
          return enTask.RawDataReading;
        case enAnalysisInstrument.ResultsWriter:
          return enTask.Results;
        case enAnalysisInstrument.BurstAnalysis:
          return enTask.BurstAnalysis;
        case enAnalysisInstrument.SpikeAnalysis:
          return enTask.SpikeAnalysis;
        case enAnalysisInstrument.ChannelSelection:
          return enTask.ChannelSelection;
        case enAnalysisInstrument.MinMaxDetection:
          return enTask.MinMaxDetection;
        case enAnalysisInstrument.NetworkBurstAnalysis:
          return enTask.NetworkBurstAnalysis;
        default:
          throw new ArgumentOutOfRangeException("instrument", instrument, null);
      }
    }

    public void SetProgress(enAnalysisInstrument instrument, int value)
    {
      // The value goes to the panel unchanged, with no scaling or range check here.
      var task = GetTaskForInstrument(instrument);
      panelAnalysisGraph.SetProgress(task, value);
    }

    public void SetAnalysisSource(enAnalysisInstrument root, enAnalysisInstrument source)
    {
      // Both instruments are mapped before the panel is called, so an unmapped root or source
      // throws without changing the panel.
      panelAnalysisGraph.SetAnalysisSource(GetTaskForInstrument(root), GetTaskForInstrument(source));
    }

    public void ClearAnalysisSource()
    {
      panelAnalysisGraph.ClearAnalysisSource();
    }
  }
}
