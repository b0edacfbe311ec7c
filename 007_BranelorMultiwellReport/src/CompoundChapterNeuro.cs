/*
 * Builds the neuro variant of a compound chapter for the PDF report. MakeWellPage creates one
 * WellSectionNeuro per well. It copies the chapter's display flags and unit settings into it and
 * attaches trigger, PSTH and spike-analyzer settings taken from the MultiwellSettings kept by the
 * constructor, then queues the section in sections. MakeDoseResponsePlots stacks normalized and
 * raw dose-response plots for a fixed list of spike, burst and network-burst parameters.
 * MakeInfoTable appends triggered-analysis rows to the base info table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using iTextSharp.text;
using iTextSharp.text.pdf;

using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Report
{
  public class CompoundChapterNeuro : CompoundChapter
  {
    /// <summary>
    /// Full settings object, kept because well pages and the info table need neuro and analyzer
    /// settings beyond the ExperimentSettings handed to the base.
    /// </summary>
    private readonly MultiwellSettings settings;

    /// <summary>
    /// Copied into each section when its page is made, so later changes do not reach sections
    /// already built.
    /// </summary>
    public bool ShowPSTH { get; set; }

    public CompoundChapterNeuro(Compound compound, Dictionary<WellIdentifier, GalmeNex.InfoWell> wellDict, ResultsCompound results,
      MultiwellSettings settings, IEnumerable<string> sectionTitles) :
      base(compound, wellDict, results, settings.ExperimentSettings, sectionTitles)
    {
      this.settings = settings;
    }

    /// <summary>
    /// Makes one page per well containing all well specific data.
    /// </summary>
    protected override void MakeWellPage(WellIdentifier wellID)
    {
      // wellDict must contain wellID, since the dictionary indexer throws KeyNotFoundException
      // otherwise.
      var s = new WellSectionNeuro(wellDict[wellID], wellID, results, compound.CompoundID);
      s.SignalExponent = SignalExponent;
      s.Tick = Tick;
      s.ConversionFactor = ConversionFactor;
      s.ShowResultTable = ShowResultTables;
      // A time-range table appears only when the chapter-wide flag is on and the well itself
      // qualifies.
      s.ShowTimeRangeTable = ShowWellTimeRangeTables && WellShowsTimeRangeTable(wellID);
      s.TimeRanges = GetTimeRangeTable(wellID);
      s.ShowFilterTable = ShowWellFilterTables;
      // A null FilterSettings map, or a well without an entry, leaves the section's FilterSettings
      // unset.
      if (FilterSettings != null && FilterSettings.ContainsKey(wellID))
      {
        s.FilterSettings = FilterSettings[wellID];
      }
      s.ShowActiveChannels = ShowActiveChannels;

      var analyzerSettings = settings as AnalyzerSettings;
      // Trigger info is attached only when the settings object is an AnalyzerSettings and
      // triggering is not Disabled; otherwise TriggerInfo stays unset.
      if (analyzerSettings != null && analyzerSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
      {
        s.TriggerInfo = TriggerReportInfo.CreateFromSettings(analyzerSettings, wellID);
      }

      s.UiThreadInvoker = UiThreadInvoker;
      // ApplicationSettings must be a NeuroSettings, or this cast throws InvalidCastException.
      s.PsthDisplaySettings = ((NeuroSettings)settings.ApplicationSettings).DisplaySettings.PSTHDisplaySettings;

      // Contains guards the AlgorithmSettings lookup, so wells without spike-analyzer settings
      // skip this assignment instead of failing.
      if (((NeuroSettings)settings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.Contains(wellID))
      {
        s.SpikeAnalyzerAlgorithmSettings =
          ((NeuroSettings)settings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[wellID];
      }
      s.ShowPSTH = ShowPSTH;
      
      // The section is only registered here; nothing is rendered in this method.
      sections.Add(s);
    }

    /// <summary>
    /// Makes the dose-response plot.
    /// </summary>
    protected override Paragraph MakeDoseResponsePlots(PdfWriter writer)
    {
      Paragraph phrase = new Paragraph();
      // The leading line break separates the first plot from the content before it.
      phrase.Add(new Chunk("\n"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.SpikeCount, "Spike Count"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.SpikeRate, "Spike Rate"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.BurstCount, "Burst Count"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.BurstDuration, "Burst Duration"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.BurstSpikeCount, "Burst Spike Count"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.BurstSpikeFrequency, "Burst Spike Rate"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.BurstSpikePercentage, "Percentage Spikes in Burst"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.InterBurstInterval, "Interburst Interval"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NetworkBurstCount, "Network Burst Count"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NetworkBurstDuration, "Network Burst Duration"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NetworkBurstSpikeCount, "Network Burst Spike Count"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NetworkBurstSpikeFrequency, "Network Burst Spike Rate"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NetworkBurstSpikePercentage, "Percentage Spikes in Network Burst"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.InterNetworkBurstInterval, "Network Interburst Interval"));

      // Active Channels is the only optional parameter; the fourteen plots above are always
      // emitted.
      if (ShowActiveChannels)
      {
        phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.ActiveChannels, "Active Channels"));
      }

      return phrase;
    }

    /// <summary>
    /// A Triggered Analysis row shows Enabled or Disabled, and a Trigger Source row follows only
    /// when enabled. Nothing is added when settings is not an AnalyzerSettings.
    /// </summary>
    protected override PdfPTable MakeInfoTable()
    {
      PdfPTable table = base.MakeInfoTable();
      var analyzerSettings = settings as AnalyzerSettings;

      if (analyzerSettings != null)
      {
        table.AddCell(new Phrase("Triggered Analysis", ReportGenerator.TableHeaderFont));
        table.AddCell(new Phrase(analyzerSettings.TriggeredAnalysis == enAnalysisTriggerSource.Disabled
          ? "Disabled"
          : "Enabled", ReportGenerator.NormalFont));

        if (analyzerSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
        {
          table.AddCell(new Phrase("Trigger Source", ReportGenerator.TableHeaderFont));
          table.AddCell(new Phrase(analyzerSettings.GetTriggeredAnalysisLabel(), ReportGenerator.NormalFont));
        }
      }

      return table;
    }
  }
}
