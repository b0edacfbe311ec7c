using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
    using GalmeNex;
    using Branelor.Multiwell.Utilities;

    /// <summary>
	/// baseclass for export configurations
	/// </summary>
    public abstract class ExportConfiguration
    {        
        /// <summary>
        /// Each concrete configuration sets exactly one of these values in its constructor, so
        /// consumers can switch on ExportType instead of testing the runtime type.
        /// </summary>
        public enum enExportType { Heartbeat, Heartbeat2D, QTInterval, CardioSummary, Spikes, Bursts, NeuroSummary, Cipa, MinMaxAggregated, MinMaxTrace, NetworkBursts, PSTH };

        /// <summary>
        /// The setter is protected so only the subclass constructors fix the type.
        /// </summary>
        public enExportType ExportType { get; protected set; }

        /// <summary>
        /// Maps each well to the channel IDs to export for that well; it is not initialised here
        /// and stays null until assigned.
        /// </summary>
        public Dictionary<WellIdentifier, List<int>> ExportedChannels { get; set; }
        
        /// <summary>
        /// Gets or sets the Plate info for export
        /// </summary>
        public InfoPlate Plate { get; set; }        
    }

    /// <summary>
    /// Class for heartbeat export configurations
    /// </summary>
    public class HeartbeatExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Each flag selects one heartbeat column; all are false by default, so nothing is exported
        /// unless a flag is set.
        /// </summary>
        public bool Maximum { get; set; }

        public bool Minimum { get; set; }

        public bool PeakToPeakAmplitude { get; set; }

        public bool PeakToPeakDuration { get; set; }

        public bool PeakToPeakSlope { get; set; }

        public bool MaxSlope { get; set; }

        public bool RRInterval { get; set; }

        /// <summary>
        /// Binds this configuration to the Heartbeat export type.
        /// </summary>
        public HeartbeatExportConfiguration()
        {
            this.ExportType = enExportType.Heartbeat;
        }
    }

    /// <summary>
    /// Class for heartbeat export configurations
    /// </summary>
    public class Heartbeat2DExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// These flags are for 2D heartbeat analysis, which is kept separate from the plain
        /// heartbeat flags.
        /// </summary>
        public bool NumberOfActiveElectrodes { get; set; }

        public bool ConductionVelocity { get; set; }

        public bool ElectrodeLatencies { get; set; }

        /// <summary>
        /// Binds this configuration to the Heartbeat2D export type.
        /// </summary>
        public Heartbeat2DExportConfiguration()
        {
            ExportType = enExportType.Heartbeat2D;
        }
    }

    /// <summary>
    /// Class for QT interval export configurations
    /// </summary>
    public class QTIntervalExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Selects whether QT timestamps and amplitudes are written; both default to false.
        /// </summary>
        public bool QTTimeStamp { get; set; }

        public bool QTAmplitude { get; set; }

        /// <summary>
        /// Binds this configuration to the QTInterval export type.
        /// </summary>
        public QTIntervalExportConfiguration()
        {
            this.ExportType = enExportType.QTInterval;
        }
    }

    /// <summary>
    /// Class for CardioSummary export configurations
    /// </summary>
    public class CardioSummaryExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Each flag selects one cardiac summary value; all default to false.
        /// </summary>
        public bool FPDuration { get; set; }

        public bool Slope { get; set; }

        public bool RRInterval { get; set; }

        public bool PeakToPeak { get; set; }

        public bool ActiveChannels { get; set; }

        public bool RRIntervalCV { get; set; }

        public bool MinMax { get; set; }

        public bool ConductionVelocity { get; set; }

        /// <summary>
        /// Binds this configuration to the CardioSummary export type.
        /// </summary>
        public CardioSummaryExportConfiguration()
        {
            this.ExportType = enExportType.CardioSummary;
        }
    }

    /// <summary>
    /// Class for Spike export configurations
    /// </summary>
    public class SpikeExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether TimeStamps should be exported.
        /// </summary>
        public bool TimeStamps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Maximum should be exported.
        /// </summary>
        public bool Maximum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Minimum should be exported.
        /// </summary>
        public bool Minimum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether PeakToPeak should be exported.
        /// </summary>
        public bool PeakToPeak { get; set; }

        /// <summary>
        /// Binds this configuration to the Spikes export type.
        /// </summary>
        public SpikeExportConfiguration()
        {
            this.ExportType = enExportType.Spikes;
        }
    }

    /// <summary>
    /// Class for Burst export configurations
    /// </summary>
    public class BurstExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether StartTimeStamp should be exported.
        /// </summary>
        public bool StartTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Duration should be exported.
        /// </summary>
        public bool Duration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SpikeCount should be exported.
        /// </summary>
        public bool SpikeCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SpikeRate should be exported.
        /// </summary>
        public bool SpikeRate { get; set; }

        /// <summary>
        /// Binds this configuration to the Bursts export type.
        /// </summary>
        public BurstExportConfiguration()
        {
            this.ExportType = enExportType.Bursts;
        }
    }

    /// <summary>
    /// Class for NeuroSummary export configurations
    /// </summary>
    public class NeuroSummaryExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Each flag selects one neuronal summary value, both single-channel and network burst
        /// values; all default to false.
        /// </summary>
        public bool SpikeCount { get; set; }

        public bool SpikeRate { get; set; }

        public bool BurstCount { get; set; }

        public bool BurstDuration { get; set; }

        public bool BurstSpikeCount { get; set; }

        public bool BurstSpikeRate { get; set; }

        public bool PercentageSpikesInBurst { get; set; }

        public bool InterburstInterval { get; set; }

        public bool NetworkBurstCount { get; set; }

        public bool NetworkBurstDuration { get; set; }

        public bool NetworkBurstSpikeCount { get; set; }

        public bool NetworkBurstSpikeRate { get; set; }

        public bool PercentageSpikesInNetworkBurst { get; set; }

        public bool NetworkInterburstInterval { get; set; }

        public bool ActiveChannels { get; set; }

        /// <summary>
        /// Binds this configuration to the NeuroSummary export type.
        /// </summary>
        public NeuroSummaryExportConfiguration()
        {
            ExportType = enExportType.NeuroSummary;
        }
    }


    /// <summary>
    /// Class for Cipa export configurations
    /// </summary>
    public class CipaExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Has no flags of its own; only the base properties and the export type apply.
        /// </summary>
        public CipaExportConfiguration()
        {
            ExportType = enExportType.Cipa;
        }
    }
    /// <summary>
    /// Class for MinMaxAggregated export configurations
    /// </summary>
    public class MinMaxAggregatedExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether to export Minumums.
        /// </summary>
        public bool Min { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether to export Minumums Timestamps.
        /// </summary>
        public bool MinTimestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export Maximums.
        /// </summary>
        public bool Max { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export Maximums Timestamps.
        /// </summary>
        public bool MaxTimestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export Difference between minimums and maximums.
        /// </summary>
        public bool Difference { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export number of samples in each aggregation period.
        /// </summary>
        public bool Samples { get; set; }

        /// <summary>
        /// Binds this configuration to the MinMaxAggregated export type.
        /// </summary>
        public MinMaxAggregatedExportConfiguration()
        {
            ExportType = enExportType.MinMaxAggregated;
        }
    }

    /// <summary>
    /// Class for MinMaxTrace export configurations
    /// </summary>
    public class MinMaxTraceExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Has no flags of its own; only the base properties and the export type apply.
        /// </summary>
        public MinMaxTraceExportConfiguration()
        {
            ExportType = enExportType.MinMaxTrace;
        }
    }

    /// <summary>
    /// Class for NetworkBurst export configurations
    /// </summary>
    public class NetworkBurstsExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether StartTimeStamp should be exported.
        /// </summary>
        public bool StartTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Duration should be exported.
        /// </summary>
        public bool Duration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SpikeCount should be exported.
        /// </summary>
        public bool SpikeCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SpikeRate should be exported.
        /// </summary>
        public bool SpikeRate { get; set; }

        /// <summary>
        /// Binds this configuration to the NetworkBursts export type.
        /// </summary>
        public NetworkBurstsExportConfiguration()
        {
            this.ExportType = enExportType.NetworkBursts;
        }
    }

    /// <summary>
    /// Class for PSTH export configurations
    /// </summary>
    public class PSTHExportConfiguration : ExportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether to export trace count data (per peristimulus recording window period)
        /// </summary>
        public bool TraceCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export total spike count data (per peristimulus recording window period)
        /// </summary>
        public bool TotalSpikeCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export mean spike count data (per peristimulus recording window period)
        /// </summary>
        public bool MeanSpikeCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export mean spike rate data (per peristimulus recording window period divided by the number of milliseconds per period
        /// </summary>
        public bool SpikesPerSecond { get; set; }

        /// <summary>
        /// Binds this configuration to the PSTH export type.
        /// </summary>
        public PSTHExportConfiguration()
        {
            this.ExportType = enExportType.PSTH;
        }
    }
}
