/*
 * Builds the cardio report: one chapter per compound and one dose-response chapter spanning all
 * experiments. A compound chapter covers only the compound's wells that have results in the first
 * dose and are included in the experiment's settings. Plot and table switches, data-source scaling
 * and filter settings are copied into a CompoundChapterCardio. The T-detection window of each well
 * is derived from the QT detector settings, the latest selected T timestamp and the heartbeat
 * averager's post interval. The dose-response chapter uses a synthetic compound carrying the
 * combined dilution series and no wells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.CardioTools;
using Branelor.Multiwell.Report;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
  public class CardioReportNode : ReportNode
  {
    public CardioReportNode(ResultsCompound results, // The results
                            AnalyzerSettingsCollection settings) // The analysis settings
      : base(results, settings)
    {
    }

    protected override CompoundChapter MakeCompoundChapter(ExperimentIdentifier compID, Compound compound)
    {
      var sectionTitles = new List<string>();
      // A well gets a title only if it belongs to the compound, appears in the first dose's
      // results and is listed in the experiment's wells. Only the first dose is checked.
      sectionTitles.AddRange(settings[compID].Plate.Wells.Where(x => compound.WellIDs.Contains(x.Key) &&
                                                                     results.Doses.First().Value.Wells.ContainsKey(new WellIdentifier(compID.ExperimentGuid, x.Key)) &&
                                                                     settings[compID].Wells.Contains(new WellIdentifier(compID.ExperimentGuid, x.Key))).Select(x => "Well " + x.Value.Label));

      var wells = new Dictionary<WellIdentifier, InfoWell>();
      // Same three conditions as the titles, keyed by WellIdentifier for the chapter.
      foreach (var w in compound.WellIDs)
      {
        var well = new WellIdentifier(compID.ExperimentGuid, w);
        if (results.Doses.First().Value.Wells.ContainsKey(well) && settings[compID].Wells.Contains(well))
          wells.Add(well, settings[compID].Plate.Wells[w]);
      }

      var compoundChapter = new CompoundChapterCardio(compound, wells, results, settings[compID].ExperimentSettings, sectionTitles);
      compoundChapter.SignalExponent = settings[compID].DataSourceSettings.SignalExponent;
      compoundChapter.Tick = settings[compID].DataSourceSettings.Tick;
      compoundChapter.ConversionFactor = settings[compID].DataSourceSettings.ConversionFactor;

      // The Na peak plot window is fixed at -10 ms to 10 ms and does not depend on settings.
      compoundChapter.NaPeakStart = Convert.Time("-10 ms");
      compoundChapter.NaPeakStop = Convert.Time("10 ms");

      compoundChapter.DoseResponsePlotStyle = settings.ReportSheetSettings.DoseResponsePlotStyle;
      compoundChapter.CumulativeDilutionSeries = settings[compID].ExperimentSettings.CumulativeDilutionSeries;
      compoundChapter.UiThreadInvoker = UiThreadInvoker;
      compoundChapter.FilterSettings = new Dictionary<WellIdentifier, SpectralFilterAlgorithmSettings>();

      foreach (var w in wells.Keys)
      {
        var qtD = ((CardioSettings)settings[compID].ApplicationSettings).AnalyzerSettings.QTDetectorSettings;
        // Wells without QT detector settings get no T-detection window entries.
        if (qtD.Contains(w))
        {
          compoundChapter.TDetectionStart[w] = qtD.AlgorithmSettings[w].SearchIntervalStartOffset;
          compoundChapter.TDetectionStop[w] = GetTDetectionStop(compID, w);
        }

        // Only wells with spectral filter settings appear in FilterSettings; the dictionary is
        // created empty just above so this Add never meets a null.
        if (settings[compID].RawDataSettings.SpectralFilterSettings.Contains(w))
          compoundChapter.FilterSettings.Add(w, settings[compID].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[w]);
      }

      compoundChapter.ShowNaPeakPlots = settings.ReportSheetSettings.ShowNaPeakPlots;
      compoundChapter.ShowTDetectionPlots = settings.ReportSheetSettings.ShowTDetectionPlots;

      compoundChapter.ShowResultTables = settings.ReportSheetSettings.ShowResultTables;
      // Dose-response plots are left to the separate chapter built by MakeDoseResponseChapter.
      compoundChapter.ShowDoseResponsePlots = false;
      compoundChapter.ShowWellTimeRangeTables = true;
      compoundChapter.ShowWellFilterTables = true;

      // test if the raw data file is at its original place
      if (settings[compID].FileNameInfos.GetResultFileNames().Any(x => File.Exists(x)))
      {
        // When no result file is found, ShowTraces keeps the chapter's default and no trace tool
        // is attached.
        compoundChapter.ShowTraces = settings.ReportSheetSettings.ShowTracePlots;
        compoundChapter.ReportTraceTool = reportTraceManager.ReportTraceTools[compID];
        compoundChapter.ReportTraceTool.ScaleToMinMax();
      }

      compoundChapter.ShowActiveChannels = true;
      compoundChapter.ShowMinMax = settings.ReportSheetSettings.ShowMinMax;

      return compoundChapter;
    }

    /// <summary>
    /// Starts from the configured stop offset. If the well has selected channels, the stop is
    /// raised to the last T timestamp plus 50 ms, then capped by the averager's PostInterval when
    /// set. Example: offset 400 ms, last T 420 ms, PostInterval 450 ms gives max(400, 470) = 470,
    /// then min(470, 450) = 450.
    /// </summary>
    private long GetTDetectionStop(ExperimentIdentifier exp, WellIdentifier well)
    {
      long stop = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[well].SearchIntervalStopOffset;

      // With no QT found, GetLastQTInterval returns long.MinValue, which is far below the offset,
      // so Max keeps the offset.
      if (results.SelectedChannels[well].Count > 0)
      {
        stop = Math.Max(stop, GetLastQTInterval(well) + Convert.Time("50 ms"));
        var hbaverager = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.HBAveragerSettings;
        if (hbaverager.Contains(well))
          stop = Math.Min(stop, hbaverager.AlgorithmSettings[well].PostInterval);
      }
      return stop;
    }

    /// <summary>
    /// Returns the largest T timestamp of the selected QT intervals over every dose holding the
    /// well, every selected channel and every segment, or long.MinValue if none is found.
    /// </summary>
    private long GetLastQTInterval(WellIdentifier well)
    {
      var stop = long.MinValue;
      foreach (var dose in results.Doses.Keys)
      {
        if (results.Contains(dose, well))
        {
          foreach (var ch in results.SelectedChannels[well])
          {
            foreach (var seg in results.Doses[dose].Wells[well].Segments.Values)
            {
              var qt = results.GetSelectedQTInterval(seg.Channels[ch].GetResultAddress());
              if (qt != null)
                stop = Math.Max(stop, qt.TTimeStamp);
            }
          }
        }
      }
      return stop;
    }

    protected override CompoundChapter MakeDoseResponseChapter()
    {
      var sectionTitles = new List<string>();
      sectionTitles.Add("Dose-Response-Curves");
      // A placeholder compound whose single well 0 carries the combined dilution series; the wells
      // dictionary stays empty, so no per-well sections are built.
      var compound = new Multiwell.Settings.Compound(-1);
      var compoundID = settings.Values.First().ExperimentSettings.Compounds.First().CompoundID;

      // The first compound of each experiment is compared; e.g. experiments with compounds A and B
      // give the label "Merged Compounds".
      if (settings.Values.Any(x => x.ExperimentSettings.Compounds.First().CompoundID != compoundID))
        compoundID = "Merged Compounds";

      compound.CompoundID = compoundID;
      compound.AddWell(0, results.DilutionSeries);

      var wells = new Dictionary<WellIdentifier, InfoWell>();

      // Experiment settings come from the first experiment only.
      var compoundChapter = new CompoundChapterCardio(compound, wells, results, settings.Values.First().ExperimentSettings, sectionTitles)
      {
        ShowTraces = false,
        ShowNaPeakPlots = false,
        ShowTDetectionPlots = false
      };

      compoundChapter.ShowResultTables = false;
      compoundChapter.ShowDoseResponsePlots = true;

      compoundChapter.InvertSlopeYAxis = settings.ReportSheetSettings.InvertSlopeYAxis;
      compoundChapter.DoseResponsePlotStyle = settings.ReportSheetSettings.DoseResponsePlotStyle;

      compoundChapter.ShowOnlyDilutionSeries = true;
      compoundChapter.ShowActiveChannels = true;
      compoundChapter.ShowMinMax = settings.ReportSheetSettings.ShowMinMax;

      return compoundChapter;
    }
  }
}
