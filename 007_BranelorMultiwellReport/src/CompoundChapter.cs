/*
 * Builds one PDF report chapter for a single compound: an info table, an optional section of
 * dose-response plots, then one page per well that the compound uses. DoGenerateChapter drives
 * that order, and subclasses supply the per-well pages and the set of plots. MakeDoseResponsePlot
 * configures a DoseResponsePlot control, fills it with results, renders it to an in-memory PDF and
 * imports that page as an iTextSharp image. The two TranslateParameter overloads map between the
 * results parameter enum and the plot settings enum. The time-range helpers compare each well's
 * per-dose analysis range with the phase timing settings to decide whether a well gets a
 * time-range table and what it contains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings;
using GalmeNex;
using Branelor.Tools;
using Image = iTextSharp.text.Image;
using Rectangle = iTextSharp.text.Rectangle;

namespace Branelor.Multiwell.Report
{
  /// <summary>
  /// Subclasses must implement MakeWellPage and MakeDoseResponsePlots. They can reuse
  /// MakeNormalizedAndRawPlots, MakeDoseResponsePlot and the time-range helpers to build that
  /// content.
  /// </summary>
  public abstract class CompoundChapter : BaseChapter
  {
    /// <summary>
    /// Side length passed as both the width and the height of each plot built by
    /// MakeNormalizedAndRawPlots. That width and height are also the export size of the rendered
    /// PDF page.
    /// </summary>
    protected const int plotSize = 350;

    /// <summary>
    /// Source of the plot doses, of the dose-response data per parameter, and of the per-dose,
    /// per-well analysis time ranges.
    /// </summary>
    protected readonly ResultsCompound results;
    /// <summary>
    /// Read only by WellShowsTimeRangeTable, which uses it to choose between the common phase
    /// timing and the per-dose phase timings.
    /// </summary>
    private readonly ExperimentSettings expSettings;

    /// <summary>
    /// Only the keys are consulted in this class. They are matched by ID against the compound's
    /// WellIDs to decide which wells get a page.
    /// </summary>
    protected readonly Dictionary<WellIdentifier, InfoWell> wellDict;
    protected readonly Compound compound;

    /// <summary>
    /// In this class it only selects the text of the "Dosing Protocol" row in the info table.
    /// </summary>
    public bool CumulativeDilutionSeries { get; set; }

    #region Settings

    /// <summary>
    /// Y-axis exponent used for the raw voltage plots, which are PeakToPeak and MinMaxDifference.
    /// The other raw parameters use fixed exponents.
    /// </summary>
    public int SignalExponent { get; set; }
    public long Tick { get; set; }
    public long ConversionFactor { get; set; }

    /// <summary>
    /// Applied to every plot built here. It also decides which extra sentence, if any,
    /// MakeNormalizedAndRawPlots appends to the figure caption.
    /// </summary>
    public DoseResponsePlotSettings.enDisplayStyle DoseResponsePlotStyle { get; set; }
    public bool ShowResultTables { get; set; }
    public bool ShowDoseResponsePlots { get; set; }
    /// <summary>
    /// When true, the info table shrinks to the single Dilution Series row.
    /// </summary>
    public bool ShowOnlyDilutionSeries { get; set; }

    public bool ShowWellTimeRangeTables { get; set; }

    public bool ShowWellFilterTables { get; set; }
    public Dictionary<WellIdentifier, SpectralFilterAlgorithmSettings> FilterSettings { get; set; }

    public bool ShowActiveChannels { get; set; }
    #endregion

    public Control UiThreadInvoker { get; set; }

    /// <summary>
    /// Defaults set here apply until the caller overrides the properties. Plots and result tables
    /// are on, the dosing protocol is cumulative, and the mean display style is used.
    /// </summary>
    protected CompoundChapter(Compound compound, Dictionary<WellIdentifier,
      InfoWell> wellDict, ResultsCompound results, ExperimentSettings expSettings,
      IEnumerable<string> sectionTitles)
      : base(compound.CompoundID, sectionTitles)
    {
      this.compound = compound;
      this.wellDict = wellDict;
      this.results = results;
      this.expSettings = expSettings;

      // Raw voltage axes get exponent -12 unless a caller changes SignalExponent before the
      // chapter is generated.
      SignalExponent = -12;
      Tick = 50;

      // Same text as the ID passed to the base constructor as the chapter title.
      HeaderText = this.compound.CompoundID;
      DoseResponsePlotStyle = DoseResponsePlotSettings.enDisplayStyle.Mean;
      ShowResultTables = true;
      ShowDoseResponsePlots = true;

      CumulativeDilutionSeries = true;
      // The other display switches, such as ShowOnlyDilutionSeries and the well table flags, keep
      // the bool default of false.
      ShowActiveChannels = false;
    }

    protected override void DoGenerateChapter(Chapter chap, PdfWriter writer)
    {
      // Makes iTextSharp keep images in the order they were added relative to text, instead of
      // moving an image that does not fit past the text that follows it. The plots are imported
      // pages wrapped as images, so this keeps them next to their captions.
      writer.StrictImageSequence = true;

      // The empty paragraphs serve only as vertical spacing around the info table.
      chap.Add(new Paragraph("\n"));
      chap.Add(new Paragraph("\n"));

      chap.Add(MakeInfoTable());

      chap.Add(new Paragraph("\n"));
      chap.Add(new Paragraph("\n"));

      // Only the first section title is used here, so SectionTitles needs at least one entry
      // whenever plots are shown.
      if (ShowDoseResponsePlots)
      {
        var sectionTitle = new Paragraph();
        sectionTitle.Font = ReportGenerator.SubTitleFont;
        sectionTitle.Add(SectionTitles[0].Anchor);
        // The plots are added to the chapter itself, right after the section heading. The Section
        // that AddSection returns is not used.
        chap.AddSection(sectionTitle);

        // The subclass decides which parameters are plotted, often through
        // MakeNormalizedAndRawPlots.
        chap.Add(MakeDoseResponsePlots(writer));
      }

      // Wells are visited in the order of the compound's WellIDs. An ID with no matching key in
      // wellDict is skipped. If several keys share one ID, First picks the earliest in the
      // dictionary's enumeration order.
      foreach (var wellID in compound.WellIDs)
        if (wellDict.Keys.Any(x => x.ID == wellID))
          MakeWellPage(wellDict.Keys.First(x => x.ID == wellID));
    }

    /// <summary>
    /// Returns nothing, so any content for a well page has to be attached by the subclass itself.
    /// </summary>
    protected abstract void MakeWellPage(WellIdentifier wellID);

    /// <summary>
    /// This method provides the dose-response plots as required.
    /// </summary>
    /// <param name="writer">Pdf writer used to generate all plots with a uniform size.</param>
    protected abstract Paragraph MakeDoseResponsePlots(PdfWriter writer);

    /// <summary>
    /// Builds a two-column label/value table. Subclasses may override it to add rows.
    /// </summary>
    protected virtual PdfPTable MakeInfoTable()
    {
      var infoTable = new PdfPTable(2);
      infoTable.HorizontalAlignment = Element.ALIGN_LEFT;
      infoTable.DefaultCell.PaddingBottom = 5;
      infoTable.DefaultCell.PaddingLeft = 5;
      // Widths are relative, so the label column takes 30% of the table width and the value column
      // 70%.
      infoTable.SetWidths(new float[2] { 0.3f, 0.7f });
      // The short form shows only the dilution series. The full form adds ID, Name, Medium, Dosing
      // Protocol and Notes.
      if (ShowOnlyDilutionSeries)
      {
        infoTable.AddCell(new Phrase("Dilution Series", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.DilutionSeries.ToString(), ReportGenerator.NormalFont));
      }
      else
      {
        infoTable.AddCell(new Phrase("ID", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.CompoundID, ReportGenerator.NormalFont));
        infoTable.AddCell(new Phrase("Name", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.CompoundName, ReportGenerator.NormalFont));
        infoTable.AddCell(new Phrase("Medium", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.Medium, ReportGenerator.NormalFont));
        infoTable.AddCell(new Phrase("Dilution Series", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.DilutionSeries.ToString(), ReportGenerator.NormalFont));
        infoTable.AddCell(new Phrase("Dosing Protocol", ReportGenerator.TableHeaderFont));
        // The text is driven by CumulativeDilutionSeries, not by any data on the compound.
        infoTable.AddCell(new Phrase(CumulativeDilutionSeries ? "Cumulative" : "Single Dose per Well",
                                     ReportGenerator.NormalFont));
        infoTable.AddCell(new Phrase("Notes", ReportGenerator.TableHeaderFont));
        infoTable.AddCell(new Phrase(compound.Notes, ReportGenerator.NormalFont));
      }

      return infoTable;
    }

    /// <summary>
    /// Lays out a normalized plot on the left and the raw plot of the same parameter on the right.
    /// Below them goes a caption row, all in a one-column outer table 500 units wide. KeepTogether
    /// on both tables keeps the plot pair and its caption on the same page.
    /// </summary>
    protected Paragraph MakeNormalizedAndRawPlots(PdfWriter writer,
      Results.Results.enParameter parameter, string caption)
    {
      var res = new Paragraph();

      var table = new PdfPTable(1);
      table.KeepTogether = true;
      table.DefaultCell.Border = Rectangle.NO_BORDER;
      table.HorizontalAlignment = Element.ALIGN_LEFT;
      table.TotalWidth = 500;
      table.LockedWidth = true;

      // Inner two-column table that holds the plot pair. The locked 500-unit width gives each plot
      // cell half of that.
      var plotTable = new PdfPTable(2);
      plotTable.HorizontalAlignment = Element.ALIGN_LEFT;
      plotTable.DefaultCell.Border = Rectangle.NO_BORDER;
      plotTable.TotalWidth = 500;
      plotTable.DefaultCell.MinimumHeight = 200;
      plotTable.LockedWidth = true;
      plotTable.KeepTogether = true;

      // Table with plot and table
      var plot = MakeDoseResponsePlot(parameter, DoseResponsePlotStyle, true, writer, plotSize, plotSize);
      plotTable.AddCell(plot);

      // Only the raw slope plot can be inverted, and only when the cardio chapter's
      // InvertSlopeYAxis is set. Because && short-circuits, the cast is evaluated only when the
      // parameter is NaPeakSlope.
      var invertSlopeYAxis = parameter == Results.Results.enParameter.NaPeakSlope && ((CompoundChapterCardio)this).InvertSlopeYAxis;

      var rawPlot = MakeDoseResponsePlot(parameter, DoseResponsePlotStyle, false, writer, plotSize, plotSize, invertSlopeYAxis);
      plotTable.AddCell(rawPlot);

      table.AddCell(plotTable);

      // For caption "FP Duration" with MeanScatter the result is "Dose-Response-Curves for FP
      // Duration. Left: Normalized values, Right: Raw values. Black squares: Average result over
      // all wells, Grey Circles: Results of a single well." Mean style adds no extra sentence.
      var cap = "Dose-Response-Curves for " + caption + ". Left: Normalized values, Right: Raw values";
      if (DoseResponsePlotStyle == DoseResponsePlotSettings.enDisplayStyle.MeanScatter)
        cap += ". Black squares: Average result over all wells, Grey Circles: Results of a single well.";
      else if (DoseResponsePlotStyle == DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation)
        cap += ". Black squares: Average CV over all wells, Grey Circles: CV of a single well.";

      // The caption is the second row of the outer table, so KeepTogether holds it with the plots.
      table.AddCell(MakeFigureCaption(cap));

      res.Add(table);

      return res;
    }

    /// <summary>
    /// Order matters. The settings are assigned first, then the axis configuration reads
    /// DisplayedParameter and DisplayStyle, and only then is the display built, sized and filled.
    /// The axis is adjusted after a first refresh, and the plot is redrawn before export. The using
    /// block disposes the control once the image has been imported into the writer.
    /// </summary>
    protected Image MakeDoseResponsePlot(Results.Results.enParameter parameter,
      DoseResponsePlotSettings.enDisplayStyle style, bool normalized, PdfWriter writer,
      int width, int height, bool yAxisInverted = false)
    {
      using (var plot = new DoseResponsePlot(compound.InternalCompoundID))
      {
        plot.Settings.Doses = results.DilutionSeries;
        plot.Settings.DisplayStyle = style;
        plot.Settings.Normalized = normalized;
        plot.Settings.PdfExportMode = true;
        // Converts the results enum to the plot enum. Any parameter without a mapping throws
        // ArgumentOutOfRangeException before a plot is built.
        plot.Settings.DisplayedParameter = TranslateParameter(parameter);
        plot.Settings.InvertedYAxis = yAxisInverted;

        // Must follow the DisplayedParameter and DisplayStyle assignments, because both
        // configuration methods branch on them.
        if (normalized)
          ConfigureYAxisNormalized(plot);
        else
          ConfigureYAxisRaw(plot);

        plot.ConstructDisplay();
        plot.Width = width;
        plot.Height = height;
        plot.BackColor = Color.White;

        // Data is loaded only after ConstructDisplay and sizing, so the curve is drawn on the
        // finished display.
        PlotDoseResponseCurve(plot);

        plot.Refresh();
        // The axis is fitted to the loaded data, which is why a Refresh comes first.
        plot.AdjustYAxis();

        // Normalized plots are forced to span at least 50 to 150 on the Y axis (their labels state
        // percent), so small changes around 100 are not blown up by the autoscale.
        if (normalized)
          plot.SetMinimumYAxisRange(50, 150);

        plot.Refresh();
        plot.Redraw();
        // The second Refresh and the Redraw make the minimum range take effect before the export.
        return MakeDoseResponsePlotImage(plot, writer);
      }
    }

    /// <summary>
    /// Sets the label, unit, power-of-ten exponent and whether the axis may be rescaled for each
    /// raw parameter. Time parameters use exponent -6 with unit "s", voltage parameters use
    /// SignalExponent, and counts and percentages are unscaled. A parameter with no case leaves the
    /// settings as they were.
    /// </summary>
    private void ConfigureYAxisRaw(DoseResponsePlot plot)
    {
      switch (plot.Settings.DisplayedParameter)
      {
        case DoseResponsePlotSettings.enParameter.FPDuration:
          plot.Settings.YAxisLabel = "FP Duration";
          plot.Settings.YAxisUnit = "s";
          plot.Settings.YAxisExponent = -6;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.PeakToPeak:
          plot.Settings.YAxisLabel = "Peak-to-Peak";
          plot.Settings.YAxisUnit = "V";
          plot.Settings.YAxisExponent = SignalExponent;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.HBSlope:
          plot.Settings.YAxisLabel = "Slope";
          plot.Settings.YAxisUnit = "V/s";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.RRInterval:
          // In coefficient-of-variation style the RR values are ratios, so the axis is unitless
          // and not scaled. The other styles show intervals in seconds.
          if (plot.Settings.DisplayStyle == DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation)
          {
            plot.Settings.YAxisLabel = "RR Coefficient of Variation";
            plot.Settings.YAxisUnit = "";
            plot.Settings.YAxisExponent = 0;
            plot.Settings.ScalingAllowed = false;
          }
          else
          {
            plot.Settings.YAxisLabel = "RR Interval";
            plot.Settings.YAxisUnit = "s";
            plot.Settings.YAxisExponent = -6;
            plot.Settings.ScalingAllowed = true;
          }
          break;
        case DoseResponsePlotSettings.enParameter.SpikeCount:
          plot.Settings.YAxisLabel = "Spike Count";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.SpikeRate:
          plot.Settings.YAxisLabel = "Spike Rate";
          plot.Settings.YAxisUnit = "Hz";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.BurstCount:
          plot.Settings.YAxisLabel = "Burst Count";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.BurstDuration:
          plot.Settings.YAxisLabel = "Burst Duration";
          plot.Settings.YAxisUnit = "s";
          plot.Settings.YAxisExponent = -6;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikeCount:
          plot.Settings.YAxisLabel = "Burst Spike Count";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikeFrequency:
          plot.Settings.YAxisLabel = "Burst Spike Rate";
          plot.Settings.YAxisUnit = "Hz";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikePercentage:
          plot.Settings.YAxisLabel = "Percentage Spikes in Burst";
          plot.Settings.YAxisUnit = "%";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.InterBurstInterval:
          plot.Settings.YAxisLabel = "Interburst Interval";
          plot.Settings.YAxisUnit = "s";
          plot.Settings.YAxisExponent = -6;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.ActiveChannels:
          plot.Settings.YAxisLabel = "Active Channels";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.MinMaxDifference:
          plot.Settings.YAxisLabel = "Min-Max Difference";
          plot.Settings.YAxisUnit = "V";
          plot.Settings.YAxisExponent = SignalExponent;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstCount:
          plot.Settings.YAxisLabel = "Network Burst Count";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstDuration:
          plot.Settings.YAxisLabel = "Network Burst Duration";
          plot.Settings.YAxisUnit = "s";
          plot.Settings.YAxisExponent = -6;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount:
          plot.Settings.YAxisLabel = "Network Burst Spike Count";
          plot.Settings.YAxisUnit = "";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency:
          plot.Settings.YAxisLabel = "Network Burst Spike Rate";
          plot.Settings.YAxisUnit = "Hz";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage:
          plot.Settings.YAxisLabel = "Percentage Spikes in Network Burst";
          plot.Settings.YAxisUnit = "%";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
        case DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval:
          plot.Settings.YAxisLabel = "Network Interburst Interval";
          plot.Settings.YAxisUnit = "s";
          plot.Settings.YAxisExponent = -6;
          plot.Settings.ScalingAllowed = true;
          break;
        case DoseResponsePlotSettings.enParameter.ConductionVelocity:
          plot.Settings.YAxisLabel = "Conduction Velocity";
          plot.Settings.YAxisUnit = "cm/s";
          plot.Settings.YAxisExponent = 0;
          plot.Settings.ScalingAllowed = false;
          break;
      }
    }

    /// <summary>
    /// Only the label differs per parameter. The unit, exponent and scaling are reset afterwards
    /// for every parameter, so no raw-axis setting carries over to a normalized plot.
    /// </summary>
    private void ConfigureYAxisNormalized(DoseResponsePlot plot)
    {
      switch (plot.Settings.DisplayedParameter)
      {
        case DoseResponsePlotSettings.enParameter.FPDuration:
          plot.Settings.YAxisLabel = "Normalized FP Duration [%]";
          break;
        case DoseResponsePlotSettings.enParameter.PeakToPeak:
          plot.Settings.YAxisLabel = "Normalized Peak-to-Peak [%]";
          break;
        case DoseResponsePlotSettings.enParameter.HBSlope:
          plot.Settings.YAxisLabel = "Normalized Slope [%]";
          break;
        case DoseResponsePlotSettings.enParameter.RRInterval:
          plot.Settings.YAxisLabel = "Normalized RR Interval [%]";
          break;
        case DoseResponsePlotSettings.enParameter.SpikeCount:
          plot.Settings.YAxisLabel = "Normalized Spike Count [%]";
          break;
        case DoseResponsePlotSettings.enParameter.SpikeRate:
          plot.Settings.YAxisLabel = "Normalized Spike Rate [%]";
          break;
        case DoseResponsePlotSettings.enParameter.BurstCount:
          plot.Settings.YAxisLabel = "Normalized Burst Count [%]";
          break;
        case DoseResponsePlotSettings.enParameter.BurstDuration:
          plot.Settings.YAxisLabel = "Normalized Burst Duration [%]";
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikeCount:
          plot.Settings.YAxisLabel = "Normalized Burst Spike Count [%]";
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikeFrequency:
          plot.Settings.YAxisLabel = "Normalized Burst Spike Rate [%]";
          break;
        case DoseResponsePlotSettings.enParameter.BurstSpikePercentage:
          plot.Settings.YAxisLabel = "Normalized Percentage Spikes in Burst [%]";
          break;
        case DoseResponsePlotSettings.enParameter.InterBurstInterval:
          plot.Settings.YAxisLabel = "Normalized Interburst Interval [%]";
          break;
        case DoseResponsePlotSettings.enParameter.ActiveChannels:
          plot.Settings.YAxisLabel = "Normalized Active Channels [%]";
          break;
        case DoseResponsePlotSettings.enParameter.MinMaxDifference:
          plot.Settings.YAxisLabel = "Normalized Min-Max [%]";
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstCount:
          plot.Settings.YAxisLabel = "Normalized Network Burst Count [%]";
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstDuration:
          plot.Settings.YAxisLabel = "Normalized Network Burst Duration [%]";
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount:
          plot.Settings.YAxisLabel = "Normalized Network Burst Spike Count [%]";
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency:
          plot.Settings.YAxisLabel = "Normalized Network Burst Spike Rate [%]";
          break;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage:
          plot.Settings.YAxisLabel = "Normalized Percentage Spikes in Network Burst [%]";
          break;
        case DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval:
          plot.Settings.YAxisLabel = "Normalized Network Interburst Interval [%]";
          break;
        case DoseResponsePlotSettings.enParameter.ConductionVelocity:
          plot.Settings.YAxisLabel = "Normalized Conduction Velocity [%]";
          break;
      }

      plot.Settings.YAxisUnit = "";
      plot.Settings.YAxisExponent = 0;
      plot.Settings.ScalingAllowed = false;
    }

    /// <summary>
    /// Fetches the dose-response data for the displayed parameter and loads it as normalized or raw
    /// results. The plot enum is translated back to the results enum here, so both
    /// TranslateParameter overloads must stay inverses of each other.
    /// </summary>
    private void PlotDoseResponseCurve(DoseResponsePlot plot)
    {
      var doseResponseDict =
        results.GetDoseResponse(TranslateParameter(plot.Settings.DisplayedParameter));

      // Fitting is made synchronous because MakeDoseResponsePlot refreshes, redraws and exports
      // the plot right after this call returns.
      plot.Settings.AsynchronousFit = false;

      if (plot.Settings.Normalized)
        plot.SetAllNormalizedResults(doseResponseDict);
      else
        plot.SetAllRawResults(doseResponseDict);
      // Annotations are hidden in the exported plots.
      plot.SetAnnotationVisible(false);
    }

    /// <summary>
    /// Maps plot parameters to results parameters. PeakToPeak maps to NaPeakToPeak and HBSlope to
    /// NaPeakSlope, and every other value maps to the member with the same name. An unlisted value
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private Results.Results.enParameter TranslateParameter(
      DoseResponsePlotSettings.enParameter param)
    {
      switch (param)
      {
        case DoseResponsePlotSettings.enParameter.FPDuration:
          return Results.Results.enParameter.FPDuration;
        case DoseResponsePlotSettings.enParameter.PeakToPeak:
          return Results.Results.enParameter.NaPeakToPeak;
        case DoseResponsePlotSettings.enParameter.HBSlope:
          return Results.Results.enParameter.NaPeakSlope;
        case DoseResponsePlotSettings.enParameter.RRInterval:
          return Results.Results.enParameter.RRInterval;
        case DoseResponsePlotSettings.enParameter.SpikeCount:
          return Results.Results.enParameter.SpikeCount;
        case DoseResponsePlotSettings.enParameter.SpikeRate:
          return Results.Results.enParameter.SpikeRate;
        case DoseResponsePlotSettings.enParameter.BurstCount:
          return Results.Results.enParameter.BurstCount;
        case DoseResponsePlotSettings.enParameter.BurstDuration:
          return Results.Results.enParameter.BurstDuration;
        case DoseResponsePlotSettings.enParameter.BurstSpikeCount:
          return Results.Results.enParameter.BurstSpikeCount;
        case DoseResponsePlotSettings.enParameter.BurstSpikeFrequency:
          return Results.Results.enParameter.BurstSpikeFrequency;
        case DoseResponsePlotSettings.enParameter.BurstSpikePercentage:
          return Results.Results.enParameter.BurstSpikePercentage;
        case DoseResponsePlotSettings.enParameter.InterBurstInterval:
          return Results.Results.enParameter.InterBurstInterval;
        case DoseResponsePlotSettings.enParameter.ActiveChannels:
          return Results.Results.enParameter.ActiveChannels;
        case DoseResponsePlotSettings.enParameter.MinMaxDifference:
          return Results.Results.enParameter.MinMaxDifference;
        case DoseResponsePlotSettings.enParameter.NetworkBurstCount:
          return Results.Results.enParameter.NetworkBurstCount;
        case DoseResponsePlotSettings.enParameter.NetworkBurstDuration:
          return Results.Results.enParameter.NetworkBurstDuration;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount:
          return Results.Results.enParameter.NetworkBurstSpikeCount;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency:
          return Results.Results.enParameter.NetworkBurstSpikeFrequency;
        case DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage:
          return Results.Results.enParameter.NetworkBurstSpikePercentage;
        case DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval:
          return Results.Results.enParameter.InterNetworkBurstInterval;
        case DoseResponsePlotSettings.enParameter.ConductionVelocity:
          return Results.Results.enParameter.ConductionVelocity;
        default:
          throw new ArgumentOutOfRangeException("param", param, null);
      }
    }

    /// <summary>
    /// Inverse of the overload above. A new parameter needs a case in both overloads and in both
    /// axis configuration methods.
    /// </summary>
    private DoseResponsePlotSettings.enParameter TranslateParameter(
      Results.Results.enParameter param)
    {
      switch (param)
      {
        case Results.Results.enParameter.FPDuration:
          return DoseResponsePlotSettings.enParameter.FPDuration;
        case Results.Results.enParameter.NaPeakToPeak:
          return DoseResponsePlotSettings.enParameter.PeakToPeak;
        case Results.Results.enParameter.NaPeakSlope:
          return DoseResponsePlotSettings.enParameter.HBSlope;
        case Results.Results.enParameter.RRInterval:
          return DoseResponsePlotSettings.enParameter.RRInterval;
        case Results.Results.enParameter.SpikeCount:
          return DoseResponsePlotSettings.enParameter.SpikeCount;
        case Results.Results.enParameter.SpikeRate:
          return DoseResponsePlotSettings.enParameter.SpikeRate;
        case Results.Results.enParameter.BurstCount:
          return DoseResponsePlotSettings.enParameter.BurstCount;
        case Results.Results.enParameter.BurstDuration:
          return DoseResponsePlotSettings.enParameter.BurstDuration;
        case Results.Results.enParameter.BurstSpikeCount:
          return DoseResponsePlotSettings.enParameter.BurstSpikeCount;
        case Results.Results.enParameter.BurstSpikeFrequency:
          return DoseResponsePlotSettings.enParameter.BurstSpikeFrequency;
        case Results.Results.enParameter.BurstSpikePercentage:
          return DoseResponsePlotSettings.enParameter.BurstSpikePercentage;
        case Results.Results.enParameter.InterBurstInterval:
          return DoseResponsePlotSettings.enParameter.InterBurstInterval;
        case Results.Results.enParameter.ActiveChannels:
          return DoseResponsePlotSettings.enParameter.ActiveChannels;
        case Results.Results.enParameter.MinMaxDifference:
          return DoseResponsePlotSettings.enParameter.MinMaxDifference;
        case Results.Results.enParameter.NetworkBurstCount:
          return DoseResponsePlotSettings.enParameter.NetworkBurstCount;
        case Results.Results.enParameter.NetworkBurstDuration:
          return DoseResponsePlotSettings.enParameter.NetworkBurstDuration;
        case Results.Results.enParameter.NetworkBurstSpikeCount:
          return DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount;
        case Results.Results.enParameter.NetworkBurstSpikeFrequency:
          return DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency;
        case Results.Results.enParameter.NetworkBurstSpikePercentage:
          return DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage;
        case Results.Results.enParameter.InterNetworkBurstInterval:
          return DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval;
        case Results.Results.enParameter.ConductionVelocity:
          return DoseResponsePlotSettings.enParameter.ConductionVelocity;
        default:
          throw new ArgumentOutOfRangeException("param", param, null);
      }
    }

    /// <summary>
    /// Renders the plot as a PDF of its own width and height into memory, then wraps that
    /// document's first page as an image that the chapter's writer can place.
    /// </summary>
    private Image MakeDoseResponsePlotImage(DoseResponsePlot plot, PdfWriter writer)
    {
      var stream = new MemoryStream();

      plot.ExportToStream(stream, "pdf", plot.Width, plot.Height);

      // Rewinds the stream to its start, because ExportToStream leaves the position at the end and
      // PdfReader reads from the current position.
      stream.Seek(0, SeekOrigin.Begin);
      var reader = new PdfReader(stream);
      // iText page numbers start at 1, so this takes the single exported page.
      return Image.GetInstance(writer.GetImportedPage(reader, 1));
    }

    /// <summary>
    /// Some wells may use dilution series' which are distinct to the dilution series of the compound (e.g. if wells have been substituted). Thus, some wells may not have
    /// a fixed time range for recording and analyzing, which should be displayed in the report. These wells are returned by this function.
    /// </summary>
    /// <param name="well">Well identifier to check.</param>
    protected bool WellShowsTimeRangeTable(WellIdentifier well)
    {

      // Walks the well's own dose series. For each dose it looks up the analysis range stored for
      // this well under the dose's label.
      foreach (var dose in compound.WellSeries(well.ID)) // For each dose within the well-specific dilution series
      {
        var analysisRange = results.Doses[dose.Label].Wells[well].DoseTimeRange; // The time range that results from the well's settings for automatic phase timings
        // Since && binds tighter than ||, this reads as (common timing and its check) or (no
        // common timing and the check against the per-dose timing). The per-dose timing is picked
        // by the dose's position in the well's series, so PhaseTimings needs at least as many
        // entries as the well has doses.
        if ( // Compares the well-specific time range with the settings (common or well-specific)
          expSettings.HasCommonPhaseTiming 
          && PhaseTimingHasPartialAnalysis(expSettings.CommonPhaseTiming, dose, analysisRange) // Complete recording but no complete analysis
          || !expSettings.HasCommonPhaseTiming 
          && PhaseTimingHasPartialAnalysis(expSettings.PhaseTimings[compound.WellSeries(well.ID).IndexOf(dose)], dose, analysisRange))
          return true; // Not many wells are expected to involve these properties, so we return at the first match.
      }
      // Also returned for a well whose series is empty.
      return false;
    }
    /// <summary>
    /// Interpret the meaning of the automatic phase timings. If neither the total recording duration nor
    /// the total analysis duration matches, there is an (automatically generated) time range for every dose.
    /// </summary>
    private bool PhaseTimingHasPartialAnalysis(PhaseTimingSettings timing, InfoDose dose, TimeRange analysisRange)
    {
      // With Full analysis, the result is true when the analysis duration differs from either the
      // dose duration or the test-phase recording duration. With Segment analysis, it is true when
      // the range does not start at TestPhaseAnalysisStart plus dose.From, or its length differs
      // from TestPhaseAnalysisDuration. Example: start 10 and dose.From 100 expect From 110, so an
      // analysis range starting at 120 returns true. Any other analysis mode returns false.
      return timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full 
        && ((analysisRange.Duration != dose.Duration) || (analysisRange.Duration != timing.TestPhaseRecordingDuration))
        || timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment // Check if the settings in the well and common timing match, but not the analysis range
        && ((analysisRange.From != (timing.TestPhaseAnalysisStart + dose.From))
            || (analysisRange.Duration != timing.TestPhaseAnalysisDuration));
    }
    /// <summary>
    /// Obtain a time range table for a given well.
    /// </summary>
    /// <param name="well">Well identifier for which the timing should be obtained.</param>
    protected Dictionary<string, TimeRange> GetTimeRangeTable(WellIdentifier well)
    {
      // Maps each dose label to its analysis range shifted to be relative to the dose start. For
      // example, dose.From 100 and an analysis range of 110 to 160 give 10 to 60. A duplicate dose
      // label in the well's series makes Dictionary.Add throw ArgumentException.
      var timeRangeDict = new Dictionary<string, TimeRange>();
      foreach (var dose in compound.WellSeries(well.ID)) // For each dose within the well-specific dilution series
      {
        var analysisRange = results.Doses[dose.Label].Wells[well].DoseTimeRange;
        timeRangeDict.Add(dose.Label, new TimeRange(analysisRange.From - dose.From, analysisRange.To - dose.From));
      }
      return timeRangeDict;
    }
  }
}
