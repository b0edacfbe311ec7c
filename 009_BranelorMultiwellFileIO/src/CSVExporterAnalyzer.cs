/*
 * Writes one compound's analyzer results to CSV in five layouts: per-heartbeat 2D rows, per-spike
 * rows, CiPA template rows, aggregated min/max rows, and a column-oriented min/max trace table.
 * The constructor puts the given compound into a fresh Results container, and the CSVExporter
 * overrides read it together with ExportConfig and Writer from the base class. Most rows begin
 * with well metadata from GetWellInfoLine, or GetChannelInfoLine for per-channel rows. Both find a
 * well's experiment as the first settings entry whose Wells contain it. Optional columns are
 * appended in the same order in headers and rows, so the two stay aligned.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    public class CSVExporterAnalyzer : CSVExporter
    {
        /// <summary>
        /// Keyed by experiment. Each value lists its wells, so a well's settings are found by
        /// searching the values rather than by key.
        /// </summary>
        private readonly AnalyzerSettingsCollection settings;


        /// <summary>
        /// AddCompound registers the compound's ID and exponent, and the next line replaces that
        /// entry with the caller's object, so exports read the passed results directly.
        /// </summary>
        public CSVExporterAnalyzer(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            this.settings = settings;
            Results = new Results.Results();
            Results.AddCompound(results.CompoundID, results.SignalExponent);
            Results.Compounds[results.CompoundID] = results;
        }


        /// <summary>
        /// The seven columns match, in order, the seven fields GetWellInfoLine emits; adding a
        /// field to one needs the same change in the other.
        /// </summary>
        protected override string Generate2DBaseHeader()
        {
            string header = "\"Well ID\"";
            header += ",\"Well Label\"";
            header += ",\"Compound ID\"";
            header += ",\"Compound Name\"";
            header += ",\"Experiment\"";
            header += ",\"Dose [pM]\"";
            header += ",\"Dose Label\"";

            return header;
        }


        protected override string GetChannelInfoLine(ResultsDose dose, WellIdentifier well, int channel)
        {
            // First throws InvalidOperationException when no experiment lists the well.
            KeyValuePair<ExperimentIdentifier, AnalyzerSettings> experimentId = settings.First(x => x.Value.Wells.Contains(well));
            return channel + "," + settings[experimentId.Key].Plate.GetElectrode(channel).Label + "," + GetWellInfoLine(dose, well);
        }


        /// <summary>
        /// The compound columns come from the first compound in the experiment settings, not from
        /// the dose. Control and washout doses give dose 0 plus their label. Other labels give the
        /// converted picomolar value, or an empty field when conversion fails, followed by the
        /// quoted label.
        /// </summary>
        protected override string GetWellInfoLine(ResultsDose dose, WellIdentifier well)
        {
            ExperimentIdentifier experimentId = settings.First(x => x.Value.Wells.Contains(well)).Key;
            Compound compound = settings[experimentId].ExperimentSettings.Compounds.First();

            string line = well.ID + ",";
            line += settings[experimentId].Plate.Wells[well.ID].Label + ",";
            line += "\"" + compound.CompoundID + "\",";
            line += "\"" + compound.CompoundName + "\",";
            line += "\"" + settings[experimentId].ExperimentName + "\",";

            if (dose.Dose == DilutionSeries.ControlLabel || dose.Dose == DilutionSeries.WashOutLabel)
            {
                line += 0 + ",";
                line += "\"" + dose.Dose + "\"";
            }
            else
            {
                // When conversion fails nothing is appended, but the comma below still is, so the
                // row keeps its column count.
                if (Branelor.Tools.Convert.TryConvertDose(dose.Dose, out long doseInPm).IsOK())
                {
                    line += doseInPm;
                }

                line += ",";
                // Embedded quotes are doubled, as CSV quoting requires.
                line += "\"" + dose.Dose.Replace("\"", "\"\"") + "\"";
            }

            return line;
        }


        /// <summary>
        /// Optional columns follow the same flag order that ExportHeartbeat2DResult uses when it
        /// writes values.
        /// </summary>
        protected override string GenerateHeartbeat2DHeader()
        {
            Heartbeat2DExportConfiguration config = (Heartbeat2DExportConfiguration)ExportConfig;

            string header = Generate2DBaseHeader();
            header += ",\"Heartbeat Timestamp [µs]\"";

            if (config.ConductionVelocity)
            {
                header += ",\"Conduction Velocity [cm/s]\"";
            }

            if (config.NumberOfActiveElectrodes)
            {
                header += ",\"Active Electrodes\"";
            }

            if (config.ElectrodeLatencies)
            {
                // Latency columns come from the first well of each experiment's plate, with
                // duplicates removed. Rows use the exported well's own recording electrodes, so
                // the columns match only when each well lists the same electrodes in the same
                // order.
                IEnumerable<InfoElectrode> recordingElectrodes = settings.Values.SelectMany(x => x.Plate.Wells.Values.First().RecordingElectrodes).Distinct();

                foreach(InfoElectrode recordingElectrode in recordingElectrodes)
                {
                    header += ",\"El." + recordingElectrode.Label + " Latency [µs]\"";
                }
            }

            return header;
        }


        protected override void ExportHeartbeat2DResult(ResultsDose dose, WellIdentifier well, int channel)
        {
            // Wells without results for this dose produce no rows.
            if (!dose.Wells.ContainsKey(well))
            {
                return;
            }

            Heartbeat2DExportConfiguration config = (Heartbeat2DExportConfiguration)ExportConfig;
            // Each Na peak becomes one output row.
            List<NaPeak2DWithVelocity> naPeaks = ((ResultsWellCardio)dose.Wells[well]).GetNaPeak2Ds();
            string baseLine = GetWellInfoLine(dose, well);

            foreach (NaPeak2DWithVelocity naPeak in naPeaks)
            {
                string outputLine = baseLine;
                outputLine += ",";
                outputLine += naPeak.TimeStamp;

                if (config.ConductionVelocity)
                {
                    outputLine += ",";
                    outputLine += DoubleToString(naPeak.ConductionVelocityInCmPerSec, 3);
                }

                if (config.NumberOfActiveElectrodes)
                {
                    outputLine += ",";
                    outputLine += naPeak.Peak2D.Latencies.Count;
                }

                if (config.ElectrodeLatencies)
                {
                    // The cast to MultiwellSettings throws if the well's settings are of another
                    // AnalyzerSettings type.
                    IEnumerable<InfoElectrode> recordingElectrodes = ((MultiwellSettings)settings.First(x => x.Value.Wells.Contains(well)).Value).Plate.Wells[well.ID].RecordingElectrodes;

                    foreach (InfoElectrode recordingElectrode in recordingElectrodes)
                    {
                        // The comma is written before the check, so an electrode without a latency
                        // still takes up an empty cell.
                        outputLine += ",";

                        int channelId = recordingElectrode.ChannelID;

                        // A missing channel or a negative latency leaves the cell empty.
                        if (
                                naPeak.Peak2D.Latencies.ContainsKey(channelId) &&
                                naPeak.Peak2D.Latencies[channelId] >= 0
                        )
                        {
                            outputLine += naPeak.Peak2D.Latencies[channelId];
                        }
                    }
                }

                Writer.WriteLine(outputLine);
            }
        }


        protected override void ExportSpikeChannelResult(ResultsDose dose, WellIdentifier well, int channel)
        {
            // Rows are written only when both the well and the channel have results for this dose.
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Channels.ContainsKey(channel))
            {
                return;
            }

            SpikeExportConfiguration config = (SpikeExportConfiguration)ExportConfig;

            List<long> spikeTimestamps = ((ResultsChannelNeuro)dose.Wells[well].Channels[channel]).GetSpikeTimeStamps();
            List<NeuroTools.Spike> spikeCutouts = ((ResultsChannelNeuro)dose.Wells[well].Channels[channel]).GetSpikeCutouts();

            string baseLine = GetChannelInfoLine(dose, well, channel);

            // Without cutouts, only timestamp-based fields are available through
            // GetSpikeInfoFromTimestamp; with cutouts, amplitudes are computed as well.
            if ((spikeCutouts == null) || (spikeCutouts.Count == 0))
            {
                foreach (long timestamp in spikeTimestamps)
                {
                    string outputLine = baseLine;
                    outputLine += GetSpikeInfoFromTimestamp(config, timestamp);
                    Writer.WriteLine(outputLine);
                }
            }
            else
            {
                // The same factor scales every cutout of this well.
                long conversionFactor = settings.GetSettingsForWell(well).DataSourceSettings.ConversionFactor;

                foreach (NeuroTools.Spike cutout in spikeCutouts)
                {
                    string outputLine = baseLine;
                    outputLine += GetSpikeInfoFromCutout(config, cutout, conversionFactor);
                    Writer.WriteLine(outputLine);
                }
            }
        }


        /// <summary>
        /// Returns only the trailing fields, each prefixed by a comma, so the result appends
        /// directly to the channel info line. Extremes are cast to long and then scaled. For
        /// example, max 120, min −80 and factor 5 give 600, −400 and a peak-to-peak value of 1000.
        /// </summary>
        private string GetSpikeInfoFromCutout(SpikeExportConfiguration config, NeuroTools.Spike cutout, long conversionFactor)
        {
            string baseLine = "";

            if (config.TimeStamps)
            {
                baseLine += ",";
                baseLine += cutout.Timestamp;
            }

            long maxAmplitude = (long)cutout.Cutout.Max() * conversionFactor;
            long minAmplitude = (long)cutout.Cutout.Min() * conversionFactor;

            if (config.Maximum)
            {
                baseLine += ",";
                baseLine += maxAmplitude;
            }

            if (config.Minimum)
            {
                baseLine += ",";
                baseLine += minAmplitude;
            }

            if (config.PeakToPeak)
            {
                baseLine += ",";
                baseLine += maxAmplitude - minAmplitude;
            }

            return baseLine;
        }


        protected override void ExportCipaResults(ResultsDose dose, WellIdentifier well, int channel)
        {
            if (!dose.Wells.ContainsKey(well) || !dose.Wells[well].Channels.ContainsKey(channel))
            {
                return;
            }

            // The cast result is discarded, but the cast throws InvalidCastException if the
            // configuration is not a CiPA one.
            _ = (CipaExportConfiguration)ExportConfig;

            ResultsChannelCardio cardioChannel = (ResultsChannelCardio)dose.Wells[well].Channels[channel];

            AnalyzerSettings settingsOfWell = settings.GetSettingsForWell(well);
            string wellLabel = settingsOfWell.Plate.Wells[well.ID].Label;
            // Indexing [0] throws when the experiment has no compounds.
            Compound compound = settingsOfWell.ExperimentSettings.Compounds[0];

            string line = "\"" + Path.GetFileName(settingsOfWell.RawDataFileName) + "\"";      // Application
            line += ",\"\"";                                                                  // Syringe Pump
            line += ",\"" + settingsOfWell.LabBook.CellLineName + "\"";                       // Experimental cell type
            line += ",\"BRANELOR\"";                                                               // Instrument
            line += ",\"\"";                                                                  // Investigator Initials
            // Splits the well label into its first character and the rest. For example, "B12"
            // gives row "B" and column "12", so the label must be non-empty.
            line += ",\"" + wellLabel[0] + "\"";                                              // Plate Coordinates (Rows)
            line += ",\"" + wellLabel.Substring(1) + "\"";                                    // Plate Coordinates (Columns)

            // A compound with InternalCompoundID −1 gets an empty concentration field and the code
            // "UNT" in place of its ID.
            if (compound.InternalCompoundID == -1)
            {
                line += ",\"\"";
                line += ",\"UNT\"";
            }
            else
            {
                line += ",\"" + compound.DilutionSeries.IndexOf(dose.Dose) + "\"";           // Compound Concentration (µM)
                line += ",\"" + compound.CompoundID + "\"";                                 // Compound Letter Code
            }

            line += ",\"" + compound.DilutionSeries.IndexOf(dose.Dose) + "\"";                // Compound Concentration (µM) -> Converted to 0, 1, 2, 3 instead of 0.1, 0.5, 1.0, 5.0
            line += ",";                                                                      // CL

            List<long> rrIntervals = cardioChannel.GetRRIntervals();
            if (rrIntervals.Count > 0)
            {
                // Mean RR interval scaled by 0.001 to ms, with four decimals. For example, an
                // average of 850000 becomes 850.0000.
                line += DoubleToString(rrIntervals.Average() * 0.001, 4);                     // IBI (ms)
            }

            line += ",";
            // Coefficient of variation needs at least two intervals; otherwise the field stays
            // empty.
            if (rrIntervals.Count > 1)
            {
                Statistic rrIntervalsStatistics = new Statistic();
                foreach (long rrInterval in rrIntervals)
                {
                    rrIntervalsStatistics.Add(rrInterval);
                }

                line += DoubleToString(rrIntervalsStatistics.CV, 4);                          // IBVar
            }

            line += ",";
            QTIntervalAve qtInterval = cardioChannel.GetSelectedQTInterval();
            // FPDc is written only when a QT interval is selected and QT analysis is enabled for
            // the channel.
            if (qtInterval != null && cardioChannel.AnalyzeQT)
            {
                line += DoubleToString(qtInterval.TTimeStamp * 0.001, 4);                     // FPDc (ms)
            }

            List<NaPeak> naPeaks = cardioChannel.GetNaPeaks();
            line += ",";
            if (naPeaks.Count > 0)
            {
                // Mean peak-to-peak amplitude times 1e-9. For example, 2.5e9 becomes 2.5000.
                line += DoubleToString(naPeaks.Average(p => p.AmplitudePeakToPeak) * 1.0e-9, 4);
            }

            line += ",0";                                                                           // Amplitude baseline (nV)
            line += "," + naPeaks.Count;                                                            // Number of beats
            // Dose time range from microseconds to seconds, with one decimal. For example,
            // 12345678 becomes 12.3.
            line += "," + DoubleToString(dose.Wells[well].DoseTimeRange.From * 1.0E-6, 1);          // StartTime of Dose
            line += "," + DoubleToString(dose.Wells[well].DoseTimeRange.To * 1.0E-6, 1);            // StopTime of Dose
            line += "," + settingsOfWell.Plate.GetElectrode(channel).Label;                         // Electrode

            // Ends the row with an empty field; the remaining CiPA columns are filled by the CiPA
            // tool.
            line += ",";          // Everything that comes after is computed by CiPA tool and left as template.

            Writer.WriteLine(line);
        }


        protected override void ExportMinMaxResults(ResultsDose dose, WellIdentifier well, int channel)
        {
            if (!dose.Wells.ContainsKey(well))
            {
                return;
            }

            // The cast to CardioSettings throws for non-cardio application settings.
            Dictionary<int, AverageMinMaxAlgorithmSettings> wellAlgorithmsSettings = ((CardioSettings)settings.GetSettingsForWell(well).ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings.AlgorithmSettings;

            // Wells with no algorithm entry are still exported; only an explicit disabled entry
            // skips the well.
            if (wellAlgorithmsSettings.ContainsKey(well.ID) && !wellAlgorithmsSettings[well.ID].Enabled)
            {
                return;
            }

            (MinMax minMax, Average average) = ((ResultsWellCardio)dose.Wells[well]).GetMinMax();
            string baseLine = GetWellInfoLine(dose, well);

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).Min)
            {
                baseLine += ",";

                // Each selected column adds its comma even when minMax is null, so a missing
                // result leaves empty cells rather than shifting columns.
                if (minMax != null)
                {
                    // ConvertAmplitude from the base class is given exponent −12 for the min, max
                    // and difference values.
                    long convertedMin = ConvertAmplitude(minMax.Min, -12);
                    baseLine += convertedMin;
                }
            }

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).MinTimestamp)
            {
                baseLine += "," + (minMax != null ? minMax.MinTimeStamp.ToString() : "");
            }

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).Max)
            {
                baseLine += ",";

                if (minMax != null)
                {
                    long convertedMax = ConvertAmplitude(minMax.Max, -12);
                    baseLine += convertedMax;
                }
            }

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).MaxTimestamp)
            {
                baseLine += "," + (minMax != null ? minMax.MaxTimeStamp.ToString() : "");
            }

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).Difference)
            {
                baseLine += ",";

                if (minMax != null)
                {
                    long convertedDifference = ConvertAmplitude(minMax.Difference, -12);
                    baseLine += convertedDifference;
                }
            }

            if (((MinMaxAggregatedExportConfiguration)ExportConfig).Samples)
            {
                baseLine += "," + (average != null ? average.Samples.ToString() : "");
            }

            // The manually-changed flag is always the last column, whatever the configuration
            // selects.
            baseLine += "," + (minMax != null ? minMax.ManuallyChanged.ToString() : "");

            Writer.WriteLine(baseLine);
        }


        /// <summary>
        /// Builds a transposed table. Eight label rows describe the columns, and each later row
        /// holds one sample index across every trace. For each enabled well, a timestamp column
        /// comes first, followed by one voltage column per dose that has results for the well.
        /// </summary>
        protected override void ExportMinMaxTrace(Dictionary<WellIdentifier, List<int>> exportedChannels)
        {
            string wellIdLine = "Well ID,";
            string wellLabelLine = "Well Label,";
            string compoundIdLine = "Compound ID,";
            string compoundNameLine = "Compound Name,";
            string experimentNameLine = "Experiment,";
            string doseLine = "Dose [pM],";
            string dosageLine = "Dose Label,";
            string tracesLine = "Traces,";

            // PreTriggerInterval is stored negated so the time column starts before the trigger.
            List<(long PreTriggerInterval, long Tick, bool IsFirst, long ConversionFactor, Average Data)> traces = new List<(long, long, bool, long, Average)>();

            foreach (ResultsCompound compound in Results.Compounds.Values)
            {
                foreach (ExperimentIdentifier experimentIdentifier in settings.Keys)
                {
                    Compound compoundSettings = settings[experimentIdentifier].ExperimentSettings.Compounds.First();

                    foreach (WellIdentifier well in settings[experimentIdentifier].Wells)
                    {
                        if (!exportedChannels.ContainsKey(well))
                        {
                            continue;
                        }

                        // Unlike ExportMinMaxResults, this indexer throws KeyNotFoundException
                        // when the well has no algorithm entry.
                        AverageMinMaxAlgorithmSettings wel = ((CardioSettings)settings[experimentIdentifier].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings.AlgorithmSettings[well.ID];

                        if (!wel.Enabled)
                        {
                            continue;
                        }

                        wellIdLine += well.ID + ",";
                        wellLabelLine += settings[experimentIdentifier].Plate.Wells[well.ID].Label + ",";
                        compoundIdLine += "\"" + compoundSettings.CompoundID + "\",";
                        compoundNameLine += "\"" + compoundSettings.CompoundName + "\",";
                        experimentNameLine += "\"" + settings[experimentIdentifier].ExperimentName + "\",";
                        // Dose fields are left empty for the timestamp column.
                        doseLine += ",";
                        dosageLine += ",";
                        tracesLine += "\"Timestamp [µs]\",";

                        // Only the well's first dose trace is flagged, so the sample loop writes
                        // the well's time column exactly once, just before that trace's values.
                        bool first = true;
                        foreach (KeyValuePair<string, ResultsDose> dose in compound.Doses.Where(x => x.Value.Wells.ContainsKey(well)))
                        {
                            wellIdLine += well.ID + ",";
                            wellLabelLine += settings[experimentIdentifier].Plate.Wells[well.ID].Label + ",";
                            compoundIdLine += "\"" + compoundSettings.CompoundID + "\",";
                            compoundNameLine += "\"" + compoundSettings.CompoundName + "\",";
                            experimentNameLine += "\"" + settings[experimentIdentifier].ExperimentName + "\",";

                            if (dose.Value.Dose == DilutionSeries.ControlLabel || dose.Value.Dose == DilutionSeries.WashOutLabel)
                            {
                                doseLine += 0 + ",";
                                dosageLine += dose.Value.Dose + ",";
                            }
                            else
                            {
                                if (Branelor.Tools.Convert.TryConvertDose(dose.Value.Dose, out long doseInPm).IsOK())
                                {
                                    doseLine += doseInPm;
                                }

                                doseLine += ",";
                                dosageLine += "\"" + dose.Value.Dose + "\"" + ",";
                            }

                            tracesLine += "\"Voltage Dose " + dose.Value.Dose + " [" + VoltageUnit + "]\",";

                            // Item2 is the averaged trace; it may be null, and the sample loop
                            // then writes empty cells.
                            Average data = ((ResultsWellCardio)dose.Value.Wells[well]).GetMinMax().Item2;
                            traces.Add((-wel.PreTriggerInterval, wel.Tick, first, settings[experimentIdentifier].DataSourceSettings.ConversionFactor, data));
                            first = false;
                        }
                    }
                }
            }

            Writer.WriteLine(wellIdLine.TrimEnd(','));
            Writer.WriteLine(wellLabelLine.TrimEnd(','));
            Writer.WriteLine(compoundIdLine.TrimEnd(','));
            Writer.WriteLine(compoundNameLine.TrimEnd(','));
            Writer.WriteLine(experimentNameLine.TrimEnd(','));
            Writer.WriteLine(doseLine.TrimEnd(','));
            Writer.WriteLine(dosageLine.TrimEnd(','));
            Writer.WriteLine(tracesLine.TrimEnd(','));

            // Each pass writes sample i of every trace and continues while at least one trace
            // still has that index. For example, a pre-trigger of 1000 and a tick of 100 give time
            // −1000 + 3·100 = −700 at i = 3. The final pass, where no trace has data, still writes
            // a line trimmed to empty.
            int i = 0;
            bool finished = false;
            while (!finished)
            {
                finished = true;
                // The leading comma leaves the label column empty.
                string line = ",";

                foreach ((long PreTriggerInterval, long Tick, bool IsFirst, long ConversionFactor, Average Data) trace in traces)
                {
                    if (trace.Data != null && i < trace.Data.Mean.Length)
                    {
                        if (trace.IsFirst)
                        {
                            line += trace.PreTriggerInterval + i * trace.Tick + ",";
                        }

                        // Mean sample scaled by its experiment's conversion factor.
                        line += trace.Data.Mean[i] * trace.ConversionFactor + ",";
                        finished = false;
                    }
                    else
                    {
                        // An exhausted trace writes two empty cells if it also owns the time
                        // column, otherwise one, keeping later columns aligned.
                        if (trace.IsFirst)
                        {
                            line += ",";
                        }

                        line += ",";
                    }
                }

                Writer.WriteLine(line.TrimEnd(','));

                i++;
            }
        }
    }
}
