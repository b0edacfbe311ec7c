/*
 * Writes Analyzer analysis results for one compound as export rows: per-beat heartbeat rows,
 * per-spike rows, CiPA summary rows, min/max summary rows, averaged min/max traces and PSTH bins.
 * The base class ResultsExporter drives the export and calls these overrides with a dose, well,
 * segment and channel; each override writes rows through ExportEngine and returns an OK
 * ResultTuple when there is nothing to write. Every row starts with the same descriptive cells,
 * built by GetSegmentInfoLine or GetChannelInfoLine, which find the experiment that owns a well by
 * searching the shared settings collection. GenerateWellBaseHeader and GetSegmentInfoLine apply
 * the same triggered-analysis check, so header and data columns stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Used exporter for Analyzer results.
    /// </summary>
    public class AnalyzerResultsExporter : ResultsExporter
    {
        /// <summary>
        /// Experiment settings keyed by experiment; every well lookup in this class searches these
        /// entries for the one whose Wells contains the well.
        /// </summary>
        private readonly AnalyzerSettingsCollection settings;

        /// <summary>
        /// Creates a <see cref="AnalyzerResultsExporter"/> instance for compound results
        /// and the Analyzer settings for the mapping of wells and doses to individual
        /// file names.
        /// </summary>
        ///
        /// <param name="results">Results of a compound.</param>
        /// <param name="settings">Analyzer settings.</param>
        public AnalyzerResultsExporter(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            // Builds a fresh Results holding only this compound: AddCompound creates the entry,
            // and the next line replaces it with the supplied instance so the exported data is the
            // caller's own results object.
            this.settings = settings;
            Results = new Results.Results();
            Results.AddCompound(results.CompoundID, results.SignalExponent);
            Results.Compounds[results.CompoundID] = results;
        }

        protected override void GenerateWellBaseHeader(bool onlyWellHeader = true, bool segmentHeader = true)
        {
            // StartHeader is skipped when a caller has already opened the header and only wants
            // these columns appended.
            if (onlyWellHeader)
            {
                ExportEngine.StartHeader();
            }
            // These seven columns match the first seven cells GetSegmentInfoLine produces, in the
            // same order.
            ExportEngine.AddHeaderCell("Well ID");
            ExportEngine.AddHeaderCell("Well Label");
            ExportEngine.AddHeaderCell("Compound ID");
            ExportEngine.AddHeaderCell("Compound Name");
            ExportEngine.AddHeaderCell("Experiment");
            ExportEngine.AddHeaderCell("Dose [pM]");
            ExportEngine.AddHeaderCell("Dose Label");
            // With triggered analysis disabled there are no trigger segments, so the trigger columns
            // are omitted. GetSegmentInfoLine applies the same rule to its data cells.
            if (settings.GetTriggeredAnalysis() != enAnalysisTriggerSource.Disabled && segmentHeader)
            {
                ExportEngine.AddHeaderCell("Trigger ID");
                ExportEngine.AddHeaderCell("Trigger Time [µs]");
                ExportEngine.AddHeaderCell("Trigger Label");
            }
        }

        /// <summary>
        /// Prepends the channel number and its electrode label to the segment cells, so channel
        /// rows carry two more leading cells than segment rows.
        /// </summary>
        protected override List<string> GetChannelInfoLine(ResultsDose dose, WellIdentifier well, int segment, int channel, bool useSegment = true)
        {
            // First throws InvalidOperationException if no experiment lists the well, so the well
            // must belong to one of the settings entries.
            var experiment = settings.First(x => x.Value.Wells.Contains(well)).Key;
            var infolist = new List<string>
            {
                channel.ToString(),
                settings[experiment].Plate.GetElectrode(channel).Label
            };
            infolist.AddRange(GetSegmentInfoLine(dose, well, segment, useSegment));
            return infolist;
        }

        protected override List<string> GetSegmentInfoLine(ResultsDose dose, WellIdentifier well, int segment, bool useSegment = true)
        {
            // Picks the first experiment whose wells include this well; when several experiments
            // share a well, the earliest entry in the collection wins.
            var experiment = settings.First(x => x.Value.Wells.Contains(well)).Key;
            // Only the experiment's first compound is reported, whatever the dose's own compound
            // is.
            var compound = settings[experiment].ExperimentSettings.Compounds.First();
            var infolist = new List<string>();
            infolist.Add(well.ID.ToString());
            infolist.Add(settings[experiment].Plate.Wells[well.ID].Label);
            infolist.Add(compound.CompoundID);
            infolist.Add(compound.CompoundName);
            infolist.Add(settings[experiment].FileNameInfos.ExperimentName);
            // Control and wash-out doses have no concentration, so the numeric dose cell is "0"
            // and the label cell holds the label text itself.
            if (dose.Dose == DilutionSeries.ControlLabel || dose.Dose == DilutionSeries.WashOutLabel)
            {
                infolist.Add("0");
                infolist.Add(dose.Dose);
            }
            else
            {
                // A label that fails to parse leaves the numeric dose cell empty but still writes
                // the label cell, so the column count does not change.
                var resultDose = Branelor.Tools.Convert.TryConvertDose(dose.Dose, out var d);
                infolist.Add(resultDose.IsOK() ? d.ToString() : string.Empty);
                // Quotes are doubled for CSV quoting, e.g. a label 1"2 becomes 1""2.
                infolist.Add(dose.Dose.Replace("\"", "\"\""));
            }
            // useSegment false (as the PSTH export passes) drops the three trigger cells even when
            // triggered analysis is on, matching a header built with segmentHeader false.
            if (settings.GetTriggeredAnalysis() != enAnalysisTriggerSource.Disabled && useSegment)
            {
                infolist.Add(segment.ToString());
                // Indexes the segment directly, so the caller must pass a segment that exists for
                // this well in this dose.
                infolist.Add(dose.Wells[well].Segments[segment].TriggerTime.ToString());
                infolist.Add(settings[experiment].GetTriggeredAnalysisLabel());
            }
            return infolist;
        }

        protected override void GenerateHeartbeat2DHeader()
        {
            // ExportConfig must be a Heartbeat2DExportConfiguration here; any other type makes the
            // cast throw InvalidCastException.
            var header = (Heartbeat2DExportConfiguration)ExportConfig;

            GenerateWellBaseHeader();

            ExportEngine.AddHeaderCell("Heartbeat Timestamp [µs]");
            if (header.ConductionVelocity)
            {
                ExportEngine.AddHeaderCell("Conduction Velocity [cm/s]");
            }

            if (header.NumberOfActiveElectrodes)
            {
                ExportEngine.AddHeaderCell("Active Electrodes");
            }

            if (header.ElectrodeLatencies)
            {
                // Latency columns come from the recording electrodes of the first well of each
                // experiment's plate, with duplicates across experiments removed by Distinct.
                foreach (var electrode in settings.Values.SelectMany(x => x.Plate.Wells.Values.First().RecordingElectrodes).Distinct())
                {
                    ExportEngine.AddHeaderCell("El." + electrode.Label + " Latency [µs]");
                }
            }
        }

        /// <summary>
        /// Writes one row per Na peak of the segment: the segment cells, the peak timestamp, then
        /// the optional velocity, active-electrode count and per-electrode latency cells.
        /// </summary>
        protected override ResultTuple ExportHeartbeat2DResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Fine if the beat is not existing
            if(!dose.Wells.ContainsKey(well) || !dose.Wells[well].Segments.ContainsKey(segment))
            {
                return ResultTuple.CreateOkTuple();
            }
            var header = (Heartbeat2DExportConfiguration)ExportConfig;
            // The segment must be a ResultsSegmentCardio; the cast throws for any other segment
            // type.
            var naPeaks = ((ResultsSegmentCardio)dose.Wells[well].Segments[segment]).GetNaPeak2Ds();
            // The info cells are built once and reused for every peak row of this segment.
            var segmentInfo = GetSegmentInfoLine(dose, well, segment);

            foreach (var peak in naPeaks)
            {
                var errorResult = ExportEngine.StartNewResultRow();
                // A failed row start stops the export and passes the engine's error up unchanged;
                // rows already finished stay written.
                if(!errorResult.IsOK())
                {
                    return errorResult;
                }
                foreach(var info in segmentInfo)
                {
                    ExportEngine.AddContentCell(info);
                }

                ExportEngine.AddContentCell(peak.TimeStamp);
                if (header.ConductionVelocity)
                {
                    ExportEngine.AddContentCell(peak.ConductionVelocityInCmPerSec);
                }

                if (header.NumberOfActiveElectrodes)
                {
                    // The active-electrode count is the number of latency entries stored for this
                    // peak.
                    ExportEngine.AddContentCell(peak.Peak2D.Latencies.Count);
                }
                if (header.ElectrodeLatencies)
                {
                    var wellSettings = settings.First(x => x.Value.Wells.Contains(well)).Value;
                    // Data cells follow this well's own recording electrodes, so they line up with
                    // the header only when these match, in count and order, the distinct
                    // electrodes the header listed.
                    foreach (var electrode in wellSettings.Plate.Wells[well.ID].RecordingElectrodes)
                    {
                        var channelId = electrode.ChannelID;
                        // A missing or negative latency gives an empty cell, e.g. latencies {3:
                        // 120, 5: -1} write 120 for channel 3 and empty cells for channel 5 and
                        // any other electrode.
                        if (peak.Peak2D.Latencies.ContainsKey(channelId) && peak.Peak2D.Latencies[channelId] >= 0)
                        {
                            ExportEngine.AddContentCell(peak.Peak2D.Latencies[channelId]);
                        }
                        else
                        {
                            ExportEngine.AddContentCell(string.Empty);
                        }
                    }
                }
                ExportEngine.FinishResultRow();
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes one row per spike of the channel, with amplitude cells taken from spike cutouts
        /// when they exist and from bare timestamps otherwise.
        /// </summary>
        protected override ResultTuple ExportSpikeChannelResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // A dose, well, segment or channel with no results is not an error; nothing is written
            // and OK is returned.
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Segments.ContainsKey(segment) || !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }
            var header = (SpikeExportConfiguration)ExportConfig;
            var spikeTimeStamps = ((ResultsChannelNeuro)(dose.Wells[well].Segments[segment].Channels[channel])).GetSpikeTimeStamps();
            var spikeCutouts = ((ResultsChannelNeuro)(dose.Wells[well].Segments[segment].Channels[channel])).GetSpikeCutouts();
            var infolist = GetChannelInfoLine(dose, well, segment, channel);
            // Without cutouts there are no amplitudes, so the amplitude columns get empty cells to
            // keep each row as wide as the header.
            if(spikeCutouts == null || spikeCutouts.Count == 0)
            {
                foreach (var timestamp in spikeTimeStamps)
                {
                    var errorResult = ExportEngine.StartNewResultRow();
                    if (!errorResult.IsOK())
                    {
                        return errorResult;
                    }
                    foreach (var info in infolist)
                    {
                        ExportEngine.AddContentCell(info);
                    }

                    if (header.TimeStamps)
                    {
                        ExportEngine.AddContentCell(timestamp);
                    }
                    if(header.Maximum)
                    {
                        ExportEngine.AddContentCell(string.Empty);
                    }
                    if(header.Minimum)
                    {
                        ExportEngine.AddContentCell(string.Empty);
                    }
                    if(header.PeakToPeak)
                    {
                        ExportEngine.AddContentCell(string.Empty);
                    }
                    ExportEngine.FinishResultRow();
                }
            }
            else
            {
                // The conversion factor of the well's data source scales raw cutout values into
                // the exported amplitude.
                var conversionFactor = settings.GetSettingsForWell(well).DataSourceSettings.ConversionFactor;
                foreach (var spike in spikeCutouts)
                {
                    var errorResult = ExportEngine.StartNewResultRow();
                    if (!errorResult.IsOK())
                    {
                        return errorResult;
                    }
                    foreach (var info in infolist)
                    {
                        ExportEngine.AddContentCell(info);
                    }

                    if (header.TimeStamps)
                    {
                        ExportEngine.AddContentCell(spike.Timestamp);
                    }

                    {
                        // Max and min are taken over the whole cutout; e.g. max 50, min -30 and
                        // factor 2 give 100, -60 and a peak-to-peak of 160. Max and Min throw on
                        // an empty cutout.
                        var maxVal = spike.Cutout.Max() * conversionFactor;
                        var minVal = spike.Cutout.Min() * conversionFactor;
                        if (header.Maximum)
                        {
                            ExportEngine.AddContentCell(maxVal);
                        }
                        if (header.Minimum)
                        {
                            ExportEngine.AddContentCell(minVal);
                        }
                        if (header.PeakToPeak)
                        {
                            ExportEngine.AddContentCell(maxVal - minVal);
                        }
                    }
                    ExportEngine.FinishResultRow();
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes one summary row for a cardio channel with cells in a fixed order; every cell is
        /// written even when its value is missing, using an empty string, so columns never shift.
        /// </summary>
        protected override ResultTuple ExportCipaResults(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Segments.ContainsKey(segment) || !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }
            var header = (CipaExportConfiguration)ExportConfig;
            // ResultsChannelCardio contains all required information  as it is already cardio specific
            var result = (ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel];
            var analyzerSettings = settings.GetSettingsForWell(well);
            var instrumentWellLabel = analyzerSettings.Plate.Wells[well.ID].Label;
            // Like GetSegmentInfoLine, only the experiment's first compound is used.
            var cmp = analyzerSettings.ExperimentSettings.Compounds[0];
            var errorresult = ExportEngine.StartNewResultRow();
            if (!errorresult.IsOK())
            {
                return errorresult;
            }
            // beat_origin_id
            ExportEngine.AddContentCell(System.IO.Path.GetFileName(analyzerSettings.FileNameInfos.GetRawDataFileName(dose.Dose)));
            // orig_compoundnr
            ExportEngine.AddContentCell(string.Empty);
            // cellname
            ExportEngine.AddContentCell(analyzerSettings.LabBook.CellLineName);
            // celltype e.g. BRANELOR
            ExportEngine.AddContentCell("BRANELOR");
            // beat_origin_plug_id
            ExportEngine.AddContentCell(string.Empty);
            // source_wellnr
            ExportEngine.AddContentCell(instrumentWellLabel[0].ToString());
            // source_column
            ExportEngine.AddContentCell(instrumentWellLabel.Substring(1));
            // compoundnr_ID
            if (cmp.InternalCompoundID == -1)
            {
                // An internal compound ID of -1 writes an empty ID cell followed by "UNT" as the
                // compound number.
                ExportEngine.AddContentCell(string.Empty);
                // compoundnr
                ExportEngine.AddContentCell("UNT");
            }
            else
            {
                // This cell holds the dose's position in the compound's dilution series, the same
                // value as the dose cell that follows.
                ExportEngine.AddContentCell(cmp.DilutionSeries.IndexOf(dose.Dose));
                // compoundnr
                ExportEngine.AddContentCell(cmp.CompoundID);
            }
            // dose [conc number start]
            ExportEngine.AddContentCell(cmp.DilutionSeries.IndexOf(dose.Dose));
            var rrIntervals = result.GetRRIntervals();
            // Average_bl
            if (rrIntervals.Count > 0)
            {
                // The mean RR interval is scaled by 0.001, e.g. intervals 800 and 1200 average
                // 1000 and give 1.
                ExportEngine.AddContentCell(rrIntervals.Average() * 0.001);
            }
            else
            {
                ExportEngine.AddContentCell(string.Empty);
            }
            // STV
            if (rrIntervals.Count > 1)
            {
                // Needs at least two intervals; the cell holds the CV property of a Statistic fed
                // with every RR interval.
                var stv = new Statistic();
                foreach (var interval in rrIntervals)
                {
                    stv.Add(interval);
                }
                ExportEngine.AddContentCell(stv.CV);
            }
            else
            {
                ExportEngine.AddContentCell(string.Empty);
            }
            var selectedQt = result.GetSelectedQTInterval();
            // time stamp of selected beat
            if (selectedQt != null && result.AnalyzeQT)
            {
                // Written only when a QT interval was selected and QT analysis is on; the T
                // timestamp is scaled by 0.001.
                ExportEngine.AddContentCell(selectedQt.TTimeStamp * 0.001);
            }
            else
            {
                ExportEngine.AddContentCell(string.Empty);
            }
            var naPeaks = result.GetNaPeaks();
            if (naPeaks.Count > 0)
            {
                // Mean peak-to-peak amplitude of all Na peaks, scaled by 1e-9.
                ExportEngine.AddContentCell(naPeaks.Average(p => p.AmplitudePeakToPeak) * 1e-9);
            }
            else
            {
                ExportEngine.AddContentCell(string.Empty);
            }
            // STV_na
            ExportEngine.AddContentCell("0");
            // Number of Na peaks found in this channel, written even when it is zero.
            ExportEngine.AddContentCell(naPeaks.Count);
            // recordedPeriodStart
            ExportEngine.AddContentCell(dose.Wells[well].Segments[segment].TimeRange.From * 1e-6);
            // recordedPeriodEnd
            ExportEngine.AddContentCell(dose.Wells[well].Segments[segment].TimeRange.To * 1e-6);
            // electrode id
            ExportEngine.AddContentCell(analyzerSettings.Plate.GetElectrode(channel).Label);
            // Trailing empty cell closes the fixed column layout of the row.
            ExportEngine.AddContentCell(string.Empty);
            ExportEngine.FinishResultRow();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the min max results as a result row.
        /// </summary>
        ///
        /// <param name="dose">Dose results containing the well.</param>
        /// <param name="well">Well to be exported.</param>
        /// <param name="segment">Segment to be exported.</param>
        /// <param name="channel">Unused argument.</param>
        /// <returns>Returns a <see cref="ResultTuple"/> instance indicating if the export was successful.</returns>
        protected override ResultTuple ExportMinMaxResults(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Reads per-well min/max settings through the well's experiment; a well without its
            // own algorithm entry is still exported.
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Segments.ContainsKey(segment))
            {
                // Fine if the beat is not existing
                return ResultTuple.CreateOkTuple();
            }
            var minMaxSettings = ((CardioSettings)settings.GetSettingsForWell(well).ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
            if (minMaxSettings.Contains(well) && !minMaxSettings.AlgorithmSettings[well].Enabled)
            {
                // Algorithm not enabled
                return ResultTuple.CreateOkTuple();
            }
            // Extrema and Average may each be null; every configured column then gets an empty
            // cell so the row keeps its width.
            var headerConfig = (MinMaxAggregatedExportConfiguration)ExportConfig;
            (MinMax Extrema, Average Average) minMaxResults = ((ResultsSegmentCardio)dose.Wells[well].Segments[segment]).GetMinMax();
            var segmentInfo = GetSegmentInfoLine(dose, well, segment);
            var errorResult = ExportEngine.StartNewResultRow();
            if (!errorResult.IsOK())
            {
                return errorResult;
            }
            foreach (var info in segmentInfo)
            {
                ExportEngine.AddContentCell(info);
            }
            if (headerConfig.Min)
            {
                if (minMaxResults.Extrema != null)
                {
                    // ConvertAmplitude is given the amplitude and -12 for each of Min, Max and
                    // Difference, so all three share one conversion.
                    var min = ConvertAmplitude(minMaxResults.Extrema.Min, -12);
                    ExportEngine.AddContentCell(min);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            if (headerConfig.MinTimestamp)
            {
                if (minMaxResults.Extrema != null)
                {
                    ExportEngine.AddContentCell(minMaxResults.Extrema.MinTimeStamp);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            if (headerConfig.Max)
            {
                if (minMaxResults.Extrema != null)
                {
                    var max = ConvertAmplitude(minMaxResults.Extrema.Max, -12);
                    ExportEngine.AddContentCell(max);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            if (headerConfig.MaxTimestamp)
            {
                if (minMaxResults.Extrema != null)
                {
                    ExportEngine.AddContentCell(minMaxResults.Extrema.MaxTimeStamp);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            if (headerConfig.Difference)
            {
                if (minMaxResults.Extrema != null)
                {
                    var diff = ConvertAmplitude(minMaxResults.Extrema.Difference, -12);
                    ExportEngine.AddContentCell(diff);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            if (headerConfig.Samples)
            {
                if (minMaxResults.Average != null)
                {
                    ExportEngine.AddContentCell(minMaxResults.Average.Samples);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }
            // The manually-changed flag is written on every row, independent of the export
            // configuration.
            if (minMaxResults.Extrema != null)
            {
                ExportEngine.AddContentCell(minMaxResults.Extrema.ManuallyChanged);
            }
            else
            {
                ExportEngine.AddContentCell(string.Empty);
            }
            ExportEngine.FinishResultRow();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the averaged min/max traces.
        /// </summary>
        ///
        /// <param name="exportedChannels">
        /// List of channels with doses/segments to be exported.
        /// </param>
        protected override void ExportMinMaxTrace(Dictionary<WellIdentifier, List<int>> exportedChannels)
        {
            // Each list is one header row; its first entry is the row label and each later entry
            // matches one data column, so all nine lists must grow in step.
            var wellHeader = new List<string> { "Segment ID" };
            var wellIDInfo = new List<string> { "Well ID" };
            var wellLabelInfo = new List<string> { "Well Label" };
            var compoundIDInfo = new List<string> { "Compound ID" };
            var compoundNameInfo = new List<string> { "Compound Name" };
            var experimentInfo = new List<string> { "Experiment" };
            var doseInfo = new List<string> { "Dose [pM]" };
            var doseLabelInfo = new List<string> { "Dose Label" };
            var traceHeader = new List<string> { "Traces" };

            // One entry per trace column, holding what the sample loop needs: start offset, sample
            // spacing, whether a timestamp column precedes it, scale factor and the averaged
            // trace.
            var timestampInfo = new List<(long sampleShift, long tick, bool firstCompoundColumn, long conversionFactor, Average average)>();

            // Walks compound, experiment, well, dose and segment in that order; each enabled well
            // adds one timestamp column and then one column per dose segment, and this order fixes
            // the column order.
            foreach (var cmp in Results.Compounds.Values)
            {
                foreach (var exp in settings.Keys)
                {
                    var cmpInfo = settings[exp].ExperimentSettings.Compounds.First();
                    foreach (var well in settings[exp].Wells)
                    {
                        // Only export channels that contain information
                        if (exportedChannels.ContainsKey(well))
                        {
                            var minMaxSettings = ((CardioSettings)settings[exp].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
                            // Indexes AlgorithmSettings directly, so every exported well must have
                            // an entry here, unlike ExportMinMaxResults which checks Contains
                            // first.
                            var algorithmSettings = minMaxSettings.AlgorithmSettings[well];
                            if (!algorithmSettings.Enabled)
                            {
                                continue;
                            }
                            // Placeholder cells above the well's timestamp column; only the trace
                            // header row names it.
                            wellHeader.Add(string.Empty);
                            wellIDInfo.Add(well.ID.ToString());
                            wellLabelInfo.Add(settings[exp].Plate.Wells[well.ID].Label);
                            compoundIDInfo.Add(cmpInfo.CompoundID);
                            compoundNameInfo.Add(cmpInfo.CompoundName);
                            experimentInfo.Add(settings[exp].FileNameInfos.ExperimentName);
                            doseInfo.Add(string.Empty);
                            doseLabelInfo.Add(string.Empty);
                            traceHeader.Add("Timestamp [µs]");
                            // Marks the first segment column of the well, which is the one that
                            // writes the shared timestamp cell before its voltage.
                            var firstCompoundColumn = true;
                            foreach (var dose in cmp.Doses.Where(x => x.Value.Wells.ContainsKey(well)))
                            {
                                foreach (var segment in dose.Value.Wells[well].Segments)
                                {
                                    wellHeader.Add(segment.Key.ToString());
                                    wellIDInfo.Add(well.ID.ToString());
                                    wellLabelInfo.Add(settings[exp].Plate.Wells[well.ID].Label);
                                    compoundIDInfo.Add(cmpInfo.CompoundID);
                                    compoundNameInfo.Add(cmpInfo.CompoundName);
                                    experimentInfo.Add(settings[exp].FileNameInfos.ExperimentName);
                                    if (dose.Value.Dose == DilutionSeries.ControlLabel || dose.Value.Dose == DilutionSeries.WashOutLabel)
                                    {
                                        doseInfo.Add("0");
                                        doseLabelInfo.Add(dose.Value.Dose);
                                    }
                                    else
                                    {
                                        var resultDose = Branelor.Tools.Convert.TryConvertDose(dose.Value.Dose, out var d);
                                        doseInfo.Add(resultDose.IsOK() ? d.ToString() : string.Empty);
                                        doseLabelInfo.Add(dose.Value.Dose);
                                    }
                                    // Column title carries the dose label and the unit reported by
                                    // VoltageUnit.
                                    traceHeader.Add("Voltage Dose " + dose.Value.Dose + " [" + VoltageUnit + "]");
                                    // Getting timestamp info, some recordings only run till the first stimulus,
                                    // so not every column has the same amount of samples
                                    var segResult = ((ResultsSegmentCardio)segment.Value).GetMinMax();
                                    // The pre-trigger interval is negated so timestamps start
                                    // before the trigger, e.g. 1000 pre-trigger and tick 100 put
                                    // sample 3 at -1000 + 300 = -700.
                                    timestampInfo.Add((-algorithmSettings.PreTriggerInterval,
                                        algorithmSettings.Tick,
                                        firstCompoundColumn,
                                        settings[exp].DataSourceSettings.ConversionFactor,
                                        segResult.Item2));
                                    // Later segments of the same well reuse that first timestamp
                                    // column and add only voltages.
                                    firstCompoundColumn = false;
                                }
                            }
                        }
                    }
                }
            }

            // The header is opened once and all nine descriptive rows are written through
            // WriteAsRow as plain rows.
            ExportEngine.StartHeader();
            WriteAsRow(wellHeader);
            WriteAsRow(wellIDInfo);
            WriteAsRow(wellLabelInfo);
            WriteAsRow(compoundIDInfo);
            WriteAsRow(compoundNameInfo);
            WriteAsRow(experimentInfo);
            WriteAsRow(doseInfo);
            WriteAsRow(doseLabelInfo);
            WriteAsRow(traceHeader);
            // Write one row per sample as CSV
            var sampleIndex = 0;
            var completed = false;
            // Each pass writes one sample row across every column; the loop ends after a pass in
            // which no trace has a sample at the current index, and that last pass still writes
            // its row of empty cells.
            while (!completed)
            {
                completed = true;
                ExportEngine.StartNewResultRow();
                // Leading empty cell fills the label column that the header rows use for their row
                // names.
                ExportEngine.AddContentCell(string.Empty);
                foreach (var timestampValues in timestampInfo)
                {
                    // A null average or a trace shorter than the index writes empty cells, so
                    // traces of different length still fill their columns in every row.
                    if(timestampValues.average != null && sampleIndex < timestampValues.average.Mean.Length)
                    {
                        if(timestampValues.firstCompoundColumn)
                        {
                            ExportEngine.AddContentCell(timestampValues.sampleShift + sampleIndex * timestampValues.tick);
                        }
                        // Mean samples are scaled by the experiment's data source conversion
                        // factor.
                        ExportEngine.AddContentCell(timestampValues.average.Mean[sampleIndex] * timestampValues.conversionFactor);
                        completed = false;
                    }
                    else
                    {
                        // Timestamp info has empty space as filler in CSV rows
                        if (timestampValues.firstCompoundColumn)
                        {
                            ExportEngine.AddContentCell(string.Empty);
                        }
                        ExportEngine.AddContentCell(string.Empty);
                    }
                }
                ExportEngine.FinishResultRow();
                sampleIndex++;
            }
        }

        /// <summary>
        /// Writes one row per PSTH bin of the channel; the PSTH is read at well level, so the
        /// segment argument affects only the info cells.
        /// </summary>
        protected override ResultTuple ExportPSTHResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Checks the well's channel list rather than a segment, since the PSTH belongs to the
            // well.
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Channels.Contains(channel))
            {
                return ResultTuple.CreateOkTuple();
            }
            var header = (PSTHExportConfiguration)ExportConfig;
            // The well result must be a ResultsWellNeuro; a null PSTH means nothing was computed
            // and nothing is written.
            var psthResult = ((ResultsWellNeuro)dose.Wells[well]).GetPSTH(channel);
            if (psthResult == null)
            {
                return ResultTuple.CreateOkTuple();
            }
            var bins = psthResult.GetBins();
            // useSegment false leaves out the trigger cells, as the PSTH is not tied to one
            // trigger segment.
            var infolist = GetChannelInfoLine(dose, well, segment, channel, false);
            foreach (var bin in bins)
            {
                var errorResult = ExportEngine.StartNewResultRow();
                if (!errorResult.IsOK())
                {
                    return errorResult;
                }
                foreach (var info in infolist)
                {
                    ExportEngine.AddContentCell(info);
                }

                // Bin index, bounds and width are always written; the following counts depend on
                // the export configuration.
                ExportEngine.AddContentCell(bin.BinIndex);
                ExportEngine.AddContentCell(bin.LowerBound);
                ExportEngine.AddContentCell(bin.UpperBound);
                ExportEngine.AddContentCell(bin.Width);
                if(header.TraceCount)
                {
                    ExportEngine.AddContentCell(bin.TriggerCount);
                }
                if(header.TotalSpikeCount)
                {
                    ExportEngine.AddContentCell(bin.Count);
                }
                if(header.MeanSpikeCount)
                {
                    ExportEngine.AddContentCell(bin.MeanSpikeCount);
                }
                if(header.SpikesPerSecond)
                {
                    ExportEngine.AddContentCell(bin.SpikesPerSecond);
                }
                ExportEngine.FinishResultRow();
            }
            return ResultTuple.CreateOkTuple();
        }

        #region Helpers

        /// <summary>
        /// Writes the list as one row, one cell per entry in list order, including its leading
        /// label.
        /// </summary>
        private void WriteAsRow(List<string> entries)
        {
            ExportEngine.StartNewResultRow();
            foreach (var entry in entries)
            {
                ExportEngine.AddContentCell(entry);
            }
            ExportEngine.FinishResultRow();
        }

        #endregion
    }
}
