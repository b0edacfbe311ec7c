using System;
using System.Collections.Generic;
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Report
{
  /// <summary>
  /// Cardio variant of a compound chapter. Adds Na-peak and T-detection windows, plot switches and
  /// the cardio parameter set for the dose-response plots.
  /// </summary>
  public class CompoundChapterCardio : CompoundChapter
  {
    /// <summary>
    /// Starting time for the extraction of the Na-Peak
    /// </summary>
    public Int64 NaPeakStart { get; set; }


    /// <summary>
    /// Stopping time for the extraction of the Na-Peak
    /// </summary>
    public Int64 NaPeakStop { get; set; }


    /// <summary>
    /// Start of the T-Detection
    /// </summary>
    public Dictionary<WellIdentifier, Int64> TDetectionStart { get; set; }


    /// <summary>
    /// Stop of the T-Detection
    /// </summary>
    public Dictionary<WellIdentifier, Int64> TDetectionStop { get; set; }


    /// <summary>
    /// Show Na-Peak plots if true.
    /// </summary>
    public bool ShowNaPeakPlots { get; set; }


    /// <summary>
    /// Show TDetection plots if true.
    /// </summary>
    public bool ShowTDetectionPlots { get; set; }


    /// <summary>
    /// Show FilteredTraces plots if true.
    /// </summary>
    public bool ShowTraces { get; set; }

    public ReportTraceTool ReportTraceTool { get; set; }


    /// <summary>
    /// Reverse the Y-Axis of the APD slope analysis. Makes plot easier readable bacause threshold lays under FP.
    /// </summary>
    public bool InvertSlopeYAxis { get; set; }

    /// <summary>
    /// Show Max-Min plots.
    /// </summary>
    public bool ShowMinMax { get; set; }
    

    public CompoundChapterCardio(Compound compound, Dictionary<WellIdentifier, GalmeNex.InfoWell> wellDict, ResultsCompound results,
      ExperimentSettings expSettings, IEnumerable<string> sectionTitles) 
      : base(compound, wellDict, results, expSettings, sectionTitles)
    {
      // Both T-detection maps start empty. MakeWellPage indexes them by well without a check, so
      // every well that gets a page needs an entry in both, or a KeyNotFoundException is thrown.
      TDetectionStart = new Dictionary<WellIdentifier, Int64>();
      TDetectionStop = new Dictionary<WellIdentifier, Int64>();
    }


    /// <summary>
    /// Makes one page per well containing all well specific data.
    /// </summary>
    protected override void MakeWellPage(WellIdentifier wellID)
    {
      // Throws if wellDict has no entry for the well. Every setting below is copied before the
      // section is added, so it must be complete by then.
      var s = new WellSectionCardio(wellDict[wellID], wellID, results, compound.CompoundID);
      s.NaPeakStart = NaPeakStart;
      s.NaPeakStop = NaPeakStop;
      // Unlike the Na-peak window, which is shared by all wells, the T-detection window is looked
      // up per well.
      s.TDetectionStart = this.TDetectionStart[wellID];
      s.TDetectionStop = this.TDetectionStop[wellID];
      s.SignalExponent = SignalExponent;
      s.Tick = Tick;
      s.ConversionFactor = ConversionFactor;
      s.ShowNaPeakPlot = ShowNaPeakPlots;
      s.ShowTDetectionPlot = ShowTDetectionPlots;
      s.ShowTrace = ShowTraces;
      s.ShowResultTable = ShowResultTables;
      s.ReportTraceTool = this.ReportTraceTool;
      // The time range table is shown only when the chapter-wide switch is on and the well itself
      // qualifies.
      s.ShowTimeRangeTable = ShowWellTimeRangeTables && WellShowsTimeRangeTable(wellID);
      s.TimeRanges = GetTimeRangeTable(wellID);
      s.ShowFilterTable = ShowWellFilterTables;
      s.UiThreadInvoker = UiThreadInvoker;
      s.ShowMinMax = ShowMinMax;
      // Filter settings are optional per well. A missing map or key leaves the section's own
      // default in place.
      if (FilterSettings != null && FilterSettings.ContainsKey(wellID))
      {
        s.FilterSettings = FilterSettings[wellID];
      }
      s.ShowActiveChannels = ShowActiveChannels;

      sections.Add(s);
    }


    /// <summary>
    /// Makes the dose-response plot.
    /// </summary>
    protected override Paragraph MakeDoseResponsePlots(PdfWriter writer)
    {
      Paragraph phrase = new Paragraph();
      // The order of these calls sets the order of the plots in the PDF.
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.FPDuration, "FP Duration"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NaPeakToPeak, "Na Peak-to-Peak Amplitude"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.NaPeakSlope, "Na Peak Slope"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.RRInterval, "RR Interval"));
      phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.ConductionVelocity, "Conduction Velocity"));
      // Max-Min and active-channel plots depend on their switches. The RR CV plot is always added
      // last.
      if (ShowMinMax)
      {
        phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.MinMaxDifference, "Max-Min Difference"));
      }
      if (ShowActiveChannels)
      {
        phrase.Add(MakeNormalizedAndRawPlots(writer, Results.Results.enParameter.ActiveChannels, "Active Channels"));
      }

      phrase.Add(MakeRRCVPlot(writer));
      
      return phrase;
    }


    /// <summary>
    /// Makes dose-response curve of cv of rr interval
    /// </summary>
    private Paragraph MakeRRCVPlot(PdfWriter writer)
    {
      Paragraph paragraph = new Paragraph();

      PdfPTable layoutTable = new PdfPTable(1);
      layoutTable.KeepTogether = true;
      layoutTable.DefaultCell.Border = 0;
      layoutTable.HorizontalAlignment = Element.ALIGN_LEFT;

      //Create a table containing the plots and place it into the layout table
      PdfPTable plotTable = new PdfPTable(2);
      // iTextSharp centers tables by default, so left alignment is set explicitly.
      plotTable.HorizontalAlignment = Element.ALIGN_LEFT; //default: ALIGN_CENTER, ALIGN_RIGHT, ALIGN_JUSTIFIED
      plotTable.DefaultCell.Border = 0;
      plotTable.TotalWidth = 500;
      plotTable.DefaultCell.MinimumHeight = 200;
      // LockedWidth makes the fixed 500 pt TotalWidth apply instead of a page-relative width.
      plotTable.LockedWidth = true;
      plotTable.KeepTogether = true;
      var cvPlt = MakeDoseResponsePlot(Results.Results.enParameter.RRInterval, DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation, false, writer,
        plotSize, plotSize, false);
      plotTable.AddCell(cvPlt);
      // An empty second cell fills the two-column row. Without it, iTextSharp would not render the
      // incomplete row, and the plot would be dropped.
      plotTable.AddCell("");
      layoutTable.AddCell(plotTable);

      //Create a caption for each plot and place them into the layout table
      string caption = "Dose-Response-Curve for coefficient of variation of the RR interval.";
      caption += " Black squares: Average CV over all wells, Grey Circles: CV of a single well.";
      layoutTable.AddCell(MakeFigureCaption(caption));
      
      paragraph.Add(layoutTable);
      return paragraph;
    }
  }
}
