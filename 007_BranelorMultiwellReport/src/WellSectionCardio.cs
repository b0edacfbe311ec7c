/*
 * Builds the cardio part of a well's PDF report section: overlay plots of per-dose averages, an
 * optional raw-trace figure and a per-dose results table, all added to an iTextSharp Chapter.
 * DoGenerateSection runs the shared base output first and then calls the Make* methods in a fixed
 * order, gated by the Show* flags. The overlay methods build an off-screen FastLine chart, fill it
 * with one trace per dose from the results, export it as a JPEG bitmap and wrap that in an
 * iTextSharp image. Chart creation and image export go through UiThreadInvoker when it has a
 * window handle, so both run on that control's thread. The table rows read one dose-response
 * dictionary per parameter and show values derived from manually adjusted results in a red font.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using Branelor.TChart.FastLine;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using iTextSharp.text;
using iTextSharp.text.pdf;

using Branelor.CardioTools;

using Color = System.Drawing.Color;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;

namespace Branelor.Multiwell.Report
{
    class WellSectionCardio : WellSection
    {

        /// <summary>
        /// Start of the X window for the Na peak overlay; MakeNaPeakPlot passes it to
        /// MakeAverageOverlay as the axis minimum, and the displayed span is NaPeakStop minus
        /// NaPeakStart.
        /// </summary>
        public long NaPeakStart { get; set; }
        public long NaPeakStop { get; set; }
        /// <summary>
        /// X window for the T detection overlay, used the same way as the Na peak window:
        /// TDetectionStart becomes the axis minimum and TDetectionStop minus TDetectionStart the
        /// span.
        /// </summary>
        public long TDetectionStart { get; set; }
        public long TDetectionStop { get; set; }
        /// <summary>
        /// Both average overlays are on by default; the trace figure, min/max plot and active
        /// channel column are off until a caller enables them.
        /// </summary>
        public bool ShowNaPeakPlot { get; set; }
        public bool ShowTDetectionPlot { get; set; }
        /// <summary>
        /// Report traces provider
        /// </summary>
        public ReportTraceTool ReportTraceTool { get; set; }
        /// <summary>
        /// WinForm
        /// </summary>
        public Control UiThreadInvoker { get; set; }
        /// <summary>
        /// Also rechecked inside MakeTraces, so that method draws nothing unless this is true and
        /// ReportTraceTool has a trace for this well.
        /// </summary>
        public bool ShowTrace { get; set; }
        /// <summary>
        /// Adds both the min/max overlay figure and an extra "Min-Max Difference" table column, so
        /// it affects GetNumTableColumns as well.
        /// </summary>
        public bool ShowMinMax { get; set; }

        // Max size for overlays
        private const int overlayWidth = 500;
        private const int overlayHeight = 300;

        /// <summary>
        /// Red variant of the normal report font; table cells whose value rests on a manually
        /// changed QT interval or min/max extrema use it instead of NormalFont.
        /// </summary>
        private Font manualAdjustedFont;

        public WellSectionCardio(InfoWell well, WellIdentifier wellID, ResultsCompound results, String compoundID)
            : base(well, wellID, results, compoundID)
        {

            // Defaults set after the base constructor, overriding any value the base may have
            // given ShowActiveChannels.
            ShowNaPeakPlot = true;
            ShowTDetectionPlot = true;
            ShowTrace = false;
            ShowActiveChannels = false;
            ShowMinMax = false;
            // Built from ReportGenerator.NormalFont so size and face match the other cells, then
            // only the colour is changed to red.
            manualAdjustedFont = new Font(ReportGenerator.NormalFont);
            manualAdjustedFont.Color = new iTextSharp.text.BaseColor(Color.Red);
        }

        /// <summary>
        /// Order of output in the chapter: base content, Na peak overlay, T detection overlay, raw
        /// traces, min/max overlay, then the results table. With no selected channels nothing past
        /// the base content is added, not even the table.
        /// </summary>
        protected override void DoGenerateSection(Chapter chapter, PdfWriter writer)
        {
            base.DoGenerateSection(chapter, writer);

            if (GetSelectedChannels().Count > 0)
            {
                if (ShowNaPeakPlot)
                {
                    MakeNaPeakPlot(chapter);
                }

                if (ShowTDetectionPlot)
                {
                    MakeTDetectionPlot(chapter);
                }

                if (ShowTrace)
                {
                    MakeTraces(chapter);
                }

                if (ShowMinMax)
                {
                    MakeMinMaxAveragePlot(chapter);
                }

                if (ShowResultTable)
                {
                    MakeResultTable(chapter);
                }
            }
        }

        /// <summary>
        /// Adds one figure of exported raw traces for this well, with a caption giving the Y range
        /// converted through SignalExponent into a µV string; the bitmap is disposed by the using
        /// block once it has been wrapped.
        /// </summary>
        private void MakeTraces(Chapter chapter)
        {
            if (ShowTrace && ReportTraceTool.ContainsTrace(wellID))
            {
                using (Bitmap plotImage = ReportTraceTool.Export(wellID, 420))
                {
                    Image img = iTextSharp.text.Image.GetInstance(plotImage, iTextSharp.text.BaseColor.White);
                    String caption = "Overview of the last 10 seconds of raw data for each dose.\n" +
                    "                   Voltage range: ";
                    caption += Branelor.Tools.Convert.Voltage(ReportTraceTool.YAxisMin[wellID], "µV", SignalExponent) + " - " +
                    Branelor.Tools.Convert.Voltage(ReportTraceTool.YAxisMax[wellID], "µV", SignalExponent) + ".";
                    chapter.Add(MakeFigure(img, caption));
                    chapter.Add(new Paragraph("\n"));
                    chapter.Add(new Paragraph("\n"));
                }
            }
        }

        /// <summary>
        /// Writes one header row and then one row per dose present in this well. PdfPTable places
        /// cells left to right and wraps by column count, so every Add* helper must add exactly as
        /// many cells as it has headers (AddPeak2PeakValue adds two), including the empty ones, or
        /// later columns would shift.
        /// </summary>
        private void MakeResultTable(Chapter chapter)
        {
            // The column count must match the header cells added below: seven fixed ones plus one
            // each for ShowMinMax and ShowActiveChannels.
            PdfPTable table = new PdfPTable(GetNumTableColumns());
            table.DefaultCell.PaddingBottom = 5;
            table.DefaultCell.PaddingLeft = 5;
            table.KeepTogether = true;
            table.WidthPercentage = 100.0f;

            table.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Heart Beat Count", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Peak-to-Peak [µV]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Slope [V/s]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("RR Interval [ms]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("FP Duration [ms]", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase("Conduction Velocity [cm/s]", ReportGenerator.TableHeaderFont));
            if (ShowMinMax)
            {
                table.AddCell(new Phrase("Min-Max Difference [µV]", ReportGenerator.TableHeaderFont));
            }
            if (ShowActiveChannels)
            {
                table.AddCell(new Phrase("Active Channels", ReportGenerator.TableHeaderFont));
            }

            Dictionary<String, DoseResponseResult> doseResponsePeak2Peak = results.GetDoseResponse(Results.Results.enParameter.NaPeakToPeak);
            Dictionary<String, DoseResponseResult> doseResponseSlope = results.GetDoseResponse(Results.Results.enParameter.NaPeakSlope);
            Dictionary<String, DoseResponseResult> doseResponseRR = results.GetDoseResponse(Results.Results.enParameter.RRInterval);
            Dictionary<String, DoseResponseResult> doseResponseFP = results.GetDoseResponse(Results.Results.enParameter.FPDuration);
            Dictionary<String, DoseResponseResult> doseResponseCV = results.GetDoseResponse(Results.Results.enParameter.ConductionVelocity);
            Dictionary<String, DoseResponseResult> doseResponseMinMax = results.GetDoseResponse(Results.Results.enParameter.MinMaxDifference);
            Dictionary<String, DoseResponseResult> doseResponseActiveChannel = results.GetDoseResponse(Results.Results.enParameter.ActiveChannels);

            // Rows follow the keys of the peak-to-peak dictionary; each other dictionary is
            // indexed with the same key, so it must hold every one of these doses or the
            // Dictionary indexer throws KeyNotFoundException.
            foreach (String dose in doseResponsePeak2Peak.Keys)
            {
                // Skips doses that have no results for this well, so the table can hold fewer rows
                // than there are dose keys.
                if (results.Contains(dose, wellID))
                {
                    table.AddCell(new Phrase(dose, ReportGenerator.NormalFont));
                    AddPeak2PeakValue(doseResponsePeak2Peak, dose, table);
                    AddSlopeValue(doseResponseSlope, dose, table);
                    AddRRValue(doseResponseRR, dose, table);
                    AddFPDurationValue(doseResponseFP, dose, table);
                    AddConductionVelocityValue(doseResponseCV, dose, table);

                    if (ShowMinMax)
                    {
                        AddMinMaxValue(doseResponseMinMax, dose, table);
                    }

                    if (ShowActiveChannels)
                    {
                        AddActiveChannelValue(doseResponseActiveChannel, dose, table);
                    }
                }
            }

            chapter.Add(table);
        }

        /// <summary>
        /// Seven base columns: Dose, Heart Beat Count, Peak-to-Peak, Slope, RR Interval, FP
        /// Duration and Conduction Velocity; e.g. with both options on the result is 9.
        /// </summary>
        int GetNumTableColumns()
        {
            int result = 7;

            if (ShowActiveChannels)
                result++;

            if (ShowMinMax)
                result++;

            return result;
        }

        /// <summary>
        /// Counts Na peaks only on the first selected channel of this well in segment 0, so the
        /// figure is per channel rather than a sum; with no selected channels it returns 0.
        /// </summary>
        int GetBeatCount(String dose)
        {
            List<int> selectedChannels = results.SelectedChannels[wellID];

            if (selectedChannels.Count > 0)
            {
                ChannelResultAddress adr = new ChannelResultAddress(dose, wellID, 0, selectedChannels[0]);
                return results.GetNaPeaks(adr).Count;
            }

            return 0;
        }

        /// <summary>
        /// Overlay of this well's averages clipped to the T detection window; nothing is added when
        /// MakeAverageOverlay returns null, which happens when there are no selected channels.
        /// </summary>
        private void MakeTDetectionPlot(Chapter chapter)
        {
            Image plotImage = MakeAverageOverlay(TDetectionStart, TDetectionStop);

            if (plotImage != null)
            {
                chapter.Add(MakeFigure(plotImage, "Overlay of averages for the T detection search interval."));
                chapter.Add(new Paragraph("\n"));
                chapter.Add(new Paragraph("\n"));
            }
        }

        /// <summary>
        /// Same overlay as the T detection plot but clipped to the Na peak window;
        /// MakeAverageOverlay builds a fresh chart on each call.
        /// </summary>
        private void MakeNaPeakPlot(Chapter chapter)
        {
            Image plotImage = MakeAverageOverlay(NaPeakStart, NaPeakStop);

            if (plotImage != null)
            {
                chapter.Add(MakeFigure(plotImage, "Overlay of Na peak averages."));
                chapter.Add(new Paragraph("\n"));
                chapter.Add(new Paragraph("\n"));
            }
        }

        /// <summary>
        /// Create a FastLine instant.
        /// </summary>
        private FastLine CreateFastLine()
        {
            // Control.Invoke runs the delegate synchronously on the control's thread and returns
            // its result, so the chart is created there; without an invoker or handle it is
            // created on the calling thread.
            if (UiThreadInvoker != null && UiThreadInvoker.IsHandleCreated)
            {
                return (FastLine)UiThreadInvoker.Invoke(new DelegateCreateFastLine(() =>
                {
                    return new FastLine(1, FastLine.enStyle.Fast);
                }));
            }
            return new FastLine(1, FastLine.enStyle.Fast);
        }

        /// <summary>
        /// Get the image from the passed FastLine
        /// </summary>
        /// <param name="tChart">Passed FastLine</param>
        /// <returns>Image of the chart</returns>
        private System.Drawing.Image CreateImageFromFastLine(FastLine tChart)
        {
            // Export follows the same thread rule as CreateFastLine, so an overlay created on the
            // UI thread is also rendered there.
            if ((UiThreadInvoker != null && UiThreadInvoker.IsHandleCreated))
            {
                return (System.Drawing.Image)UiThreadInvoker.Invoke(new DelegateCreateImageFromFastLine(() =>
                {
                    return tChart.GetImage(FastLine.enImageFormat.JPEG);
                }));
            }
            return tChart.GetImage(FastLine.enImageFormat.JPEG);
        }

        /// <summary>
        /// Plots each dose's min/max average for this well with up and down triangle markers at the
        /// maximum and minimum, then adds the figure to the chapter. Returns without adding
        /// anything when no dose had a non-empty average; the using block still disposes the chart.
        /// </summary>
        private void MakeMinMaxAveragePlot(Chapter chapter)
        {
            using (FastLine overlay = CreateFastLine())
            {
                overlay.Settings.XAxesUnit = new Unit(enUnit.MicroSeconds, -3);
                overlay.Settings.Tick = Tick;
                overlay.Settings.SignalTimeUnit = new Unit(enUnit.MicroSeconds, -6);
                overlay.Settings.SignalUnit = new Unit(enUnit.Volt, SignalExponent);
                overlay.Width = overlayWidth;
                overlay.Height = overlayHeight;
                overlay.BackgroundPanelColor = Color.White;
                overlay.RemoveAll();
                overlay.LegendVisible = true;

                // index into overlay traces
                int traceIndex = 1;
                bool dataAdded = false;

                // Both bounds start at 0 and are only widened by Math.Min and Math.Max, so the
                // displayed interval always contains time 0; e.g. averages with pre -200 and -300
                // and post 400 and 350 give a span of 400 - (-300) = 700.
                long intervalPre = 0;
                long intervalPost = 0;

                // we may have different intervals in different doses
                // (as long as the interval in a single dose is the same for all channels)
                // --> find the overall interval we have to display
                foreach (ResultsDose dose in results.Doses.Values)
                {
                    if (results.Contains(dose.Dose, wellID))
                    {
                        // GetMinMax yields the extrema and the average as a tuple; the cast
                        // assumes the default segment of a cardio result is a
                        // ResultsSegmentCardio.
                        var (extrema, average) = ((ResultsSegmentCardio)dose.Wells[wellID].DefaultSegment).GetMinMax();

                        if (average != null && average.Samples != 0)
                        {
                            Average avg = average;

                            dataAdded = true;
                            // Traces are added only for non-empty averages, but traceIndex still
                            // moves on for each dose present in the well, so indices can have
                            // gaps.
                            overlay.Traces.AddTrace(traceIndex);
                            overlay.Traces.SetTraceConversionFactor(traceIndex, ConversionFactor);
                            overlay.Traces.SetTraceLabel(traceIndex, dose.Dose);
                            intervalPre = Math.Min(intervalPre, avg.PreInterval);
                            intervalPost = Math.Max(intervalPost, avg.PostInterval);

                            // add the trace
                            overlay.AddData(traceIndex, avg.PreInterval, avg.Mean);

                            // Extrema are optional: a dose can have its average curve drawn
                            // without any markers.
                            if (extrema != null)
                            {
                                // Markers reuse the colour the chart gave this trace, so each pair
                                // of triangles matches its curve.
                                System.Drawing.Color c = overlay.Settings.SettingsTrace[traceIndex].Color;

                                // add two entities - one for min one for max
                                overlay.Markers.AddNewMarkerEntity(traceIndex, new List<int>() { traceIndex });
                                // The negative index holds the min marker while the positive one
                                // holds the max; both are attached to the same trace and hidden
                                // from the legend so it only lists doses.
                                overlay.Markers.AddNewMarkerEntity(-traceIndex, new List<int>() { traceIndex });

                                overlay.Markers.SetMarkerEntityColor(traceIndex, c);
                                overlay.Markers.SetMarkerEntityPointer(traceIndex, MarkerTool.enPointerStyle.TriangleUp, new Size(4, 4));
                                overlay.Markers.SetMarkerEntityPosition(traceIndex, MarkerTool.enMarkerPos.Top);
                                overlay.Markers.SetMarkerEntityColor(-traceIndex, c);
                                overlay.Markers.SetMarkerEntityPointer(-traceIndex, MarkerTool.enPointerStyle.TriangleDown, new Size(4, 4));
                                overlay.Markers.SetMarkerEntityPosition(-traceIndex, MarkerTool.enMarkerPos.Top);
                                overlay.Markers.SetVisibilityInLegend(traceIndex, false);
                                overlay.Markers.SetVisibilityInLegend(-traceIndex, false);

                                // add markers
                                overlay.Markers.AddMarker(traceIndex, extrema.MaxTimeStamp, extrema.Max, visible: true);
                                overlay.Markers.AddMarker(-traceIndex, extrema.MinTimeStamp, extrema.Min, visible: true);
                            }
                        }

                        ++traceIndex;
                    }
                }

                if (!dataAdded)
                {
                    // there are no results to overlay
                    return;
                }

                // set displayed interval
                overlay.SetXAxisMinimum(intervalPre);
                // Span is measured from the widened minimum; the Y range is then fitted to the
                // loaded signal.
                overlay.Settings.XAxesSpan = intervalPost - intervalPre;

                // adjust y automatically
                overlay.Zoom.YAdjustSignal();
                // The signal unit is set again after the Y adjustment, with the same exponent used
                // when the chart was set up.
                overlay.Settings.SignalUnit = new Unit(enUnit.Volt, SignalExponent);

                overlay.Refresh();

                // Size is reapplied to the overlay limits just before export, so the JPEG is taken
                // at 500 by 300.
                overlay.Width = overlayWidth;
                overlay.Height = overlayHeight;
                System.Drawing.Image plotImage = CreateImageFromFastLine(overlay);

                // wrap system image into itext image
                Image img = iTextSharp.text.Image.GetInstance(plotImage, iTextSharp.text.BaseColor.White);
                // The System.Drawing image is disposed right after being wrapped; the iTextSharp
                // image is what goes into the figure.
                plotImage.Dispose();

                chapter.Add(MakeFigure(img, "Overlay of averages for the min-max detection interval."));
                chapter.Add(new Paragraph("\n"));
                chapter.Add(new Paragraph("\n"));
            }
        }

        /// <summary>
        /// Shows the FP duration mean scaled by 0.001, e.g. 352000 becomes 352 before
        /// ToRoundedString(3). Needs results for this well and a selected-channel list for it;
        /// otherwise one empty cell keeps the columns aligned.
        /// </summary>
        private void AddFPDurationValue(Dictionary<String, DoseResponseResult> doseResponseFP, String dose, PdfPTable table)
        {
            //FP Duration
            if ((doseResponseFP[dose].RawResults.ContainsKey(wellID)) && (results.SelectedChannels.ContainsKey(wellID)))
            {
                bool manuaAdjustmentPresent = false;
                // Red font is used if any selected channel's chosen QT interval was changed by
                // hand; a channel without a QT interval counts as unchanged through the
                // null-conditional and "?? false".
                foreach (int channel in results.SelectedChannels[wellID])
                {
                    if (((ResultsChannelCardio)results.Doses[dose].Wells[wellID].DefaultSegment.Channels[channel]).GetSelectedQTInterval()?.ManuallyChanged ?? false)
                    {
                        manuaAdjustmentPresent = true;
                        break;
                    }
                }

                if (manuaAdjustmentPresent)
                {
                    table.AddCell(new Phrase(((((doseResponseFP[dose].RawResults[wellID].Mean)) * 0.001).ToRoundedString(3)), manualAdjustedFont));
                }
                else
                {
                    table.AddCell(new Phrase(((((doseResponseFP[dose].RawResults[wellID].Mean)) * 0.001).ToRoundedString(3)), ReportGenerator.NormalFont));
                }
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// RR interval mean scaled by 0.001, e.g. 850000 becomes 850; a missing well result gives
        /// one empty cell.
        /// </summary>
        private void AddRRValue(Dictionary<String, DoseResponseResult> doseResponseRR, String dose, PdfPTable table)
        {
            //RR Interval
            if ((doseResponseRR[dose].RawResults.ContainsKey(wellID)))
            {
                table.AddCell(new Phrase(((((doseResponseRR[dose].RawResults[wellID].Mean)) * 0.001).ToRoundedString(3)), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Slope mean is shown unscaled, rounded through ToRoundedString(3).
        /// </summary>
        private void AddSlopeValue(Dictionary<String, DoseResponseResult> doseResponseSlope, String dose, PdfPTable table)
        {
            //Slope
            if ((doseResponseSlope[dose].RawResults.ContainsKey(wellID)))
            {
                table.AddCell(new Phrase(((doseResponseSlope[dose].RawResults[wellID].Mean).ToRoundedString(3)), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Active channel mean is shown unscaled; it is only called when ShowActiveChannels added
        /// the matching header.
        /// </summary>
        private void AddActiveChannelValue(Dictionary<String, DoseResponseResult> doseResponseActiveChannel, String dose, PdfPTable table)
        {
            //Active Channels
            if ((doseResponseActiveChannel[dose].RawResults.ContainsKey(wellID)))
            {
                table.AddCell(new Phrase(((doseResponseActiveChannel[dose].RawResults[wellID].Mean).ToRoundedString(3)), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Min-max difference mean scaled by 10^-6, e.g. 1500000 becomes 1.5; red when the
        /// segment's extrema (Item1 of GetMinMax) were changed by hand, with null extrema counting
        /// as unchanged.
        /// </summary>
        private void AddMinMaxValue(Dictionary<String, DoseResponseResult> doseResponseMinMax, String dose, PdfPTable table)
        {
            //Min-Max Difference
            if ((doseResponseMinMax[dose].RawResults.ContainsKey(wellID)))
            {
                double scale = Math.Pow(10, -6);

                if (((ResultsSegmentCardio)results.Doses[dose].Wells[wellID].DefaultSegment).GetMinMax().Item1?.ManuallyChanged ?? false)
                {
                    table.AddCell(new Phrase(((doseResponseMinMax[dose].RawResults[wellID].Mean) * scale).ToRoundedString(3), manualAdjustedFont));
                }
                else
                {
                    table.AddCell(new Phrase(((doseResponseMinMax[dose].RawResults[wellID].Mean) * scale).ToRoundedString(3), ReportGenerator.NormalFont));
                }
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Fills two columns, Heart Beat Count and Peak-to-Peak, so the empty branch also adds two
        /// cells. The beat count comes from GetBeatCount, not from the dose-response data; the
        /// amplitude is the mean times 10^-6, e.g. 2500000 becomes 2.5.
        /// </summary>
        private void AddPeak2PeakValue(Dictionary<String, DoseResponseResult> doseResponseP2P, String dose, PdfPTable table)
        {
            //Peak to peak
            if ((doseResponseP2P[dose].RawResults.ContainsKey(wellID)))
            {
                int beatCount = GetBeatCount(dose);
                table.AddCell(new Phrase(((double)beatCount).ToRoundedString(3), ReportGenerator.NormalFont));

                double scale = Math.Pow(10, -6);
                table.AddCell(new Phrase(((doseResponseP2P[dose].RawResults[wellID].Mean) * scale).ToRoundedString(3), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
                table.AddCell("");
            }
        }

        /// <summary>
        /// Conduction velocity mean is shown unscaled; a missing well result gives one empty cell.
        /// </summary>
        private void AddConductionVelocityValue(Dictionary<String, DoseResponseResult> doseResponseCV, String dose, PdfPTable table)
        {
            //Conduction velocity
            if ((doseResponseCV[dose].RawResults.ContainsKey(wellID)))
            {
                table.AddCell(new Phrase(((doseResponseCV[dose].RawResults[wellID].Mean).ToRoundedString(3)), ReportGenerator.NormalFont));
            }
            else
            {
                table.AddCell("");
            }
        }

        /// <summary>
        /// Builds an overlay of per-dose averages for a channel, clipped to [from, to]. It returns
        /// inside the loop, so only the first channel from GetSelectedChannels is drawn, and null
        /// is returned when there are no selected channels.
        /// </summary>
        private Image MakeAverageOverlay(long from, long to)
        {
            // Gives the channels in the selected well...
            foreach (int channel in GetSelectedChannels())
            {
                using (FastLine overlay = CreateFastLine())
                {
                    overlay.Settings.XAxesUnit = new Unit(enUnit.MicroSeconds, -3);
                    overlay.Settings.Tick = Tick;
                    overlay.Settings.SignalTimeUnit = new Unit(enUnit.MicroSeconds, -6);
                    overlay.Settings.SignalUnit = new Unit(enUnit.Volt, SignalExponent);
                    overlay.Width = overlayWidth;
                    overlay.Height = overlayHeight;
                    overlay.BackgroundPanelColor = Color.White;
                    overlay.RemoveAll();
                    overlay.LegendVisible = true;
                    // Starts at 0, unlike the min/max plot, because each trace has only one marker
                    // entity here and no negative index is used.
                    int traceIndex = 0;

                    // Add all the average(s) from the selected channel and doses

                    foreach (ResultsDose dose in results.Doses.Values)
                    {
                        // Uses the four-argument Contains with segment 0, so doses without results
                        // for this channel are skipped and do not take a trace index.
                        if ((results.Contains(dose.Dose, wellID, 0, channel)))
                        {
                            Average avg = ((ResultsChannelCardio)dose.Wells[wellID].DefaultSegment.Channels[channel]).GetAverage();

                            if (avg != null && avg.Samples != 0)
                            {
                                // This span is provisional; it is overwritten by to - from once
                                // all doses are loaded.
                                overlay.Settings.XAxesSpan = avg.Mean.Length * Tick;
                                overlay.Traces.AddTrace(traceIndex);
                                overlay.Traces.SetTraceConversionFactor(traceIndex, ConversionFactor);
                                overlay.Traces.SetTraceLabel(traceIndex, dose.Dose);

                                overlay.AddData(traceIndex, avg.PreInterval, avg.Mean);

                                Branelor.CardioTools.QTIntervalAve pQTIntervalAve = ((ResultsChannelCardio)dose.Wells[wellID].DefaultSegment.Channels[channel]).GetSelectedQTInterval();

                                // A T marker is drawn only when a QT interval is selected and the
                                // channel has AnalyzeQT set; the shape shows whether it was
                                // adjusted by hand (triangle) or not (diagonal).
                                if ((pQTIntervalAve != null) && ((ResultsChannelCardio)dose.Wells[wellID].DefaultSegment.Channels[channel]).AnalyzeQT)
                                {
                                    overlay.Markers.AddNewMarkerEntity(traceIndex, new List<int>() { traceIndex });
                                    overlay.Markers.SetMarkerEntityColor(traceIndex, Color.Chartreuse);

                                    if (pQTIntervalAve.ManuallyChanged)
                                    {
                                        overlay.Markers.SetMarkerEntityPointer(traceIndex, MarkerTool.enPointerStyle.TriangleUp, new Size(5, 5));
                                    }
                                    else
                                    {
                                        overlay.Markers.SetMarkerEntityPointer(traceIndex, MarkerTool.enPointerStyle.Diagonal, new Size(5, 5));
                                    }

                                    overlay.Markers.SetMarkerEntityPosition(traceIndex, MarkerTool.enMarkerPos.Top);
                                    overlay.Markers.SetVisibilityInLegend(traceIndex, false);

                                    // Rescales the T amplitude from the QT interval's exponent to
                                    // the section's SignalExponent; e.g. exponents -9 and -6 give
                                    // 10^-3, so 5000 becomes 5, and the cast to long truncates any
                                    // fraction.
                                    double scale = System.Math.Pow(10, pQTIntervalAve.SignalExponent - SignalExponent);
                                    overlay.Markers.AddMarker(traceIndex, pQTIntervalAve.TTimeStamp, (long)(pQTIntervalAve.TAmplitude * scale), visible: true);
                                }
                            }

                            // Next trace index
                            ++traceIndex;
                        }
                    }

                    // Set interval
                    overlay.SetXAxisMinimum(from);
                    // Fixes the view to the requested window whatever the length of the loaded
                    // averages, then fits Y to the signal.
                    overlay.Settings.XAxesSpan = to - from;
                    overlay.Zoom.YAdjustSignal();

                    overlay.Settings.SignalUnit = new Unit(enUnit.Volt, SignalExponent);
                    overlay.Refresh();
                    overlay.Width = overlayWidth;
                    overlay.Height = overlayHeight;
                    System.Drawing.Image plotImage = CreateImageFromFastLine(overlay);
                    Image img = iTextSharp.text.Image.GetInstance(plotImage, iTextSharp.text.BaseColor.White);
                    plotImage.Dispose();

                    return img;
                }
            }

            return null;
        }

        /// <summary>
        /// Typed delegates are needed because Control.Invoke takes a Delegate, and a lambda can
        /// only be passed once it has a concrete delegate type.
        /// </summary>
        private delegate FastLine DelegateCreateFastLine();

        private delegate System.Drawing.Image DelegateCreateImageFromFastLine();

    }
}
