/*
 * Adds neuro results to a well's PDF report section: an optional trigger table, three dose-keyed
 * result tables and, per selected channel, a grid image of peri-stimulus time histograms.
 * DoGenerateSection drives the order. Each table reads dose-response dictionaries from results,
 * skips doses that lack this well, and fills one cell per column through small helpers that write
 * a rounded mean or a blank. PSTH figures are built by making PSTHPlot controls and exporting each
 * as an image, with creation and export routed through UiThreadInvoker when it has a handle. The
 * exported images are then composited into one bitmap per channel. The properties are read during
 * generation, so they must be set before the section is generated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;

namespace Branelor.Multiwell.Report
{
    internal class WellSectionNeuro : WellSection
    {
        /// <summary>
        /// ShowActiveChannels and ShowPSTH start false, so the Active Channels column and the PSTH
        /// figures appear only when a caller turns them on.
        /// </summary>
        public WellSectionNeuro(InfoWell well, WellIdentifier wellID, ResultsCompound results, string compoundID)
            : base(well, wellID, results, compoundID)
        {
            ShowActiveChannels = false;
            ShowPSTH = false;
        }

        /// <summary>
        /// The trigger table is added only when this is non-null and reports a triggered analysis.
        /// </summary>
        public TriggerReportInfo TriggerInfo { get; set; }

        /// <summary>
        /// Control whose thread is used to create and export PSTH plots. When it is null or its
        /// handle is not yet created, both steps run on the calling thread instead.
        /// </summary>
        public System.Windows.Forms.Control UiThreadInvoker { get; set; }

        public bool ShowPSTH { get; set; }

        /// <summary>
        /// Colours applied to each PSTH plot in ConfigurePlot; when null, the plot keeps its own
        /// defaults.
        /// </summary>
        public PSTHDisplaySettings PsthDisplaySettings { get; set; }

        /// <summary>
        /// Supplies the histogram bin width and the pre/post trigger window for the PSTH plots;
        /// when null, these plot settings are left untouched.
        /// </summary>
        public SpikeAnalyzerAlgorithmSettings SpikeAnalyzerAlgorithmSettings { get; set; }

        /// <summary>
        /// The base content is written first, then the trigger table, the three result tables and
        /// the PSTH grids, each followed by a blank paragraph as a spacer. With no selected
        /// channels, neither the tables nor the PSTHs are produced.
        /// </summary>
        protected override void DoGenerateSection(Chapter chapter, PdfWriter writer)
        {
            base.DoGenerateSection(chapter, writer);
            if (TriggerInfo != null && TriggerInfo.IsTriggeredAnalysis)
            {
                chapter.Add(TriggerInfo.CreateTable());
                chapter.Add(new Paragraph("\n"));
            }
            if (GetSelectedChannels().Count > 0 && ShowResultTable)
            {
                chapter.Add(CreateSpikeTable());
                chapter.Add(new Paragraph("\n"));
                chapter.Add(CreateBurstTable());
                chapter.Add(new Paragraph("\n"));
                chapter.Add(CreateNetworkBurstTable());
                chapter.Add(new Paragraph("\n"));
            }
            if (GetSelectedChannels().Count > 0 && ShowPSTH)
            {
                MakePSTHs(chapter);
            }
        }

        /// <summary>
        /// Builds one row per dose with the spike count and spike rate, plus the active-channel
        /// count when ShowActiveChannels is set.
        /// </summary>
        private PdfPTable CreateSpikeTable()
        {
            // The column count must equal the number of cells added per row (3, or 4 with active
            // channels); otherwise iText wraps the extra cells into the following row and every
            // later row shifts.
            PdfPTable table = new PdfPTable(ShowActiveChannels ? 4 : 3);
            table.DefaultCell.PaddingBottom = 5.0f;
            table.DefaultCell.PaddingLeft = 5.0f;
            table.WidthPercentage = 90.0f;
            // Asks iText to keep the whole table on one page where possible.
            table.KeepTogether = true;
            // Table header
            table.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Spike Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Spike Rate [Hz]", ReportGenerator.TableHeaderFont));
            if (ShowActiveChannels)
            {
                table.AddCell(new Phrase("Active Channels", ReportGenerator.TableHeaderFont));
            }
            // Rows are driven by the keys of the spike-count dictionary. The rate and
            // active-channel dictionaries are indexed with the same dose in the helpers, so each
            // must contain every dose that the spike-count dictionary has.
            var doseResponseSpike = results.GetDoseResponse(Results.Results.enParameter.SpikeCount);
            var doseResponseSpikeRate = results.GetDoseResponse(Results.Results.enParameter.SpikeRate);
            var doseResponseActiveChannels = results.GetDoseResponse(Results.Results.enParameter.ActiveChannels);
            foreach (var dose in doseResponseSpike.Keys)
            {
                // Doses for which the results hold no data for this well get no row at all.
                if (!results.Contains(dose, wellID)) continue;

                table.AddCell(new Phrase(dose, ReportGenerator.NormalFont));

                AddSpikeCountValue(doseResponseSpike, dose, table);
                AddSpikeRateValue(doseResponseSpikeRate, dose, table);

                if (ShowActiveChannels)
                {
                    AddActiveChannelsValue(doseResponseActiveChannels, dose, table);
                }
            }
            return table;
        }

        /// <summary>
        /// Seven columns: the dose, then six burst parameters. The helper calls below must follow
        /// the header order for the values to land under the right headings.
        /// </summary>
        private PdfPTable CreateBurstTable()
        {
            PdfPTable table = new PdfPTable(7);
            table.DefaultCell.PaddingBottom = 5.0f;
            table.DefaultCell.PaddingLeft = 5.0f;
            table.WidthPercentage = 90.0f;
            table.KeepTogether = true;
            // Table header
            table.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Burst Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Burst Duration [ms]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Burst Spike Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Burst Spike Rate [Hz]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("% Spikes in Burst", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Interburst Interval [ms]", ReportGenerator.TableHeaderFont));
            // Unlike the table headers, the dictionaries are fetched in a different order
            // (percentage before rate); only the order of the Add calls in the loop matters.
            var doseResponseBurstCount = results.GetDoseResponse(Results.Results.enParameter.BurstCount);
            var doseResponseBurstDuration = results.GetDoseResponse(Results.Results.enParameter.BurstDuration);
            var doseResponseBurstSpikeCount = results.GetDoseResponse(Results.Results.enParameter.BurstSpikeCount);
            var doseResponseBurstSpikePercentage = results.GetDoseResponse(Results.Results.enParameter.BurstSpikePercentage);
            var doseResponseBurstSpikeRate = results.GetDoseResponse(Results.Results.enParameter.BurstSpikeFrequency);
            var doseResponseInterburstInterval = results.GetDoseResponse(Results.Results.enParameter.InterBurstInterval);
            foreach (var dose in doseResponseBurstCount.Keys)
            {
                if (!results.Contains(dose, wellID)) continue;

                table.AddCell(new Phrase(dose, ReportGenerator.NormalFont));

                AddBurstCountValue(doseResponseBurstCount, dose, table);
                AddBurstDurationValue(doseResponseBurstDuration, dose, table);
                AddBurstSpikeCountValue(doseResponseBurstSpikeCount, dose, table);
                AddBurstSpikeRateValue(doseResponseBurstSpikeRate, dose, table);
                AddBurstSpikePercentageValue(doseResponseBurstSpikePercentage, dose, table);
                AddInterburstIntervalValue(doseResponseInterburstInterval, dose, table);
            }
            return table;
        }

        /// <summary>
        /// Same layout as the burst table, but filled from the network-burst parameters. The burst
        /// helpers are reused because they only differ in rounding and scaling, not in which
        /// parameter they read.
        /// </summary>
        private PdfPTable CreateNetworkBurstTable()
        {
            PdfPTable table = new PdfPTable(7);
            table.DefaultCell.PaddingBottom = 5.0f;
            table.DefaultCell.PaddingLeft = 5.0f;
            table.WidthPercentage = 90.0f;
            table.KeepTogether = true;
            // Table header
            table.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Network Burst Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Network Burst Duration [ms]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Network Burst Spike Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Network Burst Spike Rate [Hz]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("% Spikes in Network Burst", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Network Interburst Interval [ms]", ReportGenerator.TableHeaderFont));
            var doseResponseBurstCount = results.GetDoseResponse(Results.Results.enParameter.NetworkBurstCount);
            var doseResponseBurstDuration = results.GetDoseResponse(Results.Results.enParameter.NetworkBurstDuration);
            var doseResponseBurstSpikeCount = results.GetDoseResponse(Results.Results.enParameter.NetworkBurstSpikeCount);
            var doseResponseBurstSpikeRate = results.GetDoseResponse(Results.Results.enParameter.NetworkBurstSpikeFrequency);
            var doseResponseBurstSpikePercentage = results.GetDoseResponse(Results.Results.enParameter.NetworkBurstSpikePercentage);
            var doseResponseInterburstInterval = results.GetDoseResponse(Results.Results.enParameter.InterNetworkBurstInterval);
            foreach (var dose in doseResponseBurstCount.Keys)
            {
                if (!results.Contains(dose, wellID)) continue;

                table.AddCell(new Phrase(dose, ReportGenerator.NormalFont));

                AddBurstCountValue(doseResponseBurstCount, dose, table);
                AddBurstDurationValue(doseResponseBurstDuration, dose, table);
                AddBurstSpikeCountValue(doseResponseBurstSpikeCount, dose, table);
                AddBurstSpikeRateValue(doseResponseBurstSpikeRate, dose, table);
                AddBurstSpikePercentageValue(doseResponseBurstSpikePercentage, dose, table);
                AddInterburstIntervalValue(doseResponseInterburstInterval, dose, table);
            }
            return table;
        }

        /// <summary>
        /// Every Add helper follows the same pattern: it writes the well's mean, rounded, when the
        /// dose's raw results contain this well, and otherwise an empty cell, so that the row still
        /// has one cell per column.
        /// </summary>
        private void AddSpikeCountValue(Dictionary<string, DoseResponseResult> doseResponseSpike, string dose, PdfPTable table)
        {
            if (doseResponseSpike[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseSpike[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddSpikeRateValue(Dictionary<string, DoseResponseResult> doseResponseSpikeRate, string dose, PdfPTable table)
        {
            if (doseResponseSpikeRate[dose].RawResults.ContainsKey(wellID))
            {
                // Spike rate is rounded to four places, while the other values use three.
                table.AddCell(new Phrase(doseResponseSpikeRate[dose].RawResults[wellID].Mean.ToRoundedString(4), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddBurstCountValue(Dictionary<string, DoseResponseResult> doseResponseBurstCount, string dose, PdfPTable table)
        {
            if (doseResponseBurstCount[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseBurstCount[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddBurstDurationValue(Dictionary<string, DoseResponseResult> doseResponseBurstDuration, string dose, PdfPTable table)
        {
            if (doseResponseBurstDuration[dose].RawResults.ContainsKey(wellID))
            {
                // The mean is divided by 1000 before rounding, so a mean of 250000 prints as 250
                // under the "[ms]" heading.
                table.AddCell(new Phrase((doseResponseBurstDuration[dose].RawResults[wellID].Mean / 1000.0).ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddBurstSpikeCountValue(Dictionary<string, DoseResponseResult> doseResponseBurstSpikeCount, string dose, PdfPTable table)
        {
            if (doseResponseBurstSpikeCount[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseBurstSpikeCount[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddBurstSpikeRateValue(Dictionary<string, DoseResponseResult> doseResponseBurstSpikeRate, string dose, PdfPTable table)
        {
            if (doseResponseBurstSpikeRate[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseBurstSpikeRate[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddBurstSpikePercentageValue(Dictionary<string, DoseResponseResult> doseResponseBurstSpikePercentage, string dose, PdfPTable table)
        {
            if (doseResponseBurstSpikePercentage[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseBurstSpikePercentage[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddInterburstIntervalValue(Dictionary<string, DoseResponseResult> doseResponseInterburstInterval, string dose, PdfPTable table)
        {
            if (doseResponseInterburstInterval[dose].RawResults.ContainsKey(wellID))
            {
                // Scaled by 1000 like the burst duration, e.g. a mean of 1500000 prints as 1500.
                table.AddCell(new Phrase((doseResponseInterburstInterval[dose].RawResults[wellID].Mean / 1000.0).ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        private void AddActiveChannelsValue(Dictionary<string, DoseResponseResult> doseResponseActiveChannels, string dose, PdfPTable table)
        {
            if (doseResponseActiveChannels[dose].RawResults.ContainsKey(wellID))
            {
                table.AddCell(new Phrase(doseResponseActiveChannels[dose].RawResults[wellID].Mean.ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Control.Invoke takes a Delegate, so a concrete delegate type is needed to wrap the
        /// lambda and the method group handed to it.
        /// </summary>
        private delegate PSTHPlot DelegateCreatePSTHPlot();

        private delegate System.Drawing.Image DelegateCreateImageFromPSTH();

        /// <summary>
        /// For each selected channel, gathers the PSTH of every dose for this well, draws them in a
        /// grid four plots wide, and adds the grid as one figure. All plots share a single y-axis
        /// maximum.
        /// </summary>
        private void MakePSTHs(Chapter chapter)
        {
            foreach (int selectedIndex in GetSelectedChannels())
            {
                // The number of doses holding this channel with at least one segment sets the
                // bitmap height. For example, count 5 gives 5/4+1 = 2 rows, so the bitmap is 800 x
                // 2*(200+20) = 440 pixels.
                int count = results.Doses.Values.Count(x => x.Wells.ContainsKey(wellID) && x.Wells[wellID].Channels.Contains(selectedIndex) && x.Wells[wellID].Segments.Count > 0);
                int size = 200;
                int maxColumn = 4;
                int rowHeaderHeigh = 20;
                using (Bitmap bmp = new Bitmap(maxColumn * size, (count / maxColumn + 1) * (size + rowHeaderHeigh)))
                {
                    bool somethingToDraw = false;
                    using (Graphics graph = Graphics.FromImage(bmp))
                    {
                        graph.SmoothingMode = SmoothingMode.AntiAlias;
                        graph.CompositingQuality = CompositingQuality.HighQuality;
                        graph.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                        // j starts at -1 because it is incremented before use, which makes the
                        // first drawn plot index 0.
                        int j = -1;
                        // First: goes to resultsDoseData and packs the data together
                        var dataPacket = new Dictionary<string, PSTH>();
                        foreach (ResultsDose dose in results.Doses.Values)
                        {
                            // Only doses that contain this well are considered, and doses whose
                            // GetPSTH returns null are left out of the grid.
                            if (!results.Contains(dose.Dose, wellID)) continue;

                            var psth = results.GetPSTH(dose.Dose, wellID, selectedIndex);

                            if (psth != null)
                            {
                                dataPacket.Add(dose.Dose, psth);
                            }
                        }

                        // The maximum spike rate over all bins of all doses is applied to every
                        // plot, so the histograms of different doses are drawn on the same y
                        // scale. It stays 0 when there is nothing to draw.
                        double max = 0;
                        if (dataPacket.Count > 0)
                        {
                            // find the maximum over all PSTHBins over all packages
                            max = dataPacket.Values.SelectMany(x => x.GetBins().Select(y => y.SpikesPerSecond)).DefaultIfEmpty(0).Max();
                        }

                        foreach (string keyDose in dataPacket.Keys)
                        {
                            // Index to grid cell: j = 5 gives row 1, column 1.
                            j++;
                            int row = j / maxColumn;
                            int column = j % maxColumn;
                            using (PSTHPlot testPlot = CreatePSTH())
                            {
                                testPlot.Width = size;
                                // ConfigurePlot must run before the bins and the y maximum are
                                // set, and Refresh runs before export so that the exported image
                                // reflects these settings.
                                testPlot.Height = 2 * size;
                                ConfigurePlot(testPlot);
                                testPlot.SetPSTHBins(dataPacket[keyDose]);
                                testPlot.YAxisMaximum = max;
                                testPlot.Refresh();
                                using (System.Drawing.Image plotImage = CreateImageFromPSTH(testPlot))
                                {
                                    // Each row reserves a 20-pixel band above the plots for the
                                    // dose label. For row 1 the label is drawn at y = 220 and the
                                    // plot image at y = 240; x is column * 200 for both.
                                    graph.DrawImage(plotImage, new RectangleF(column * size, row * size + (row + 1) * rowHeaderHeigh, plotImage.Width, plotImage.Height), new RectangleF(
                                        0,
                                        0,
                                        plotImage.Width,
                                        plotImage.Height), GraphicsUnit.Pixel);
                                    graph.DrawString(keyDose, new System.Drawing.Font(FontFamily.GenericSansSerif, 11), Brushes.Black, column * size, row * size + row * rowHeaderHeigh);
                                }
                                testPlot.Dispose();
                                somethingToDraw = true;
                            }
                        }
                    }

                    // A figure is added only when at least one plot was drawn, so a channel
                    // without PSTH data adds nothing to the chapter.
                    if (somethingToDraw)
                    {
                        // The bitmap is converted to an iText image, passing white as the colour
                        // argument.
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(bmp, iTextSharp.text.BaseColor.White);
                        string text = "PSTH for electrode " + GetChannelLabel(selectedIndex) + ".";
                        chapter.Add(MakeFigure(image, text));
                        chapter.Add(new Paragraph("\n"));
                    }
                }
            }
        }

        /// <summary>
        /// Control.Invoke blocks until the delegate has run on the control's thread and returns its
        /// result, so the caller receives the constructed plot either way.
        /// </summary>
        private PSTHPlot CreatePSTH()
        {
            if (UiThreadInvoker != null && UiThreadInvoker.IsHandleCreated)
            {
                return (PSTHPlot)UiThreadInvoker.Invoke(new DelegateCreatePSTHPlot(() => new PSTHPlot(0)));
            }

            return new PSTHPlot(0);
        }

        /// <summary>
        /// Export goes through the same thread as creation when the invoker is available; otherwise
        /// ExportHistogram runs directly on the calling thread.
        /// </summary>
        private System.Drawing.Image CreateImageFromPSTH(PSTHPlot psth)
        {
            if (UiThreadInvoker != null && UiThreadInvoker.IsHandleCreated)
            {
                return (System.Drawing.Image)UiThreadInvoker.Invoke(new DelegateCreateImageFromPSTH(psth.ExportHistogram));
            }

            return psth.ExportHistogram();
        }

        /// <summary>
        /// Sets triggered display mode and the axis-adjust mode, and selects the plot's own ID as
        /// its channel. MakePSTHs sets YAxisMaximum to the shared maximum after this call.
        /// </summary>
        private void ConfigurePlot(PSTHPlot plot)
        {
            plot.Settings.DisplayMode = PSTHPlotSettings.enDisplayMode.Triggered;
            plot.Settings.SelectedChannel = plot.ID;
            plot.Settings.YAxisAdjustMode = TChart.FastLine.SettingsRasterTrace.enYAxisAdjustMode.AdjustToSpecifiedAxis;
            // Besides the histogram and raster colours, this block fixes the line colours and
            // lifts the trace limit to int.MaxValue. None of that is applied when
            // PsthDisplaySettings is null.
            if (PsthDisplaySettings != null)
            {
                plot.Settings.HistogramBorderColor = PsthDisplaySettings.HistogramBorderColor;
                plot.Settings.HistogramFaceColor = PsthDisplaySettings.HistogramFaceColor;
                plot.Settings.RasterColor = PsthDisplaySettings.RasterColor;
                plot.Settings.ColorLineColor = Colors.ControlIconBlue;
                plot.Settings.ValidLineColor = Colors.ControlIconOrange;
                plot.Settings.MaxNumberOfTraces = int.MaxValue;
            }

            if (SpikeAnalyzerAlgorithmSettings != null)
            {
                plot.Settings.HistogramBinWidth = SpikeAnalyzerAlgorithmSettings.BinWidth;
                plot.Settings.PreTrigger = SpikeAnalyzerAlgorithmSettings.PreTriggerDuration;
                plot.Settings.PostTrigger = SpikeAnalyzerAlgorithmSettings.PostTriggerDuration;
                // The x axis runs from minus the pre-trigger duration to the post-trigger
                // duration; for example, pre 50 and post 200 give an axis from -50 to 200.
                plot.SetXAxis(-SpikeAnalyzerAlgorithmSettings.PreTriggerDuration, SpikeAnalyzerAlgorithmSettings.PostTriggerDuration);
            }
        }
    }
}
