/*
 * Writes analysis results as comma-separated text to a caller-supplied StreamWriter, in one of
 * several layouts chosen by the export type in ExportConfig. Write picks a matching pair of
 * delegates: one builds the header line, and the other emits rows for a single dose, well and
 * channel. WriteResults then walks compounds, wells, channels and doses in that order and calls
 * the row exporter. Every row begins with the same identifying columns (channel, electrode, well,
 * compound, dose), followed by the measures the configuration turns on. Amplitudes are rescaled to
 * VoltageUnit, and fractional values are rounded with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    using Branelor.Multiwell.Cardio;

    /// <summary>
    /// Callers set all properties before calling Write. Writer must be open, and the concrete type
    /// of ExportConfig must match its ExportType, because every header and row method casts
    /// ExportConfig to one specific configuration class.
    /// </summary>
    public class CSVExporter
	{
		/// <summary>
		/// The exporter writes lines to this writer but never flushes, closes or disposes it. The
		/// caller owns its lifetime.
		/// </summary>
		public StreamWriter Writer { get; set; }
		public Results.Results Results { get; set; }
		/// <summary>
		/// Supplies electrode labels by channel and well labels and recording electrodes by well
		/// ID, for both headers and rows.
		/// </summary>
		public InfoPlate Plate { get; set; }
		public ExportConfiguration ExportConfig { get; set; }
		/// <summary>
		/// Searched by GetCompoundForWell to fill the compound ID and name columns. It must not be
		/// null once rows are written.
		/// </summary>
		public List<Settings.Compound> Compounds { get; set; }
        /// <summary>
        /// Unit text placed in amplitude column headers. It also selects the target scale in
        /// GetCorrectionFactor, where only "nV" is treated specially.
        /// </summary>
        public string VoltageUnit { get; set; }

		/// <summary>
		/// Empty VoltageUnit is replaced with "nV" before anything else runs. This keeps the header
		/// text and the scale used by ConvertAmplitude consistent.
		/// </summary>
		public void Write()
		{
			// If the unit is missing, we use the default
			if (string.IsNullOrEmpty(VoltageUnit))
				this.VoltageUnit = "nV"; 

			DelegateGenerateHeader headerGenerator;
			DelegateExportResult resultExporter;

            // Each case pairs a header builder with the row exporter that writes the same columns
            // in the same order. If one of them changes without the other, columns will no longer
            // line up.
            switch(ExportConfig.ExportType)
            {
				case ExportConfiguration.enExportType.Heartbeat:
                {
                    headerGenerator = this.GenerateHeartbeatHeader;
                    resultExporter = this.ExportHeartbeatChannelResult;
                    break;
                }

                case ExportConfiguration.enExportType.Heartbeat2D:
                {
                    headerGenerator = this.GenerateHeartbeat2DHeader;
                    resultExporter = this.ExportHeartbeat2DResult;
                    break;
                }

                case ExportConfiguration.enExportType.QTInterval:
                {
                    headerGenerator = this.GenerateQTIntervalHeader;
                    resultExporter = this.ExportQTChannelResult;
                    break;
                }

                case ExportConfiguration.enExportType.CardioSummary:
                {
                    headerGenerator = this.GenerateCardioSummaryHeader;
                    resultExporter = this.ExportCardioSummaryResult;
                    break;
                }

                case ExportConfiguration.enExportType.Spikes:
                {
                    headerGenerator = this.GenerateSpikeHeader;
                    resultExporter  = this.ExportSpikeChannelResult;
                    break;
                }

                case ExportConfiguration.enExportType.Bursts:
                {
                    headerGenerator = this.GenerateBurstHeader;
                    resultExporter  = this.ExportBurstResult;
                    break;
                }

                case ExportConfiguration.enExportType.NeuroSummary:
                {
                    headerGenerator = this.GenerateNeuroSummaryHeader;
                    resultExporter  = this.ExportNeuroSummaryResult;
                    break;
                }

                case ExportConfiguration.enExportType.Cipa:
                {
                    headerGenerator = this.GenerateCipaHeader;
                    resultExporter = this.ExportCipaResults;
                    break;
                }

                case ExportConfiguration.enExportType.MinMaxAggregated:
                {
                    headerGenerator = this.GenerateMinMaxAggregatedHeader;
                    resultExporter = this.ExportMinMaxResults;
                    break;
                }

                // The trace export writes its own output and returns early, so no header is
                // produced by WriteHeader in this mode.
                case ExportConfiguration.enExportType.MinMaxTrace:
                {
                    this.ExportMinMaxTrace(ExportConfig.ExportedChannels);
                    return;
                }

                case ExportConfiguration.enExportType.NetworkBursts:
                {
                    headerGenerator = this.GenerateNetworkBurstsHeader;
                    resultExporter  = this.ExportNetworkBurstsResult;
                    break;
                }

                // An export type not listed here throws before anything is written to Writer.
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            // The header must come before the rows. The two calls share no state other than the
            // configuration and VoltageUnit.
            WriteHeader(headerGenerator);

            WriteResults(resultExporter);
		}

		private void WriteHeader(DelegateGenerateHeader headerGenerator)
        {
            Writer.WriteLine(headerGenerator());
        }

        /// <summary>
        /// Rows are grouped per compound, then per well, then per channel, with all doses of that
        /// compound written back to back for each channel. Example: two doses and channels 3 and 5
        /// give rows (3, dose A), (3, dose B), (5, dose A), (5, dose B).
        /// </summary>
        private void WriteResults(DelegateExportResult exporter)
        {
            foreach(ResultsCompound compound in Results.Compounds.Values)
            {
                // A compound with no doses contributes no rows, and skipping it here also avoids
                // calling First on an empty collection.
                if (compound.Doses.Count==0)
                    continue;

                // The first dose decides which wells are visited. A well that appears only in
                // later doses of the compound is not exported.
                var firstDoseItem = compound.Doses.First();
                var firstDose     = firstDoseItem.Value;

                foreach (WellIdentifier well in firstDose.Wells.Keys)
                {
                    if (ExportConfig.ExportedChannels.ContainsKey(well))
                    {
                        // Two-dimensional and network-burst layouts are per well, not per channel.
                        // Their exporters receive -1 as the channel and are called once per dose,
                        // whatever channel list is configured.
                        if (ExportConfig is Heartbeat2DExportConfiguration
                            || ExportConfig is NetworkBurstsExportConfiguration)
                        {
                            foreach(ResultsDose dose in compound.Doses.Values)
                            {
                                exporter(dose, well, -1);
                            }

                            continue;
                        }

                        foreach (int channel in ExportConfig.ExportedChannels[well])
                        {
                            foreach(ResultsDose dose in compound.Doses.Values)
                            {
                                exporter(dose, well, channel);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Writes one row per detected Na peak of the channel. The identifying prefix is built once
		/// and reused, so each row is that prefix plus the enabled peak columns in the header's
		/// order.
		/// </summary>
		private void ExportHeartbeatChannelResult(ResultsDose dose, WellIdentifier well, int channel)
		{
			// A dose or channel missing from the result set produces no rows, not an error. This
			// matters because wells were taken from the first dose only.
			if (!dose.Wells.ContainsKey(well))
			    return;
			if (!dose.Wells[well].Channels.ContainsKey(channel))
			    return;

            var config = (HeartbeatExportConfiguration) ExportConfig;

			// Assumes the channel result is a cardio channel. Any other channel type makes this
			// cast throw.
			var naPeaks = ((ResultsChannelCardio) dose.Wells[well].Channels[channel]).GetNaPeaks();
			var rrIntervals = ((ResultsChannelCardio)dose.Wells[well].Channels[channel]).GetRRIntervals();

            string output = GetChannelInfoLine(dose, well, channel);

            for(int i=0; i<naPeaks.Count; ++i)
            {
                string localOutput = output;

                if (config.Maximum)
                {
                    localOutput += ("," + naPeaks[i].MaximumTimeStamp);
                    // Raw amplitudes are rescaled by the peak's own signal exponent, so peaks
                    // recorded at different scales end up in the same unit.
                    localOutput += ("," + ConvertAmplitude(naPeaks[i].MaximumAmplitude, naPeaks[i].SignalExponent));
                }

                if (config.Minimum)
                {
                    localOutput += ("," + naPeaks[i].MinimumTimeStamp);
                    localOutput += ("," + ConvertAmplitude(naPeaks[i].MinimumAmplitude, naPeaks[i].SignalExponent));
                }

                if (config.PeakToPeakAmplitude)
                {
                    localOutput += ("," + ConvertAmplitude(naPeaks[i].AmplitudePeakToPeak, naPeaks[i].SignalExponent));
                }

                if (config.PeakToPeakDuration)
                {
                    localOutput += ("," + naPeaks[i].DurationPeakToPeak);
                }

                if (config.PeakToPeakSlope)
                {
                    localOutput += ("," + DoubleToString(naPeaks[i].SlopePeakToPeak, 3));
                }

                if (config.MaxSlope)
                {
                    localOutput += ("," + DoubleToString(naPeaks[i].Slope, 3));
                    localOutput += ("," + naPeaks[i].SlopeAtTimeStamp);
                    localOutput += ("," + ConvertAmplitude(naPeaks[i].SlopeAtAmplitude, naPeaks[i].SignalExponent));
                }

                // The delimiter is always written so the column exists. The value is left empty
                // for the first peak, and row i takes rrIntervals[i-1]. Example: three peaks and
                // two intervals give an empty cell, then interval 0, then interval 1.
                if (config.RRInterval)
                {
                    localOutput += ",";

                    if (i>0)
                        localOutput += (rrIntervals[i-1]);
                }

                Writer.WriteLine(localOutput);
            }
		}

	    /// <summary>
	    /// Writes one row per two-dimensional heartbeat of the well. Channel is ignored; it arrives
	    /// as -1 from WriteResults.
	    /// </summary>
	    protected virtual void ExportHeartbeat2DResult(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        if (!dose.Wells.ContainsKey(well))
	            return;

	        var config = (Heartbeat2DExportConfiguration) ExportConfig;

            var naPeaks = ((ResultsWellCardio)dose.Wells[well]).GetNaPeak2Ds();

	        string output = GetWellInfoLine(dose, well);

            foreach (var naPeak in naPeaks)
	        {
	            string localOutput = output;

                localOutput += ("," + naPeak.TimeStamp);

                if (config.ConductionVelocity)
	                localOutput += ("," + DoubleToString(naPeak.ConductionVelocityInCmPerSec, 3));

                if (config.NumberOfActiveElectrodes)
                    localOutput += ("," + naPeak.Peak2D.Latencies.Count);

                // One column per recording electrode of this well. The header builds these columns
                // from the first well's electrodes, so rows line up only when every well lists the
                // same electrodes in the same order.
                if (config.ElectrodeLatencies)
	            {
	                foreach (InfoElectrode infoElectrode in Plate.Wells[well.ID].RecordingElectrodes)
	                {
	                    localOutput += ",";

	                    var channelID = infoElectrode.ChannelID;

                        // An empty cell is written when an electrode has no latency or a negative
                        // one. The comma before it is still written, keeping later columns
                        // aligned.
                        if (naPeak.Peak2D.Latencies.ContainsKey(channelID) && naPeak.Peak2D.Latencies[channelID] >= 0L)
                            localOutput += (naPeak.Peak2D.Latencies[channelID]);
                    }
	            }

                Writer.WriteLine(localOutput);
            }
	    }

        /// <summary>
        /// Writes exactly one row per channel and dose, even when no QT result exists, so every
        /// channel shows up in the file.
        /// </summary>
        private void ExportQTChannelResult(ResultsDose dose, WellIdentifier well, int channel)
		{
			if (!dose.Wells.ContainsKey(well))
			    return;
			if (!dose.Wells[well].Channels.ContainsKey(channel))
			    return;

            var config = (QTIntervalExportConfiguration) ExportConfig;

			var qt = ((ResultsChannelCardio)dose.Wells[well].Channels[channel]).GetSelectedQTInterval();
            string output = GetChannelInfoLine(dose, well, channel);

		    // Without a selected QT interval, or with QT analysis off for the channel, the row is
		    // padded with empty cells. One comma covers the always-present "Manually Changed"
		    // column, and one more is added for each optional column that is enabled, matching the
		    // header's count.
		    if (qt == null || !((ResultsChannelCardio)dose.Wells[well].Channels[channel]).AnalyzeQT)
		    {
                output += ",";
                if (config.QTTimeStamp)
		            output += ",";
		        if (config.QTAmplitude)
		            output += ",";

                Writer.WriteLine(output);
                return;
		    }

		    if (config.QTTimeStamp)
                output += ("," + qt.TTimeStamp);
            if (config.QTAmplitude)
                output += ("," + ConvertAmplitude(qt.TAmplitude, qt.SignalExponent));
		    output += ("," + qt.ManuallyChanged);

            Writer.WriteLine(output);
        }

        /// <summary>
        /// Writes one summary row per channel and dose. Each enabled measure always adds exactly
        /// one delimiter, with an empty cell when there is no data, so the columns keep matching
        /// GenerateCardioSummaryHeader.
        /// </summary>
        private void ExportCardioSummaryResult(ResultsDose dose, WellIdentifier well, int channel)
		{
			if (!dose.Wells.ContainsKey(well))
			    return;
			if (!dose.Wells[well].Channels.ContainsKey(channel))
			    return;

            var config = (CardioSummaryExportConfiguration) ExportConfig;

            ResultsChannelCardio resultsChannel = (ResultsChannelCardio)dose.Wells[well].Channels[channel];
			var naPeaks = resultsChannel.GetNaPeaks();
			var rrIntervals = resultsChannel.GetRRIntervals();
			var qt = resultsChannel.GetSelectedQTInterval();
		    string output = GetChannelInfoLine(dose, well, channel);

            if (config.FPDuration)
            {
                output += ",";
                // The FPDuration block always fills two columns: either timestamp and manual flag,
                // or two empty cells.
                if(qt!=null && resultsChannel.AnalyzeQT)
                {
                    output += (qt.TTimeStamp + ",");
                    output += (qt.ManuallyChanged);
                }
                else
                    output += (",");
            }

            if (config.Slope)
            {
                output += ",";
                if (naPeaks.Count > 0)
                    output += (DoubleToString(naPeaks.Average(x => x.Slope),3));
            }

            if (config.RRInterval)
            {
                output += ",";
                if (rrIntervals.Count>0)
                    output +=(DoubleToString(rrIntervals.Average(),3));
            }

            if (config.RRIntervalCV)
            {
                output += ",";
                // A coefficient of variation needs at least two intervals. With one or none, the
                // cell stays empty.
                if (rrIntervals.Count>1)
                {
                    var statisticAnalyser = new Statistic();
                    foreach (var rr in rrIntervals)
                    {
                        statisticAnalyser.Add(rr);
                    }
                    output +=(DoubleToString(statisticAnalyser.CV,4));
                }
            }

            if (config.PeakToPeak)
            {
                output += ",";
                if (naPeaks.Count > 0)
                    output += (DoubleToString(naPeaks.Average(x => ConvertAmplitude(x.MaximumAmplitude - x.MinimumAmplitude, x.SignalExponent)),3));
            }

            if (config.ActiveChannels)
            {
                output += ("," + resultsChannel.IsActive);			
            }

            if (config.MinMax)
            {
                // Uses well-level data, so every channel row of the same well and dose carries the
                // same value. It is rescaled as if recorded with exponent -12.
                var minmaxPair = ((ResultsWellCardio)dose.Wells[well]).GetMinMax();

                output += ",";
                if (minmaxPair.Item1 != null)
                    output += (ConvertAmplitude(minmaxPair.Item1.Difference, -12));
            }

            if (config.ConductionVelocity)
            {
                var naPeak2Ds = ((ResultsWellCardio)dose.Wells[well]).GetNaPeak2Ds();
                // Peaks whose velocity is NaN are dropped before averaging. If none remain, the
                // cell is empty.
                var validPeaks= naPeak2Ds.Where(x => !double.IsNaN(x.ConductionVelocityInCmPerSec)).ToList();

                output += ",";
                if (validPeaks.Count > 0)
                    output += (DoubleToString(validPeaks.Average(x => x.ConductionVelocityInCmPerSec), 3));
            }

			Writer.WriteLine(output);
		}

	    /// <summary>
	    /// Writes one row per spike time stamp of the channel, which must be a neuro channel. Only
	    /// the timestamp holds a value; the other enabled columns are produced by
	    /// GetSpikeInfoFromTimestamp.
	    /// </summary>
	    protected virtual void ExportSpikeChannelResult(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        if (!dose.Wells.ContainsKey(well))
	            return;
	        if (!dose.Wells[well].Channels.ContainsKey(channel))
	            return;

            var config = (SpikeExportConfiguration) ExportConfig;

	        var spikeTimeStamps = ((ResultsChannelNeuro) dose.Wells[well].Channels[channel]).GetSpikeTimeStamps();

	        var output = GetChannelInfoLine(dose, well, channel);

	        foreach (var timeStamp in spikeTimeStamps)
	        {
	            string localOutput = output;

	            localOutput += GetSpikeInfoFromTimestamp(config, timeStamp);

                Writer.WriteLine(localOutput);
	        }
	    }

	    /// <summary>
	    /// Returns the suffix for one spike row. Each enabled column contributes a leading comma,
	    /// so the number of cells always matches GenerateSpikeHeader, and the amplitude cells are
	    /// empty.
	    /// </summary>
	    protected string GetSpikeInfoFromTimestamp(SpikeExportConfiguration config, long timeStamp)
	    {
	        string output = "";

            if (config.TimeStamps)
                output += ("," + timeStamp);

            if (config.Maximum)
                output += ",";

            if (config.Minimum)
                output += ",";

            if (config.PeakToPeak)
                output += ","; // Empty because it's not yet computed

            return output;
        }

	    /// <summary>
	    /// Writes one row per burst detected on the channel, with the enabled columns in the same
	    /// order as GenerateBurstHeader.
	    /// </summary>
	    private void ExportBurstResult(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        if (!dose.Wells.ContainsKey(well))
	            return;
	        if (!dose.Wells[well].Channels.ContainsKey(channel))
	            return;

            var config = (BurstExportConfiguration) ExportConfig;

	        var bursts = ((ResultsChannelNeuro)dose.Wells[well].Channels[channel]).GetBursts();
	        var output = GetChannelInfoLine(dose, well, channel);

	        foreach(var burst in bursts)
	        {
                string localOutput = output;

                if (config.StartTimeStamp)
                    localOutput += ("," + burst.Timestamp);

                if (config.Duration)
                    localOutput += ("," + burst.Duration);

                if (config.SpikeCount)
                    localOutput += ("," + burst.SpikeCount);
                
                if (config.SpikeRate)
                    localOutput += ("," + DoubleToString(burst.SpikeFrequency, 3));

                Writer.WriteLine(localOutput);
	        }
	    }

	    /// <summary>
	    /// Writes one summary row per channel and dose. Channel-level statistics come first, then
	    /// statistics from the parent well. Each enabled measure adds one delimiter, leaving the
	    /// cell empty when its input is empty.
	    /// </summary>
	    private void ExportNeuroSummaryResult(ResultsDose dose, WellIdentifier well, int channel)
		{
			if (!dose.Wells.ContainsKey(well))
			    return;
			if (!dose.Wells[well].Channels.ContainsKey(channel))
			    return;

            var config = (NeuroSummaryExportConfiguration) ExportConfig;

			var resultsChannel = (ResultsChannelNeuro) dose.Wells[well].Channels[channel];
			var spikeTimeStamps = resultsChannel.GetSpikeTimeStamps();
			var bursts = resultsChannel.GetBursts();
            var interBurstIntervals = resultsChannel.GetInterBurstsIntervals();
			string output = GetChannelInfoLine(dose, well, channel);

            if (config.SpikeCount)
                output += ("," + spikeTimeStamps.Count);

            if (config.SpikeRate)
            {
                output += ",";
                // Duration is treated as microseconds and converted to seconds. Example: 300
                // spikes over 60,000,000 gives 300 / 60 = 5 Hz. A zero or negative duration leaves
                // the cell empty.
                if (dose.Wells[well].DoseTimeRange.Duration > 0)
                    output += (DoubleToString((spikeTimeStamps.Count/(dose.Wells[well].DoseTimeRange.Duration*1e-6)), 3));
            }

            if (config.BurstCount)
                output += ("," + bursts.Count);

            if (config.BurstDuration)
            {
                output += ",";
                if (bursts.Count > 0)
                    output += (DoubleToString(bursts.Average(x => x.Duration), 3));
            }

            if (config.BurstSpikeCount)
            {
                output += ",";
                if (bursts.Count > 0)
                    output += (DoubleToString(bursts.Average(x => x.SpikeCount), 3));
            }

            if (config.BurstSpikeRate)
            {
                output += ",";
                if (bursts.Count > 0)
                    output += (DoubleToString(bursts.Average(x => x.SpikeFrequency), 3));
            }

            if (config.PercentageSpikesInBurst)
            {
                output += ",";
                // Percentage of this channel's spikes that fall in its bursts. Example: bursts
                // holding 40 spikes out of 200 total give 20.
                if (spikeTimeStamps.Count > 0)
                {
					var countSpikeInBurst = bursts.Sum(x => x.SpikeCount);
					output += (DoubleToString((countSpikeInBurst * 100.0 / spikeTimeStamps.Count), 3));
                }
            }

            if (config.InterburstInterval)
            {
                output += ",";
                if (interBurstIntervals.Count > 0)
					output += (DoubleToString(interBurstIntervals.Average(), 3));
            }

            if (config.ActiveChannels)
            {
                output += ("," + resultsChannel.IsActive);
            }

            // Network-burst values belong to the well, so all channel rows of one well and dose
            // repeat the same numbers.
            ResultsWellNeuro resultWell = (ResultsWellNeuro)resultsChannel.ParentWell;
			var networkBursts = resultWell.GetNetworkBursts();
            var networkInterBurstIntervals = resultWell.GetInterNetworkBurstIntervals();

		    if (config.NetworkBurstCount)
		        output += ("," + networkBursts.Count);

			if (config.NetworkBurstDuration)
			{
				output += ",";
				if (networkBursts.Count > 0)
					output += (DoubleToString(networkBursts.Average(x => x.Duration), 3));
			}

			if (config.NetworkBurstSpikeCount)
			{
				output += ",";
				if (networkBursts.Count > 0)
					output += (DoubleToString(networkBursts.Average(x => x.SpikeCount), 3));
			}

			if (config.NetworkBurstSpikeRate)
			{
				output += ",";
				if (networkBursts.Count > 0)
					output += (DoubleToString(networkBursts.Average(x => x.SpikeFrequency), 3));
			}

			if (config.PercentageSpikesInNetworkBurst)
			{
				output += ",";
				// The denominator counts spikes over every channel of the well, not just this one,
				// and casts each channel to a neuro channel.
				var allWellSpikes = resultWell.Channels.Values.Sum(x => ((ResultsChannelNeuro) x).GetSpikeTimeStamps().Count);
				if (allWellSpikes > 0 && networkBursts.Count > 0)
				{
					var totalSpikeInNetworkBurst = networkBursts.Sum(x => x.SpikeCount);
					output += (DoubleToString((totalSpikeInNetworkBurst * 100.0 / allWellSpikes), 3));
				}
			}

			if (config.NetworkInterburstInterval)
			{
				output += ",";
				if (networkInterBurstIntervals.Count > 0)
					output += (DoubleToString(networkInterBurstIntervals.Average(), 3));
			}

			Writer.WriteLine(output);
		}
        /// <summary>
        /// This class writes no rows for the Cipa layout. Being virtual, a derived class can supply
        /// them, and only the fixed header is written otherwise.
        /// </summary>
        protected virtual void ExportCipaResults(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        return;
	    }
		/// <summary>
		/// This class writes no rows for the aggregated min/max layout. A derived class can
		/// override it.
		/// </summary>
		protected virtual void ExportMinMaxResults(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        return;
	    }
		/// <summary>
		/// Called directly by Write instead of through the header-and-rows path. It gets the
		/// configured channel map per well, and this class writes nothing for it.
		/// </summary>
		protected virtual void ExportMinMaxTrace(Dictionary<WellIdentifier, List<int>> exportedChannels)
	    {
	        return;
	    }

        /// <summary>
        /// Writes one row per network burst of the well. Like the 2D heartbeat export it works per
        /// well and ignores the channel argument.
        /// </summary>
        private void ExportNetworkBurstsResult(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        if (!dose.Wells.ContainsKey(well))
	            return;

            var config = (NetworkBurstsExportConfiguration) ExportConfig;

	        var networkBursts = ((ResultsWellNeuro)dose.Wells[well]).GetNetworkBursts();
	        var output = GetWellInfoLine(dose, well);

	        foreach(var networkBurst in networkBursts)
	        {
                string localOutput = output;

                if (config.StartTimeStamp)
                    localOutput += ("," + networkBurst.Timestamp);

                if (config.Duration)
                    localOutput += ("," + networkBurst.Duration);

                if (config.SpikeCount)
                    localOutput += ("," + networkBurst.SpikeCount);
                
                if (config.SpikeRate)
                    localOutput += ("," + DoubleToString(networkBurst.SpikeFrequency, 3));

                Writer.WriteLine(localOutput);
	        }
	    }

        /// <summary>
        /// Produces the leading columns shared by per-channel layouts: channel number, electrode
        /// label, then the well columns. This order matches GenerateBaseHeader.
        /// </summary>
        protected virtual string GetChannelInfoLine(ResultsDose dose, WellIdentifier well, int channel)
	    {
	        return channel + "," +
                   Plate.GetElectrode(channel).Label + "," +
                   GetWellInfoLine(dose, well);
	    }

        /// <summary>
        /// Produces six cells: well ID, well label, quoted compound ID, quoted compound name, dose
        /// in pM and quoted dose label. This matches Generate2DBaseHeader.
        /// </summary>
        protected virtual string GetWellInfoLine(ResultsDose dose, WellIdentifier well)
	    {
	        var compound = GetCompoundForWell(well.ID);

			var output = well.ID + ",";
			output +=  Plate.Wells[well.ID].Label+ ",";
			output +=  "\"" + compound.CompoundID + "\"" + ",";
			output +=  "\"" + compound.CompoundName+ "\"" + ",";

			// Control and wash-out doses write 0 in the numeric column and keep their label as
			// written.
			if (dose.Dose == DilutionSeries.ControlLabel || dose.Dose == DilutionSeries.WashOutLabel)
			{
				output += 0 + ",";
				output +=  "\"" + dose.Dose + "\"";
			}
			else
			{
				long doseInPm;
				// Other labels are converted to picomolar. If the conversion fails, the numeric
				// cell is left empty while the label is still written.
				if (Tools.Convert.TryConvertDose(dose.Dose, out doseInPm).IsOK())
				    output += doseInPm;
				output += ",";
				// Embedded double quotes are doubled, so a label containing a quote stays a single
				// CSV field.
				output +=  "\"" + dose.Dose.Replace("\"", "\"\"") + "\"";
			}

			return output;
	    }

        /// <summary>
        /// Rounds halves away from zero, so with zero places 2.5 becomes 3 and -2.5 becomes -3. The
        /// invariant culture keeps a dot as the decimal separator whatever the machine's locale.
        /// </summary>
        protected string DoubleToString(double originalDouble, int decimalPlaces)
        {
            return Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Column titles for GetChannelInfoLine: two channel columns followed by the six well
        /// columns.
        /// </summary>
        private string GenerateBaseHeader()
        {
            return "\"Channel ID\"" + ",\"Channel Label\"," + Generate2DBaseHeader();
        }

        protected virtual string Generate2DBaseHeader()
		{
			return "\"Well ID\"" + ",\"Well Label\"" + ",\"Compound ID\"" + ",\"Compound Name\"" + ",\"Dose [pM]\"" +",\"Dose Label\"";
		}

        private string GenerateHeartbeatHeader()
        {
            var config = (HeartbeatExportConfiguration) ExportConfig;

            string output = GenerateBaseHeader();
			if (config.Maximum)
			{
				output += ",\"Maximum Timestamp [µs]\"";
				output += ",\"Maximum Amplitude [" + VoltageUnit + "]\"";
			}
			if (config.Minimum)
			{
				output += ",\"Minimum Timestamp [µs]\"";
				output += ",\"Minimum Amplitude [" + VoltageUnit + "]\"";
			}
			if (config.PeakToPeakAmplitude) output += ",\"Peak-to-Peak Amplitude [" + VoltageUnit + "]\"";
			if (config.PeakToPeakDuration) output += ",\"Peak-to-Peak Duration [µs]\"";
			if (config.PeakToPeakSlope) output += ",\"Peak-to-Peak Slope [V/s]\"";
			if (config.MaxSlope)
			{
				output += ",\"Max. Slope [V/s]\"";
				output += ",\"Max. Slope Timestamp [µs]\"";
				output += ",\"Max. Slope Amplitude [" + VoltageUnit + "]\"";
			}
			if (config.RRInterval) output += ",\"RR Interval [µs]\"";

            return output;
        }

        /// <summary>
        /// The per-electrode latency titles come from the first well in Plate.Wells. This needs at
        /// least one well, and the rows assume every well has the same electrode list.
        /// </summary>
        protected virtual string GenerateHeartbeat2DHeader()
        {
            var config = (Heartbeat2DExportConfiguration) ExportConfig;

            var output = Generate2DBaseHeader();

            output += ",\"Heartbeat Timestamp [µs]\"";

            if (config.ConductionVelocity)
                output += ",\"Conduction Velocity [cm/s]\"";

            if (config.NumberOfActiveElectrodes)
                output += ",\"Active Electrodes\"";

            if (config.ElectrodeLatencies)
            {
                foreach(InfoElectrode infoElectrode in Plate.Wells.Values.First().RecordingElectrodes)
                {
                    output += ",\"El." + infoElectrode.Label + " Latency [µs]\"";
                }
            }

            return output;
        }

        /// <summary>
        /// "Manually Changed" is always present, and ExportQTChannelResult fills or pads it in
        /// every case.
        /// </summary>
        private string GenerateQTIntervalHeader()
        {
            var config = (QTIntervalExportConfiguration) ExportConfig;

            string output = GenerateBaseHeader();
			if (config.QTTimeStamp)
				output += ",\"T Detection Timestamp [µs]\"";
			if (config.QTAmplitude)
				output += ",\"T Detection Amplitude [" + VoltageUnit + "]\"";
			output += ",\"Manually Changed\"";

            return output;
        }

        /// <summary>
        /// FPDuration adds two titles because the row method writes both the timestamp and the
        /// manual flag for it.
        /// </summary>
        private string GenerateCardioSummaryHeader()
        {
            var config = (CardioSummaryExportConfiguration) ExportConfig;

            string output = GenerateBaseHeader();

            if (config.FPDuration)
            {
                output += ",\"T Detection Timestamp [µs]\"";
                output += ",\"Manually Changed\"";
            }

            if (config.Slope)
                output += ",\"Mean Slope [V/s]\"";

            if (config.RRInterval)
                output += ",\"Mean RR Interval [µs]\"";

            if (config.RRIntervalCV)
                output += ",\"RR Interval CV\"";

            if (config.PeakToPeak)
                output += ",\"Mean Peak-to-Peak Amplitude [" + VoltageUnit + "]\"";

            if (config.ActiveChannels)
                output += ",\"Active Channel\"";

            if (config.MinMax)
                output += ",\"Max-Min difference [" + VoltageUnit + "]\"";

            if (config.ConductionVelocity)
                output += ",\"Mean Conduction Velocity [cm/s]\"";

            return output;
        }

	    private string GenerateSpikeHeader()
	    {
	        var config = (SpikeExportConfiguration) ExportConfig;

            var output = GenerateBaseHeader();

            if (config.TimeStamps)
                output += ",\"Timestamp [µs]\"";

            if (config.Maximum)
                output += ",\"Maximum Amplitude [" + VoltageUnit + "]\"";

            if (config.Minimum)
                output += ",\"Minimum Amplitude [" + VoltageUnit + "]\"";

            if (config.PeakToPeak)
                output += ",\"Peak-to-peak Amplitude [" + VoltageUnit + "]\"";

            return output;
        }

	    private string GenerateBurstHeader()
	    {
            var config = (BurstExportConfiguration) ExportConfig;

            var output = GenerateBaseHeader();

            if (config.StartTimeStamp)
                output += ",\"Start timestamp [µs]\"";

            if (config.Duration)
                output += ",\"Duration [µs]\"";

            if (config.SpikeCount)
                output += ",\"Spike Count\"";

            if (config.SpikeRate)
                output += ",\"Spike Frequency [Hz]\"";

            return output;
        }

        private string GenerateNeuroSummaryHeader()
		{
            var config = (NeuroSummaryExportConfiguration) ExportConfig;

            var output = GenerateBaseHeader();

            if (config.SpikeCount)
                output += ",\"Spike Count\"";

            if (config.SpikeRate)
                output += ",\"Spike Rate [Hz]\"";

            if (config.BurstCount)
                output += ",\"Burst Count\"";

            if (config.BurstDuration)
                output += ",\"Mean Burst Duration [µs]\"";

            if (config.BurstSpikeCount)
                output += ",\"Mean Burst Spike Count\"";

            if (config.BurstSpikeRate)
                output += ",\"Mean Burst Spike Rate [Hz]\"";

            if (config.PercentageSpikesInBurst)
                output += ",\"Percentage Spikes in Burst\"";

            if (config.InterburstInterval)
                output += ",\"Mean Interburst Interval [µs]\"";

            if (config.ActiveChannels)
                output += ",\"Active Channel\"";

            if (config.NetworkBurstCount)
                output += ",\"Network Burst Count\"";

			if (config.NetworkBurstDuration)
				output += ",\"Mean Network Burst Duration [µs]\"";

			if (config.NetworkBurstSpikeCount)
				output += ",\"Mean Network Burst Spike Count\"";

			if (config.NetworkBurstSpikeRate)
				output += ",\"Mean Network Burst Spike Rate [Hz]\"";

			if (config.PercentageSpikesInNetworkBurst)
				output += ",\"Percentage Spikes in Network Burst\"";

			if (config.NetworkInterburstInterval)
				output += ",\"Mean Network Interburst Interval [µs]\"";

			return output;
		}

        /// <summary>
        /// A fixed column list that does not depend on any configuration flags.
        /// </summary>
        private string GenerateCipaHeader()
        {
            var config = (CipaExportConfiguration) ExportConfig;

            string output = "\"Filename\"" +
                            ",\"Test Site\"" +
                            ",\"Cell Type\"" +
                            ",\"Platform\"" +
                            ",\"Plate Number\"" +
                            ",\"Well Row\"" +
                            ",\"Well Col\"" +
                            ",\"Concentration\"" +
                            ",\"Compound ID\"" +
                            ",\"Dosing Condition\"" +
                            ",\"Beat Period (ms)\"" +
                            ",\"Beat Period CoV\"" +
                            ",\"FPD (ms)\"" +
                            ",\"Spike Amplitude (mV)\"" +
                            ",\"Arrhythmic Event (A-D, Q)\"" +
                            ",\"Number of Beats\"" +
                            ",\"Start Time (s)\"" +
                            ",\"End Time (s)\"" +
                            ",\"Electrode\"" +
                            ",\"Notes\"";
            return output;
        }

        /// <summary>
        /// "Manually Changed" is always appended after the optional columns.
        /// </summary>
        private string GenerateMinMaxAggregatedHeader()
        {
            var config = (MinMaxAggregatedExportConfiguration)ExportConfig;

            var output = Generate2DBaseHeader();
            if (config.Min)
                output += (",\"Minimum [" + VoltageUnit + "]\"");
            if (config.MinTimestamp)
                output += (",\"Minimum Timestamp [µs]\"");
            if (config.Max)
                output += (",\"Maximum [" + VoltageUnit + "]\"");
            if (config.MaxTimestamp)
                output += (",\"Maximum Timestamp [µs]\"");
            if (config.Difference)
                output += (",\"Maximum - Minimum [" + VoltageUnit + "]\"");
            if (config.Samples)
                output += (",\"Samples\"");

            output += (",\"Manually Changed\"");

            return output;
        }

	    private string GenerateNetworkBurstsHeader()
	    {
            var config = (NetworkBurstsExportConfiguration) ExportConfig;

            var output = Generate2DBaseHeader();

            if (config.StartTimeStamp)
                output += ",\"Start timestamp [µs]\"";

            if (config.Duration)
                output += ",\"Duration [µs]\"";

            if (config.SpikeCount)
                output += ",\"Spike Count\"";

            if (config.SpikeRate)
                output += ",\"Spike Frequency [Hz]\"";

            return output;
        }

		/// <summary>
		/// Returns the compound whose well list contains the ID. When several match, the last one
		/// in Compounds wins. When none match, a new Compound built with -1 is returned, so callers
		/// always get an object.
		/// </summary>
		private Settings.Compound GetCompoundForWell(int wellID)
		{
			Settings.Compound theCompound = new Settings.Compound(-1);

			foreach (var compound in Compounds)
			{
				if (compound.WellIDs.Contains(wellID))
				{
					theCompound = compound;
				}
			}

			return theCompound;
		}

        /// <summary>
        /// Returns the factor that moves an amplitude from its recorded exponent to the export
        /// unit. The target exponent is -9 for "nV" and -12 for any other unit. Example: exponent
        /// -12 in "nV" mode gives 10^(-12+9) = 0.001.
        /// </summary>
        public double GetCorrectionFactor(int signalExponent)
	    {
	        int defaultSignalExponent = -12;
	        if (VoltageUnit == "nV")
                defaultSignalExponent = -9;

            return Math.Pow(10, signalExponent - defaultSignalExponent);
        }

	    /// <summary>
	    /// The scaled value is cast back to long, which truncates toward zero. Example: 5999 at
	    /// factor 0.001 gives 5.999, written as 5.
	    /// </summary>
	    protected long ConvertAmplitude(long amplitude, int signalExponent)
	    {
	        var correctionFactor = GetCorrectionFactor(signalExponent);

	        return (long) (amplitude*correctionFactor);
	    }

	    /// <summary>
	    /// Signature shared by all row exporters. Per-well layouts receive -1 as the channel.
	    /// </summary>
	    private delegate void DelegateExportResult(ResultsDose dose, WellIdentifier well, int channel);
		/// <summary>
		/// Signature shared by all header builders. Each returns the full header line without a
		/// trailing newline.
		/// </summary>
		private delegate string DelegateGenerateHeader();
    }
}
