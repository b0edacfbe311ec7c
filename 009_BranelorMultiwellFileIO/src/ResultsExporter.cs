/*
 * Writes analysed multiwell results as a table through the pluggable ExportEngine, with the
 * columns and rows chosen by the export type in ExportConfig. Write brackets the export with
 * PrepareStart and Finish. ExportInternal picks a matched pair of delegates: a header generator
 * and a row exporter. WriteHeader emits the column names, and WriteResults walks compounds, wells,
 * channels, doses and segments, calling the row exporter for each. Each row begins with the info
 * strings from GetChannelInfoLine or GetSegmentInfoLine, followed by optional value cells whose
 * order must mirror the optional header cells. Amplitudes are rescaled into VoltageUnit through
 * GetCorrectionFactor, and four virtual members are empty stubs that write no rows.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Exporter for Heartbeat, Heartbeat2D and QT-Interval results
    /// </summary>
    public class ResultsExporter
    {
        /// <summary>
        /// Delegate for generation of header
        /// </summary>
        private delegate void DelegateHeaderGenerator();
        /// <summary>
        /// Delegate to export all Results for each well and channel
        /// </summary>
        /// <param name="dose"></param>
        /// <param name="well"></param>
        /// <param name="segment"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        private delegate ResultTuple DelegateExportResult(ResultsDose dose, WellIdentifier well, int segment, int channel);

        /// <summary>
        /// Results of current analysis
        /// </summary>
        public Results.Results Results { get; set; }

        /// <summary>
        /// Plate configuration for exported plate
        /// </summary>
        public InfoPlate Plate { get; set; }

        /// <summary>
        /// Configuration for result export
        /// </summary>
        public ExportConfiguration ExportConfig { get; set; }

        /// <summary>
        /// assignment of compounds
        /// </summary>
        public List<Compound> Compounds { get; set; }

        /// <summary>
        /// either uV or nV
        /// </summary>
        public string VoltageUnit { get; set; }

        /// <summary>
        /// Engine used to save exported results
        /// </summary>
        public IResultsExportEngine ExportEngine { get; set; }

        /// <summary>
        /// Write result file
        /// </summary>
        /// <returns></returns>
        public ResultTuple Write()
        {
            // A missing unit falls back to "nV". GetCorrectionFactor treats every value other than
            // exactly "nV" as target exponent -12, so this string controls both the header text
            // and the numeric scaling.
            if (string.IsNullOrEmpty(VoltageUnit))
            {
                VoltageUnit = "nV";
            }

            // Any exception is turned into a fail tuple carrying only its message. This includes
            // an invalid cast when ExportConfig is not the subclass that matches ExportType, and
            // the ArgumentOutOfRangeException for an unknown type.
            try
            {
                // The engine must be prepared before any header or row call, because
                // ExportInternal writes straight into it.
                ExportEngine.PrepareStart();
                // tpl may be a failure reported by a row exporter rather than an exception. In
                // that case the rows written so far stay in place and Finish below still closes
                // the export.
                ResultTuple tpl = ExportInternal();

                // close export
                ExportEngine.Finish();

                // The tuple is returned after Finish, so a failure from a row exporter still
                // leaves a closed export.
                return tpl;
            }
            catch (Exception ex)
            {
                // On this path Finish is never called, so the engine is left in whatever state the
                // exception interrupted.
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }

        /// <summary>
        /// Writes header and results depending on the configured export type
        /// </summary>
        /// <returns>result tuple with true or false and possible additional information</returns>
        private ResultTuple ExportInternal()
        {
            // create delegates for header generation and result writing
            DelegateHeaderGenerator headerGenerator;
            // Both delegates are set from the same switch case because the exporter's cell order
            // must line up with the generator's column order.
            DelegateExportResult resultExporter;

            // Most generators and exporters for these cases cast ExportConfig to a specific
            // configuration subclass. The configuration object must therefore be the subclass that
            // belongs to the chosen ExportType, or the cast throws.
            switch (ExportConfig.ExportType)
            {
                // Heartbeat writes one row per detected peak on each exported channel.
                case ExportConfiguration.enExportType.Heartbeat:
                    headerGenerator = GenerateHeartbeatHeader;
                    resultExporter = ExportHeartbeatChannelResult;
                    break;
                // Heartbeat2D is segment-level: one row per 2D peak, with no channel columns.
                case ExportConfiguration.enExportType.Heartbeat2D:
                    headerGenerator = GenerateHeartbeat2DHeader;
                    resultExporter = ExportHeartbeat2DResult;
                    break;
                // QTInterval writes one row per channel and segment, holding the selected T
                // detection.
                case ExportConfiguration.enExportType.QTInterval:
                    headerGenerator = GenerateQTIntervalHeader;
                    resultExporter = ExportQTChannelResult;
                    break;
                // CardioSummary writes one aggregated row per channel and segment.
                case ExportConfiguration.enExportType.CardioSummary:
                    headerGenerator = GenerateCardioSummaryHeader;
                    resultExporter = ExportCardioSummaryResult;
                    break;
                // Spikes writes one row per spike timestamp.
                case ExportConfiguration.enExportType.Spikes:
                    headerGenerator = GenerateSpikeHeader;
                    resultExporter = ExportSpikeChannelResult;
                    break;
                // Bursts writes one row per burst.
                case ExportConfiguration.enExportType.Bursts:
                    headerGenerator = GenerateBurstHeader;
                    resultExporter = ExportBurstResult;
                    break;
                // NeuroSummary writes one aggregated row per channel, with network-burst values
                // taken from the channel's segment.
                case ExportConfiguration.enExportType.NeuroSummary:
                    headerGenerator = GenerateNeuroSummaryHeader;
                    resultExporter = ExportNeuroSummaryResult;
                    break;
                // The CiPA row exporter is an empty virtual stub here, so only the header is
                // produced unless a subclass overrides it.
                case ExportConfiguration.enExportType.Cipa:
                    headerGenerator = GenerateCipaHeader;
                    resultExporter = ExportCipaResults;
                    break;
                // The Min-Max aggregated row exporter is likewise an empty virtual stub here.
                case ExportConfiguration.enExportType.MinMaxAggregated:
                    headerGenerator = GenerateMinMaxAggregatedHeader;
                    resultExporter = ExportMinMaxResults;
                    break;
                // MinMaxTrace skips the header and the row loop entirely. It hands the channel map
                // to the virtual ExportMinMaxTrace, which is empty in this class.
                case ExportConfiguration.enExportType.MinMaxTrace:
                    // ExportMinMaxTrace returns void, so this case always reports success from
                    // ExportInternal.
                    ExportMinMaxTrace(ExportConfig.ExportedChannels);
                    return ResultTuple.CreateOkTuple();
                // NetworkBursts is segment-level, like Heartbeat2D. WriteResults detects it by
                // configuration type and passes channel -1.
                case ExportConfiguration.enExportType.NetworkBursts:
                    headerGenerator = GenerateNetworkBurstsHeader;
                    resultExporter = ExportNetworkBurstsResult;
                    break;
                // For PSTH, WriteResults calls the exporter once per channel and dose, always with
                // segment 0.
                case ExportConfiguration.enExportType.PSTH:
                    headerGenerator = GeneratePSTHHeader;
                    resultExporter = ExportPSTHResult;
                    break;
                default:
                    // This throw is caught in Write and reported as a fail tuple.
                    throw new ArgumentOutOfRangeException();
            }

            // The header is written and finished before StartResults, so the engine sees a
            // complete header ahead of any content row.
            WriteHeader(headerGenerator);
            return WriteResults(resultExporter);
        }

        /// <summary>
        /// Generates the header with the given delegate
        /// </summary>
        /// <param name="headerGenerator">delegate for the header generation</param>
        private void WriteHeader(DelegateHeaderGenerator headerGenerator)
        {
            // The generator only adds cells. It is responsible for calling StartHeader itself,
            // either directly or through GenerateBaseHeader or GenerateWellBaseHeader.
            headerGenerator();
            // Closes the header row after the generator's last cell.
            ExportEngine.FinishHeader();
        }

        /// <summary>
        /// All results are written using the given exporter delegate
        /// </summary>
        /// <param name="exporter">delegate for the results exporting</param>
        /// <returns>result tuple with true or false and possible additional information</returns>
        private ResultTuple WriteResults(DelegateExportResult exporter)
        {
            // StartResults is called once, before the first content row of the whole export.
            ExportEngine.StartResults();
            // Compounds come from the results dictionary, so rows are grouped per compound in the
            // dictionary's enumeration order.
            foreach (ResultsCompound compound in Results.Compounds.Values)
            {
                // A compound without doses has no wells to enumerate and produces no rows.
                if (compound.Doses.Count == 0)
                {
                    continue;
                }

                // only the first dose is relevant here, the other doses are filtered out, because this element refers to a well
                KeyValuePair<string, ResultsDose> firstDose = compound.Doses.First();
                // The first dose supplies only the set of wells and, further down, the segment
                // keys. Every dose is still exported in the loops below. A well or segment that
                // exists only in a later dose is therefore never visited, and one missing from a
                // later dose is skipped by the exporters' containment checks.
                ResultsDose dose = firstDose.Value;
                // The well keys are WellIdentifier values. They also index ExportedChannels, so
                // both maps must use equal identifiers for a well to be exported.
                foreach (var wellID in dose.Wells.Keys)
                {
                    // Only wells that appear in the export configuration's channel map are
                    // written; every other well is silently skipped.
                    if (ExportConfig.ExportedChannels.ContainsKey(wellID) == false)
                    {
                        continue;
                    }

                    // for heartbeat 2D
                    if (ExportConfig is Heartbeat2DExportConfiguration || ExportConfig is NetworkBurstsExportConfiguration)
                    {
                        // Segment-level exports ignore the channel list. They iterate dose by
                        // dose, then over the first dose's segments for this well.
                        foreach (var dos in compound.Doses.Values)
                        {
                            // The segment keys are read from the first dose's well, not from dos,
                            // so each exporter must tolerate a segment that is absent in dos.
                            foreach (int segment in dose.Wells[wellID].Segments.Keys)
                            {
                                // -1 is passed as the channel because segment-level exporters
                                // never read it.
                                ResultTuple tpl = exporter(dos, wellID, segment, -1);
                                // The first failed tuple aborts the whole export. Rows already
                                // written stay in the engine, and Write still calls Finish.
                                if (!tpl.IsOK())
                                {
                                    return tpl;
                                }
                            }
                        }

                        // Skips the per-channel loop, which would otherwise export the same well a
                        // second time.
                        continue;
                    }

                    // heartbeat, qtinterval or spikes
                    foreach (int channel in ExportConfig.ExportedChannels[wellID])
                    {
                        // The loops run channel, then dose, then segment. Rows for one channel
                        // therefore stay together, with doses in the order of the compound's dose
                        // dictionary.
                        foreach (var dos in compound.Doses.Values)
                        {
                            // PSTH results have no segments. The exporter is called exactly once
                            // for each channel and dose, and the segment loop below is skipped.
                            if (ExportConfig is PSTHExportConfiguration)
                            {
                                // here we don't have segments, so this loops once!
                                var psthTuple = exporter(dos, wellID, 0, channel);
                                // On success, continue moves to the next dose, which keeps the
                                // segment loop from running for PSTH.
                                if (psthTuple.IsOK())
                                {
                                    continue;
                                }

                                return psthTuple;
                            }

                            // The segment keys are again taken from the first dose. For example,
                            // if the first dose has segments 0 and 1 and a later dose only has 0,
                            // the exporters return OK with no rows for segment 1 of the later
                            // dose.
                            foreach (int segment in dose.Wells[wellID].Segments.Keys)
                            {
                                // The channel number comes from the configuration, so it may name
                                // a channel that has no results. The exporters then return OK
                                // without writing a row.
                                ResultTuple tpl = exporter(dos, wellID, segment, channel);
                                if (!tpl.IsOK())
                                {
                                    return tpl;
                                }
                            }
                        }
                    }
                }
            }

            // Reaching this point means every exporter call succeeded, including the calls that
            // wrote no rows.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Generates the basic header
        /// </summary>
        private void GenerateBaseHeader(bool segmentHeader = true)
        {
            // The base header starts the header row and places the two channel columns first.
            // These pair with the first two strings of GetChannelInfoLine.
            ExportEngine.StartHeader();
            ExportEngine.AddHeaderCell("Channel ID");
            ExportEngine.AddHeaderCell("Channel Label");

            // Passing false keeps GenerateWellBaseHeader from calling StartHeader a second time
            // inside the same header.
            GenerateWellBaseHeader(false, segmentHeader);
        }

        /// <summary>
        /// Generates the basic header
        /// </summary>
        protected virtual void GenerateWellBaseHeader(bool onlyWellHeader = true, bool segmentHeader = true)
        {
            // Segment-level exports call this method directly with the default true, so it opens
            // the header itself. Channel-level exports reach it through GenerateBaseHeader with
            // false.
            if (onlyWellHeader)
            {
                ExportEngine.StartHeader();
            }
            // These six columns correspond one-to-one, in order, with the six strings built by
            // GetSegmentInfoLine. Both must change together.
            ExportEngine.AddHeaderCell("Well ID");
            ExportEngine.AddHeaderCell("Well Label");
            ExportEngine.AddHeaderCell("Compound ID");
            ExportEngine.AddHeaderCell("Compound Name");
            ExportEngine.AddHeaderCell("Dose [pM]");
            ExportEngine.AddHeaderCell("Dose Label");
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Heartbeat
        /// </summary>
        private void GenerateHeartbeatHeader()
        {
            // The explicit cast throws if ExportConfig is not a HeartbeatExportConfiguration;
            // Write reports that as a failure.
            var conf = (HeartbeatExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            // Each flag adds columns in the same order that ExportHeartbeatChannelResult writes
            // its cells. Reordering one side without the other shifts every value into the wrong
            // column.
            if (conf.Maximum)
            {
                ExportEngine.AddHeaderCell("Maximum Timestamp [µs]");
                // The unit in the header follows VoltageUnit, the same setting GetCorrectionFactor
                // uses to scale the amplitude values.
                ExportEngine.AddHeaderCell("Maximum Amplitude [" + VoltageUnit + "]");
            }

            if (conf.Minimum)
            {
                ExportEngine.AddHeaderCell("Minimum Timestamp [µs]");
                ExportEngine.AddHeaderCell("Minimum Amplitude [" + VoltageUnit + "]");
            }

            if (conf.PeakToPeakAmplitude)
            {
                ExportEngine.AddHeaderCell("Peak-to-Peak Amplitude [" + VoltageUnit + "]");
            }

            if (conf.PeakToPeakDuration)
            {
                ExportEngine.AddHeaderCell("Peak-to-Peak Duration [µs]");
            }

            if (conf.PeakToPeakSlope)
            {
                ExportEngine.AddHeaderCell("Peak-to-Peak Slope [V/s]");
            }

            // MaxSlope adds three columns, matching the three cells the exporter writes for this
            // flag.
            if (conf.MaxSlope)
            {
                ExportEngine.AddHeaderCell("Max. Slope [V/s]");
                ExportEngine.AddHeaderCell("Max. Slope Timestamp [µs]");
                ExportEngine.AddHeaderCell("Max. Slope Amplitude [" + VoltageUnit + "]");
            }

            // The RR interval column stays blank on each channel's first peak row, because the
            // exporter pairs interval i-1 with peak i.
            if (conf.RRInterval)
            {
                ExportEngine.AddHeaderCell("RR Interval [µs]");
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Heartbeat 2D
        /// </summary>
        protected virtual void GenerateHeartbeat2DHeader()
        {
            // A different configuration subclass makes the cast throw, which Write catches.
            var conf = (Heartbeat2DExportConfiguration)ExportConfig;

            // No channel columns are written: 2D peaks belong to a segment, and the rows start
            // with GetSegmentInfoLine only.
            GenerateWellBaseHeader();
            // This timestamp column is unconditional, and the exporter always writes
            // peak.TimeStamp for it.
            ExportEngine.AddHeaderCell("Heartbeat Timestamp [µs]");

            if (conf.ConductionVelocity)
            {
                ExportEngine.AddHeaderCell("Conduction Velocity [cm/s]");
            }

            if (conf.NumberOfActiveElectrodes)
            {
                ExportEngine.AddHeaderCell("Active Electrodes");
            }

            if (conf.ElectrodeLatencies)
            {
                // The latency column names come from the first well of the plate, but each row is
                // filled from its own well's electrodes. The columns line up only when every
                // exported well lists the same electrodes in the same order.
                foreach (InfoElectrode el in Plate.Wells.Values.First().RecordingElectrodes)
                {
                    ExportEngine.AddHeaderCell("El." + el.Label + " Latency [µs]");
                }
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for QT-Interval
        /// </summary>
        private void GenerateQTIntervalHeader()
        {
            // The cast ties this header to a QTIntervalExportConfiguration.
            var conf = (QTIntervalExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            if (conf.QTTimeStamp)
            {
                ExportEngine.AddHeaderCell("T Detection Timestamp [µs]");
            }

            if (conf.QTAmplitude)
            {
                ExportEngine.AddHeaderCell("T Detection Amplitude [" + VoltageUnit + "]");
            }

            // Added unconditionally because ExportQTChannelResult always writes exactly one cell
            // for it, either the flag or a blank.
            ExportEngine.AddHeaderCell("Manually Changed");
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Cardio Summary
        /// </summary>
        private void GenerateCardioSummaryHeader()
        {
            // The cast ties this header to a CardioSummaryExportConfiguration.
            var conf = (CardioSummaryExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            // FPDuration adds two columns, the T detection timestamp and the manual-change flag.
            // The exporter writes both cells together, filled or blank.
            if (conf.FPDuration)
            {
                ExportEngine.AddHeaderCell("T Detection Timestamp [µs]");
                ExportEngine.AddHeaderCell("Manually Changed");
            }

            if (conf.Slope)
            {
                ExportEngine.AddHeaderCell("Mean Slope [V/s]");
            }

            if (conf.RRInterval)
            {
                ExportEngine.AddHeaderCell("Mean RR Interval [µs]");
            }

            if (conf.RRIntervalCV)
            {
                ExportEngine.AddHeaderCell("RR Interval CV");
            }

            if (conf.PeakToPeak)
            {
                ExportEngine.AddHeaderCell("Mean Peak-to-Peak Amplitude [" + VoltageUnit + "]");
            }

            if (conf.ActiveChannels)
            {
                ExportEngine.AddHeaderCell("Active Channel");
            }

            // The Max-Min value is per segment, so it repeats on every channel row of the same
            // segment.
            if (conf.MinMax)
            {
                ExportEngine.AddHeaderCell("Max-Min difference [" + VoltageUnit + "]");
            }

            // Conduction velocity is averaged over the segment's 2D peaks, so it also repeats for
            // each channel of the segment.
            if (conf.ConductionVelocity)
            {
                ExportEngine.AddHeaderCell("Mean Conduction Velocity [cm/s]");
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Spikes
        /// </summary>
        private void GenerateSpikeHeader()
        {
            // The cast ties this header to a SpikeExportConfiguration.
            var conf = (SpikeExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            if (conf.TimeStamps)
            {
                ExportEngine.AddHeaderCell("Timestamp [µs]");
            }

            // The amplitude columns exist in the header, but ExportSpikeChannelResult writes blank
            // cells for them. They keep the column count consistent only.
            if (conf.Maximum)
            {
                ExportEngine.AddHeaderCell("Maximum Amplitude [" + VoltageUnit + "]");
            }

            if (conf.Minimum)
            {
                ExportEngine.AddHeaderCell("Minimum Amplitude [" + VoltageUnit + "]");
            }

            if (conf.PeakToPeak)
            {
                ExportEngine.AddHeaderCell("Peak-to-peak Amplitude [" + VoltageUnit + "]");
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Burst
        /// </summary>
        private void GenerateBurstHeader()
        {
            // Column order here matches the cell order in ExportBurstResult.
            var conf = (BurstExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            if (conf.StartTimeStamp)
            {
                ExportEngine.AddHeaderCell("Start timestamp [µs]");
            }

            if (conf.Duration)
            {
                ExportEngine.AddHeaderCell("Duration [µs]");
            }

            if (conf.SpikeCount)
            {
                ExportEngine.AddHeaderCell("Spike Count");
            }

            if (conf.SpikeRate)
            {
                ExportEngine.AddHeaderCell("Spike Frequency [Hz]");
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Neuro Summary
        /// </summary>
        private void GenerateNeuroSummaryHeader()
        {
            // The first block of columns describes the single channel. The network-burst block
            // that follows comes from the channel's parent segment and repeats across channels of
            // that segment.
            var conf = (NeuroSummaryExportConfiguration)ExportConfig;

            GenerateBaseHeader();
            if (conf.SpikeCount)
            {
                ExportEngine.AddHeaderCell("Spike Count");
            }

            if (conf.SpikeRate)
            {
                ExportEngine.AddHeaderCell("Spike Rate [Hz]");
            }

            if (conf.BurstCount)
            {
                ExportEngine.AddHeaderCell("Burst Count");
            }

            if (conf.BurstDuration)
            {
                ExportEngine.AddHeaderCell("Mean Burst Duration [µs]");
            }

            if (conf.BurstSpikeCount)
            {
                ExportEngine.AddHeaderCell("Mean Burst Spike Count");
            }

            if (conf.BurstSpikeRate)
            {
                ExportEngine.AddHeaderCell("Mean Burst Spike Rate [Hz]");
            }

            if (conf.PercentageSpikesInBurst)
            {
                ExportEngine.AddHeaderCell("Percentage Spikes in Burst");
            }

            if (conf.InterburstInterval)
            {
                ExportEngine.AddHeaderCell("Mean Interburst Interval [µs]");
            }

            if (conf.ActiveChannels)
            {
                ExportEngine.AddHeaderCell("Active Channel");
            }

            // From here on the column order must match the network-burst region of
            // ExportNeuroSummaryResult.
            if (conf.NetworkBurstCount)
            {
                ExportEngine.AddHeaderCell("Network Burst Count");
            }

            if (conf.NetworkBurstDuration)
            {
                ExportEngine.AddHeaderCell("Mean Network Burst Duration [µs]");
            }

            if (conf.NetworkBurstSpikeCount)
            {
                ExportEngine.AddHeaderCell("Mean Network Burst Spike Count");
            }

            if (conf.NetworkBurstSpikeRate)
            {
                ExportEngine.AddHeaderCell("Mean Network Burst Spike Rate [Hz]");
            }

            if (conf.PercentageSpikesInNetworkBurst)
            {
                ExportEngine.AddHeaderCell("Percentage Spikes in Network Burst");
            }

            if (conf.NetworkInterburstInterval)
            {
                ExportEngine.AddHeaderCell("Mean Network Interburst Interval [µs]");
            }
        }

        /// <summary>
        /// Generates the headers for CiPA
        /// </summary>
        private void GenerateCipaHeader()
        {
            // CiPA builds its own fixed header without the base columns. Any overriding
            // ExportCipaResults must write exactly these twenty cells per row.
            ExportEngine.StartHeader();
            ExportEngine.AddHeaderCell("Filename");
            ExportEngine.AddHeaderCell("Test Site");
            ExportEngine.AddHeaderCell("Cell Type");
            ExportEngine.AddHeaderCell("Platform");
            ExportEngine.AddHeaderCell("Plate Number");
            ExportEngine.AddHeaderCell("Well Row");
            ExportEngine.AddHeaderCell("Well Col");
            ExportEngine.AddHeaderCell("Concentration");
            ExportEngine.AddHeaderCell("Compound ID");
            ExportEngine.AddHeaderCell("Dosing Condition");
            ExportEngine.AddHeaderCell("Beat Period (ms)");
            ExportEngine.AddHeaderCell("Beat Period CoV");
            ExportEngine.AddHeaderCell("FPD (ms)");
            ExportEngine.AddHeaderCell("Spike Amplitude (mV)");
            ExportEngine.AddHeaderCell("Arrhythmic Event (A-D, Q)");
            ExportEngine.AddHeaderCell("Number of Beats");
            ExportEngine.AddHeaderCell("Start Time (s)");
            ExportEngine.AddHeaderCell("End Time (s)");
            ExportEngine.AddHeaderCell("Electrode");
            ExportEngine.AddHeaderCell("Notes");
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Min-Max aggregated
        /// </summary>
        private void GenerateMinMaxAggregatedHeader()
        {
            // The cast ties this header to a MinMaxAggregatedExportConfiguration.
            MinMaxAggregatedExportConfiguration conf = (MinMaxAggregatedExportConfiguration)ExportConfig;

            // The default argument opens the header and writes only the six well columns; Min-Max
            // aggregated rows carry no channel columns.
            GenerateWellBaseHeader();

            if (conf.Min)
            {
                ExportEngine.AddHeaderCell("Minimum [" + VoltageUnit + "]");
            }

            if (conf.MinTimestamp)
            {
                ExportEngine.AddHeaderCell("Minimum Timestamp [µs]");
            }

            if (conf.Max)
            {
                ExportEngine.AddHeaderCell("Maximum [" + VoltageUnit + "]");
            }

            if (conf.MaxTimestamp)
            {
                ExportEngine.AddHeaderCell("Maximum Timestamp [µs]");
            }

            if (conf.Difference)
            {
                ExportEngine.AddHeaderCell("Maximum - Minimum [" + VoltageUnit + "]");
            }

            if (conf.Samples)
            {
                ExportEngine.AddHeaderCell("Samples");
            }

            // Unconditional column, so an overriding ExportMinMaxResults must always write a cell
            // for it.
            ExportEngine.AddHeaderCell("Manually Changed");
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for Network Bursts
        /// </summary>
        private void GenerateNetworkBurstsHeader()
        {
            // The cast ties this header to a NetworkBurstsExportConfiguration.
            var conf = (NetworkBurstsExportConfiguration)ExportConfig;

            // Network bursts are segment-level, so there are only the well columns and no channel
            // columns.
            GenerateWellBaseHeader();

            if (conf.StartTimeStamp)
            {
                ExportEngine.AddHeaderCell("Start timestamp [µs]");
            }

            if (conf.Duration)
            {
                ExportEngine.AddHeaderCell("Duration [µs]");
            }

            if (conf.SpikeCount)
            {
                ExportEngine.AddHeaderCell("Spike Count");
            }

            if (conf.SpikeRate)
            {
                ExportEngine.AddHeaderCell("Spike Frequency [Hz]");
            }
        }

        /// <summary>
        /// Generates the headers depending on ExportConfiguration for PSTH
        /// </summary>
        private void GeneratePSTHHeader()
        {
            // The cast ties this header to a PSTHExportConfiguration.
            var conf = (PSTHExportConfiguration)ExportConfig;

            // The channel and well columns are written, and the header is opened through
            // GenerateBaseHeader.
            GenerateBaseHeader(false);

            // The four bin columns are always present, and any PSTH row exporter must fill them
            // before the optional count columns.
            ExportEngine.AddHeaderCell("Bin Index");
            ExportEngine.AddHeaderCell("Bin Start [µs]");
            ExportEngine.AddHeaderCell("Bin End [µs]");
            ExportEngine.AddHeaderCell("Bin Width [µs]");

            if (conf.TraceCount)
            {
                ExportEngine.AddHeaderCell("Trace Count");
            }

            if (conf.TotalSpikeCount)
            {
                ExportEngine.AddHeaderCell("Total Spike Count");
            }

            if (conf.MeanSpikeCount)
            {
                ExportEngine.AddHeaderCell("Mean Spike Count");
            }

            if (conf.SpikesPerSecond)
            {
                ExportEngine.AddHeaderCell("Spikes Per Second");
            }
        }

        /// <summary>
        /// Exports the Heartbeat for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportHeartbeatChannelResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // The dose, segment or channel may be missing because the well and segment keys come
            // from the first dose and the channel from the configuration. That case produces no
            // rows but counts as success, so the export continues.
            if (!dose.Wells.ContainsKey(well) || 
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a HeartbeatExportConfiguration.
            var conf = (HeartbeatExportConfiguration)ExportConfig;

            // The channel is cast to ResultsChannelCardio, so a non-cardio channel result makes
            // this throw and fails the whole export in Write.
            List<NaPeak> alLocalPeaks = ((ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel]).GetNaPeaks();
            // Interval i-1 is treated as the gap before peak i. For example, with 3 peaks and 2
            // intervals, row 0 gets a blank, row 1 gets intervals[0] and row 2 gets intervals[1].
            // This requires at least peaks-1 intervals.
            List<long> alRRIntervals = ((ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel]).GetRRIntervals();

            // write results
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);
            // One row per peak. The info strings are built once above and repeated on every row,
            // so a channel without peaks writes nothing.
            for (int peakIdx = 0; peakIdx < alLocalPeaks.Count; peakIdx++)
            {
                // A failed row start stops this channel and, through WriteResults, the entire
                // export.
                ResultTuple tpl = ExportEngine.StartNewResultRow();
                if (!tpl.IsOK())
                {
                    return tpl;
                }

                // write channel info (well and segment )
                foreach (string info in alInfoStrings)
                {
                    // These cells fill the channel and well columns laid down by
                    // GenerateBaseHeader.
                    ExportEngine.AddContentCell(info);
                }

                if (conf.Maximum)
                {
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].MaximumTimeStamp);
                    // The amplitude is rescaled from the peak's own signal exponent to VoltageUnit
                    // and then truncated to a whole number by ConvertAmplitude.
                    ExportEngine.AddContentCell(ConvertAmplitude(alLocalPeaks[peakIdx].MaximumAmplitude, alLocalPeaks[peakIdx].SignalExponent));
                }

                if (conf.Minimum)
                {
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].MinimumTimeStamp);
                    ExportEngine.AddContentCell(ConvertAmplitude(alLocalPeaks[peakIdx].MinimumAmplitude, alLocalPeaks[peakIdx].SignalExponent));
                }

                if (conf.PeakToPeakAmplitude)
                {
                    ExportEngine.AddContentCell(ConvertAmplitude(alLocalPeaks[peakIdx].AmplitudePeakToPeak, alLocalPeaks[peakIdx].SignalExponent));
                }

                if (conf.PeakToPeakDuration)
                {
                    // Durations and slopes are written as stored, without unit conversion.
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].DurationPeakToPeak);
                }

                if (conf.PeakToPeakSlope)
                {
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].SlopePeakToPeak);
                }

                if (conf.MaxSlope)
                {
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].Slope);
                    ExportEngine.AddContentCell(alLocalPeaks[peakIdx].SlopeAtTimeStamp);
                    // Only the amplitude of the three max-slope cells is rescaled; the slope and
                    // its timestamp are written as stored.
                    ExportEngine.AddContentCell(ConvertAmplitude(alLocalPeaks[peakIdx].SlopeAtAmplitude, alLocalPeaks[peakIdx].SignalExponent));
                }

                if (conf.RRInterval)
                {
                    // The first peak has no preceding interval, so its cell is left blank.
                    if (peakIdx > 0)
                    {
                        ExportEngine.AddContentCell(alRRIntervals[peakIdx - 1]);
                    }
                    else
                    {
                        // The blank cell keeps later columns aligned even without a value.
                        ExportEngine.AddContentCell(string.Empty);
                    }
                }

                // Each row is closed before the next StartNewResultRow.
                ExportEngine.FinishResultRow();
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the Heartbeat for the given well and segment
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        protected virtual ResultTuple ExportHeartbeat2DResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Segment-level exporter: only the well and segment are checked, and the channel
            // argument (-1 from WriteResults) is never used.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a Heartbeat2DExportConfiguration.
            var conf = (Heartbeat2DExportConfiguration)ExportConfig;

            // The segment is cast to ResultsSegmentCardio, so a non-cardio segment makes this
            // throw.
            List<NaPeak2DWithVelocity> peaks = ((ResultsSegmentCardio)dose.Wells[well].Segments[segment]).GetNaPeak2Ds();

            // Segment info only, matching the header that starts with GenerateWellBaseHeader.
            List<string> alInfoStrings = GetSegmentInfoLine(dose, well, segment);

            // write results
            foreach (NaPeak2DWithVelocity peak in peaks)
            {
                // A failed row start ends the export with that tuple.
                ResultTuple tpl = ExportEngine.StartNewResultRow();
                if (!tpl.IsOK())
                {
                    return tpl;
                }

                // write segment info
                foreach (string info in alInfoStrings)
                {
                    ExportEngine.AddContentCell(info);
                }

                // Always written, matching the unconditional "Heartbeat Timestamp" header column.
                ExportEngine.AddContentCell(peak.TimeStamp);

                if (conf.ConductionVelocity)
                {
                    ExportEngine.AddContentCell(peak.ConductionVelocityInCmPerSec);
                }

                if (conf.NumberOfActiveElectrodes)
                {
                    // The count covers every entry in Latencies, including negative ones that the
                    // latency columns below leave blank.
                    ExportEngine.AddContentCell(peak.Peak2D.Latencies.Count);
                }

                if (conf.ElectrodeLatencies)
                {
                    // Set cell for every expected electrode, even when there is no value for this electrode
                    foreach (InfoElectrode el in Plate.Wells[well.ID].RecordingElectrodes)
                    {
                        // Latencies are keyed by the electrode's channel ID, and the electrodes
                        // come from this row's own well.
                        int elID = el.ChannelID;

                        // A missing or negative latency is written as a blank cell, so each
                        // electrode keeps its column.
                        if (peak.Peak2D.Latencies.ContainsKey(elID) && (peak.Peak2D.Latencies[elID] >= 0))
                        {
                            ExportEngine.AddContentCell(peak.Peak2D.Latencies[elID]);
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
        /// Exports the QT-Interval for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportQTChannelResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // When nothing is found for this dose, segment or channel, no row is written and the
            // export goes on.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a QTIntervalExportConfiguration.
            var conf = (QTIntervalExportConfiguration)ExportConfig;

            // build line
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);
            // The selected QT interval may be null. That case is handled below together with
            // AnalyzeQT being false.
            QTIntervalAve qt = ((ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel]).GetSelectedQTInterval();

            // Exactly one row per channel and segment, unlike the per-peak exporters.
            ResultTuple tpl = ExportEngine.StartNewResultRow();
            if (!tpl.IsOK())
            {
                return tpl;
            }

            // write channel info (well and segment )
            foreach (string info in alInfoStrings)
            {
                ExportEngine.AddContentCell(info);
            }

            // Without a selected interval, or with QT analysis switched off, each enabled column
            // plus the Manually Changed column gets a blank. This keeps the row as wide as the
            // header.
            if (qt == null || ((ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel]).AnalyzeQT == false)
            {
                if (conf.QTTimeStamp)
                {
                    ExportEngine.AddContentCell(string.Empty);
                }

                if (conf.QTAmplitude)
                {
                    ExportEngine.AddContentCell(string.Empty);
                }

                // The blank for the unconditional Manually Changed column.
                ExportEngine.AddContentCell(string.Empty);
            }
            else
            {
                if (conf.QTTimeStamp)
                {
                    ExportEngine.AddContentCell(qt.TTimeStamp);
                }

                if (conf.QTAmplitude)
                {
                    // The T amplitude is rescaled from the interval's own signal exponent into
                    // VoltageUnit.
                    ExportEngine.AddContentCell(ConvertAmplitude(qt.TAmplitude, qt.SignalExponent));
                }

                // Fills the unconditional Manually Changed column.
                ExportEngine.AddContentCell(qt.ManuallyChanged);
            }

            ExportEngine.FinishResultRow();

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the Summary for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportCardioSummaryResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // A missing dose, segment or channel returns success without a row.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a CardioSummaryExportConfiguration.
            CardioSummaryExportConfiguration conf = (CardioSummaryExportConfiguration)ExportConfig;

            // get all results
            ResultsChannelCardio resultsChannel = (ResultsChannelCardio)dose.Wells[well].Segments[segment].Channels[channel];

            // Peaks and RR intervals feed the averaged columns below. Each average is guarded by a
            // count check, because Average throws on an empty sequence.
            List<NaPeak> peaks = resultsChannel.GetNaPeaks();
            List<long> rrIntervals = resultsChannel.GetRRIntervals();

            // Used for the FPDuration columns; it may be null.
            QTIntervalAve qt = resultsChannel.GetSelectedQTInterval();

            // build line
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);

            // One summary row per channel and segment.
            ResultTuple tpl = ExportEngine.StartNewResultRow();
            if (!tpl.IsOK())
            {
                return tpl;
            }

            // write channel info (well and segment )
            foreach (string info in alInfoStrings)
            {
                ExportEngine.AddContentCell(info);
            }

            // FPDuration always writes two cells, filled or blank, to match its two header
            // columns.
            if (conf.FPDuration)
            {
                if (qt != null && resultsChannel.AnalyzeQT)
                {
                    ExportEngine.AddContentCell(qt.TTimeStamp);
                    ExportEngine.AddContentCell(qt.ManuallyChanged);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.Slope)
            {
                // Averaging an empty list would throw, so no peaks yields a blank cell.
                if (peaks.Count > 0)
                {
                    // ReSharper disable twice PossibleLossOfFraction
                    ExportEngine.AddContentCell(peaks.Average(x => x.Slope));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.RRInterval)
            {
                if (rrIntervals.Count > 0)
                {
                    // The average of the long intervals comes out as a double.
                    ExportEngine.AddContentCell(rrIntervals.Average());
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.RRIntervalCV)
            {
                // A CV needs at least two intervals; with zero or one the cell is blank.
                if (rrIntervals.Count > 1)
                {
                    // The intervals are fed one by one into the statistic, and its CV property
                    // becomes the cell value.
                    Statistic stat = new Statistic();
                    foreach (long interval in rrIntervals)
                    {
                        stat.Add(interval);
                    }

                    ExportEngine.AddContentCell(stat.CV);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.PeakToPeak)
            {
                if (peaks.Count > 0)
                {
                    // Each peak's max-min difference is rescaled and truncated before averaging.
                    // For example, with unit "nV" and SignalExponent -6, a raw difference of 800
                    // becomes 800 * 10^3 = 800000.
                    ExportEngine.AddContentCell(
                        peaks.Average(
                            x => ConvertAmplitude(x.MaximumAmplitude - x.MinimumAmplitude, x.SignalExponent)));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.ActiveChannels)
            {
                // Written as the channel's IsActive value, with no conversion.
                ExportEngine.AddContentCell(dose.Wells[well].Segments[segment].Channels[channel].IsActive);
            }

            if (conf.MinMax)
            {
                // Only the first element of the returned pair is used. It is segment-wide, so
                // every channel row of the segment repeats the same value.
                var (minMax, _) = ((ResultsSegmentCardio)dose.Wells[well].Segments[segment]).GetMinMax();
                // A null min-max result means there is nothing to report, so the cell stays blank.
                if (minMax != null)
                {
                    // A fixed exponent of -12 is used here instead of a per-peak exponent. With
                    // unit "nV" the factor is 10^-3; with any other unit it is 1.
                    ExportEngine.AddContentCell(ConvertAmplitude(minMax.Difference, -12));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.ConductionVelocity)
            {
                // Peaks with a NaN velocity are dropped before averaging, so that a single NaN
                // does not turn the whole mean into NaN.
                List<NaPeak2DWithVelocity> peaks2d = ((ResultsSegmentCardio)dose.Wells[well].Segments[segment]).GetNaPeak2Ds().Where(x => !double.IsNaN(x.ConductionVelocityInCmPerSec)).ToList();
                // An empty filtered list would make Average throw, so it yields a blank cell
                // instead.
                if (peaks2d.Count > 0)
                {
                    // ReSharper disable once PossibleLossOfFraction
                    ExportEngine.AddContentCell(peaks2d.Average(x => x.ConductionVelocityInCmPerSec));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            // Closes the one summary row for this channel and segment.
            ExportEngine.FinishResultRow();

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the Spikes for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        protected virtual ResultTuple ExportSpikeChannelResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // A missing dose, segment or channel yields success with no rows.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a SpikeExportConfiguration.
            SpikeExportConfiguration conf = (SpikeExportConfiguration)ExportConfig;

            // get all results
            // ReSharper disable once PossibleNullReferenceException
            List<long> spikeTimeStamps = ((ResultsChannelNeuro)dose.Wells[well].Segments[segment].Channels[channel]).GetSpikeTimeStamps();
            // The info strings are computed once and reused for every spike row.
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);

            // write results
            foreach (long spike in spikeTimeStamps)
            {
                // One row per spike timestamp. A failed row start aborts the export.
                ResultTuple tpl = ExportEngine.StartNewResultRow();
                if (!tpl.IsOK())
                {
                    return tpl;
                }

                // write channel info (well and segment )
                foreach (string info in alInfoStrings)
                {
                    ExportEngine.AddContentCell(info);
                }

                if (conf.TimeStamps)
                {
                    // Spike timestamps are written as stored.
                    ExportEngine.AddContentCell(spike);
                }

                // The three amplitude columns are always blank here; the cells exist only to keep
                // the row aligned with the header.
                if (conf.Maximum)
                {
                    ExportEngine.AddContentCell(string.Empty);
                }

                if (conf.Minimum)
                {
                    ExportEngine.AddContentCell(string.Empty);
                }

                if (conf.PeakToPeak)
                {
                    ExportEngine.AddContentCell(string.Empty);
                }

                // Closes the row for this spike.
                ExportEngine.FinishResultRow();
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the Bursts for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportBurstResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // A missing dose, segment or channel yields success with no rows.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a BurstExportConfiguration.
            BurstExportConfiguration conf = (BurstExportConfiguration)ExportConfig;

            // get all results
            // ReSharper disable once PossibleNullReferenceException
            List<Branelor.NeuroTools.Burst> bursts = ((ResultsChannelNeuro)dose.Wells[well].Segments[segment].Channels[channel]).GetBursts();
            // The info strings are computed once and repeated on every burst row.
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);

            // write results
            foreach (Branelor.NeuroTools.Burst burst in bursts)
            {
                // One row per burst. A failed row start aborts the export.
                ResultTuple tpl = ExportEngine.StartNewResultRow();
                if (!tpl.IsOK())
                {
                    return tpl;
                }

                // write channel info (well and segment )
                foreach (string info in alInfoStrings)
                {
                    ExportEngine.AddContentCell(info);
                }

                if (conf.StartTimeStamp)
                {
                    // The burst fields are written as stored, in the same order as
                    // GenerateBurstHeader.
                    ExportEngine.AddContentCell(burst.Timestamp);
                }

                if (conf.Duration)
                {
                    ExportEngine.AddContentCell(burst.Duration);
                }

                if (conf.SpikeCount)
                {
                    ExportEngine.AddContentCell(burst.SpikeCount);
                }

                if (conf.SpikeRate)
                {
                    ExportEngine.AddContentCell(burst.SpikeFrequency);
                }

                // Closes the row for this burst.
                ExportEngine.FinishResultRow();
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the Neuro Summary for the given well and channel
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportNeuroSummaryResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // A missing dose, segment or channel yields success with no row.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment) ||
                !dose.Wells[well].Segments[segment].Channels.ContainsKey(channel))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a NeuroSummaryExportConfiguration.
            NeuroSummaryExportConfiguration conf = (NeuroSummaryExportConfiguration)ExportConfig;

            // get all results
            ResultsChannelNeuro resultChannel = (ResultsChannelNeuro)dose.Wells[well].Segments[segment].Channels[channel];

            // Spikes, bursts and inter-burst intervals of this one channel feed the single-channel
            // block.
            List<long> spikeTimeStamps = resultChannel.GetSpikeTimeStamps();
            List<Burst> bursts = resultChannel.GetBursts();
            List<long> interBurstInterval = resultChannel.GetInterBurstsIntervals();

            // build line
            List<string> alInfoStrings = GetChannelInfoLine(dose, well, segment, channel);

            // Exactly one summary row per channel and segment.
            ResultTuple tpl = ExportEngine.StartNewResultRow();
            if (!tpl.IsOK())
            {
                return tpl;
            }

            // write channel info (well and segment )
            foreach (string info in alInfoStrings)
            {
                ExportEngine.AddContentCell(info);
            }

            #region Write single channel result

            if (conf.SpikeCount)
            {
                // The spike count is written even when zero.
                ExportEngine.AddContentCell(spikeTimeStamps.Count);
            }

            if (conf.SpikeRate)
            {
                // A zero duration would divide by zero, so it yields a blank. Otherwise 1e-6 turns
                // the microsecond duration into seconds: for example, 120 spikes over 60,000,000
                // gives 120 / 60 = 2 Hz.
                if (dose.Wells[well].Segments[segment].TimeRange.Duration > 0)
                {
                    ExportEngine.AddContentCell(spikeTimeStamps.Count / (1e-6 * dose.Wells[well].Segments[segment].TimeRange.Duration));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.BurstCount)
            {
                // The burst count is written even when zero.
                ExportEngine.AddContentCell(bursts.Count);
            }

            if (conf.BurstDuration)
            {
                // Each burst average is guarded, because Average throws on an empty list.
                if (bursts.Count > 0)
                {
                    ExportEngine.AddContentCell(bursts.Average(x => x.Duration));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.BurstSpikeCount)
            {
                if (bursts.Count > 0)
                {
                    ExportEngine.AddContentCell(bursts.Average(x => x.SpikeCount));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.BurstSpikeRate)
            {
                if (bursts.Count > 0)
                {
                    ExportEngine.AddContentCell(bursts.Average(x => x.SpikeFrequency));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.PercentageSpikesInBurst)
            {
                // Percentage of this channel's spikes that fall inside bursts. For example, bursts
                // of 10 and 15 spikes out of 50 spikes give 25 * 100.0 / 50 = 50.
                if (spikeTimeStamps.Count > 0)
                {
                    // Assumes each burst's SpikeCount only counts spikes of this channel, as the
                    // percentage is taken against this channel's total.
                    int spikesInBursts = bursts.Sum(x => x.SpikeCount);
                    ExportEngine.AddContentCell(spikesInBursts * 100.0 / spikeTimeStamps.Count);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.InterburstInterval)
            {
                // An empty interval list yields a blank, since Average would throw.
                if (interBurstInterval.Count > 0)
                {
                    ExportEngine.AddContentCell(interBurstInterval.Average(x => x));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.ActiveChannels)
            {
                // Writes the channel's IsActive value as is.
                ExportEngine.AddContentCell(dose.Wells[well].Segments[segment].Channels[channel].IsActive);
            }

            #endregion

            #region Write network bursts

            // Network bursts live on the parent segment, reached through the channel. Every
            // channel row of that segment repeats the values below.
            ResultsSegmentNeuro segment4Neuro = (ResultsSegmentNeuro)resultChannel.ParentSegment;

            // Both lists are fetched even when none of the network columns is enabled.
            List<NetworkBurst> networkBursts = segment4Neuro.GetNetworkBursts();
            List<long> interNetworkBurstInterval = segment4Neuro.GetInterNetworkBurstIntervals();

            if (conf.NetworkBurstCount)
            {
                // The network-burst count is written even when zero.
                ExportEngine.AddContentCell(networkBursts.Count);
            }

            if (conf.NetworkBurstDuration)
            {
                // Each network-burst average is guarded against an empty list.
                if (networkBursts.Count > 0)
                {
                    ExportEngine.AddContentCell(networkBursts.Average(x => x.Duration));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.NetworkBurstSpikeCount)
            {
                if (networkBursts.Count > 0)
                {
                    ExportEngine.AddContentCell(networkBursts.Average(x => x.SpikeCount));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.NetworkBurstSpikeRate)
            {
                if (networkBursts.Count > 0)
                {
                    ExportEngine.AddContentCell(networkBursts.Average(x => x.SpikeFrequency));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.PercentageSpikesInNetworkBurst)
            {
                // The denominator is the spike total over every channel of the segment, not just
                // this one. For example, channels with 40 and 60 spikes and network bursts holding
                // 30 spikes give 30 * 100.0 / 100 = 30.
                int spikeCount = segment4Neuro.Channels.Values.Sum(x => ((ResultsChannelNeuro)x).GetSpikeTimeStamps().Count);

                // Both a zero spike total and an empty network-burst list produce a blank cell.
                if (spikeCount > 0 && networkBursts.Count > 0)
                {
                    int spikesInNetworkBursts = networkBursts.Sum(x => x.SpikeCount);
                    ExportEngine.AddContentCell(spikesInNetworkBursts * 100.0 / spikeCount);
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            if (conf.NetworkInterburstInterval)
            {
                // An empty interval list yields a blank, since Average would throw.
                if (interNetworkBurstInterval.Count > 0)
                {
                    ExportEngine.AddContentCell(interNetworkBurstInterval.Average(x => x));
                }
                else
                {
                    ExportEngine.AddContentCell(string.Empty);
                }
            }

            #endregion

            // Closes the summary row after both the channel block and the network block.
            ExportEngine.FinishResultRow();
            
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stub. Can be overridden to export CiPA results.
        /// </summary>
        protected virtual ResultTuple ExportCipaResults(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Returns success without writing rows, so a CiPA export from this class holds only
            // the header.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stub. Can be overridden to export Min-Max-Aggregated results.
        /// </summary>
        protected virtual ResultTuple ExportMinMaxResults(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Returns success without writing rows, so a Min-Max aggregated export from this class
            // holds only the header.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stub. Can be overridden to export Min-Max traces.
        /// </summary>
        protected virtual void ExportMinMaxTrace(Dictionary<WellIdentifier, List<int>> exportedChannels)
        {
        }

        /// <summary>
        /// Exports the Network Bursts for the given well and segment
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        private ResultTuple ExportNetworkBurstsResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Segment-level: the channel argument is ignored, and a missing well or segment
            // produces no rows.
            if (!dose.Wells.ContainsKey(well) ||
                !dose.Wells[well].Segments.ContainsKey(segment))
            {
                return ResultTuple.CreateOkTuple();
            }

            // The cast ties this exporter to a NetworkBurstsExportConfiguration.
            NetworkBurstsExportConfiguration conf = (NetworkBurstsExportConfiguration)ExportConfig;

            // The segment is cast to ResultsSegmentNeuro, so a segment of another kind makes this
            // throw.
            List<NetworkBurst> networkBursts = ((ResultsSegmentNeuro)dose.Wells[well].Segments[segment]).GetNetworkBursts();
            // Segment info only, matching the header that starts with the well columns.
            List<string> alInfoStrings = GetSegmentInfoLine(dose, well, segment);

            // write results
            foreach (NetworkBurst burst in networkBursts)
            {
                // One row per network burst. A failed row start aborts the export.
                ResultTuple tpl = ExportEngine.StartNewResultRow();
                if (!tpl.IsOK())
                {
                    return tpl;
                }

                // write segment info
                foreach (string info in alInfoStrings)
                {
                    ExportEngine.AddContentCell(info);
                }

                if (conf.StartTimeStamp)
                {
                    ExportEngine.AddContentCell(burst.Timestamp);
                }

                if (conf.Duration)
                {
                    ExportEngine.AddContentCell(burst.Duration);
                }

                if (conf.SpikeCount)
                {
                    ExportEngine.AddContentCell(burst.SpikeCount);
                }

                if (conf.SpikeRate)
                {
                    ExportEngine.AddContentCell(burst.SpikeFrequency);
                }

                // Closes the row for this network burst.
                ExportEngine.FinishResultRow();
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stub. Can be overridden to export PSTH results.
        /// </summary>
        protected virtual ResultTuple ExportPSTHResult(ResultsDose dose, WellIdentifier well, int segment, int channel)
        {
            // Returns success without writing rows, so a PSTH export from this class holds only
            // the header.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Returns info strings containing well, segment and channel infos
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="channel">identifier for the channel</param>
        /// <param name="useSegment">identifier if segment should be included in the header</param>
        protected virtual List<string> GetChannelInfoLine(ResultsDose dose, WellIdentifier well, int segment, int channel, bool useSegment = true)
        {
            // The first two cells are the channel number and the label of the plate electrode with
            // that channel ID. They match the Channel ID and Channel Label header columns.
            List<string> alInfoStrings = new List<string>
            {
                channel.ToString(),
                Plate.GetElectrode(channel).Label
            };

            // Appends the six well, compound and dose strings, giving eight leading cells per
            // channel row.
            alInfoStrings.AddRange(GetSegmentInfoLine(dose, well, segment, useSegment));
            return alInfoStrings;
        }

        /// <summary>
        /// Returns info strings containing well and segment infos
        /// </summary>
        /// <param name="dose">dose instance</param>
        /// <param name="well">identifier for the well</param>
        /// <param name="segment">identifier for the segment</param>
        /// <param name="useSegment">identifier if segment should be included in the header</param>
        protected virtual List<string> GetSegmentInfoLine(ResultsDose dose, WellIdentifier well, int segment, bool useSegment = true)
        {
            // The compound lookup goes by the well's numeric ID.
            Compound compound = GetCompoundForWell(well.ID);

            List<string> alInfoStrings = new List<string>();

            // The well ID and the plate's label for that well fill the first two well columns.
            alInfoStrings.Add(well.ID.ToString());
            alInfoStrings.Add(Plate.Wells[well.ID].Label);

            // These come from the compound found for the well, or from the Compound(-1) fallback
            // when none lists it.
            alInfoStrings.Add(compound.CompoundID);
            alInfoStrings.Add(compound.CompoundName);

            // Control and washout doses are not numbers: the dose column gets 0 and the label
            // column gets the raw label.
            if (dose.Dose == DilutionSeries.ControlLabel || dose.Dose == DilutionSeries.WashOutLabel)
            {
                alInfoStrings.Add("0");
                alInfoStrings.Add(dose.Dose);
            }
            else
            {
                // Other labels are parsed into a long. A failed parse leaves the dose column blank
                // instead of failing the export.
                ResultTuple tpl = Branelor.Tools.Convert.TryConvertDose(dose.Dose, out long convDose);
                alInfoStrings.Add(tpl.IsOK() ? convDose.ToString() : string.Empty);
                // Double quotes in the label are doubled, the way quoted CSV fields escape them.
                alInfoStrings.Add(dose.Dose.Replace("\"", "\"\""));
            }

            return alInfoStrings;
        }

        /// <summary>
        /// Scans every compound. If several compounds list the well, the last one in the list wins.
        /// </summary>
        private Compound GetCompoundForWell(int wellID)
        {
            // Fallback used when no compound lists the well, so callers never receive null.
            Compound compound = new Compound(-1);
            foreach (Compound comp in Compounds)
            {
                // Does not stop at the first match, which is why a later compound overrides an
                // earlier one.
                if (comp.WellIDs.Contains(wellID))
                {
                    compound = comp;
                }
            }

            return compound;
        }

        /// <summary>
        /// Returns 10 raised to (signalExponent minus the target exponent). For example, with "nV"
        /// the target is -9, so a signal exponent of -12 gives 10^-3 and a raw 5000 becomes 5.
        /// </summary>
        public double GetCorrectionFactor(int signalExponent)
        {
            // result should be multiplied by this factor to get amplitude values in the chosen target unit            
            int defaultExponent = -12;

            // An exact, case-sensitive match on "nV". Every other string keeps -12.
            if (VoltageUnit == "nV")
            {
                defaultExponent = -9;
            }

            // A positive difference enlarges values and a negative one shrinks them; equal
            // exponents give 1.
            double corrFactor = Math.Pow(10, signalExponent - defaultExponent);

            return corrFactor;
        }

        /// <summary>
        /// Scales a raw amplitude into VoltageUnit and returns a whole number.
        /// </summary>
        protected long ConvertAmplitude(long amplitude, int signalExponent)
        {
            // The cast to long truncates toward zero. For example, 1499 * 10^-3 = 1.499 becomes 1,
            // and -1.499 becomes -1.
            return (long)(amplitude * GetCorrectionFactor(signalExponent));
        }
    }
}
