/*
 * Runner configurations tie one experiment and well to the analysis settings that a runner should
 * use. BaseRunnerConfig holds the experiment and well identifiers. Each subclass adds a strongly
 * typed AnalysisSettings property and fills it in SetSettings by casting the IAnalysisSettings it
 * receives, so callers can pass settings through the common interface. The list types at the end
 * are empty subclasses of one List<BaseRunnerConfig>, so they differ only by type name, and any of
 * them accepts any config.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Holds no settings itself; each subclass decides through SetSettings which settings type it
    /// stores.
    /// </summary>
    public abstract class BaseRunnerConfig
    {
        public ExperimentIdentifier ExperimentID { get; set; }
        public WellIdentifier WellID { get; set; }

        /// <summary>
        /// Implementations cast without checking first: settings of another type throw
        /// InvalidCastException, and null is stored as null.
        /// </summary>
        public abstract void SetSettings(IAnalysisSettings settings);
    }


    public class HBRunnerConfig : BaseRunnerConfig
    {
        /// <summary>
        /// Has a public setter, so it can also be assigned directly without going through
        /// SetSettings.
        /// </summary>
        public Branelor.Multiwell.Settings.Cardio.HBDetectorAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            this.AnalysisSettings = (Branelor.Multiwell.Settings.Cardio.HBDetectorAnalysisSettings)settings;
        }
    }

    public class HB2DRunnerConfig : BaseRunnerConfig
    {
        public Branelor.Multiwell.Settings.Cardio.HB2DAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Branelor.Multiwell.Settings.Cardio.HB2DAnalysisSettings)settings;
        }
    }

    public class AveragerRunnerConfig : BaseRunnerConfig
    {
        public Branelor.Multiwell.Settings.Cardio.AveragerAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Branelor.Multiwell.Settings.Cardio.AveragerAnalysisSettings)settings;
        }
    }

    public class QTRunnerConfig : BaseRunnerConfig
    {
        /// <summary>
        /// Kept with the config but not set by SetSettings, so it stays false unless assigned.
        /// </summary>
        public bool OverwriteManual { get; set; }
        public Branelor.Multiwell.Settings.Cardio.QTAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Branelor.Multiwell.Settings.Cardio.QTAnalysisSettings)settings;
        }
    }

    public class SpikeRunnerConfig : BaseRunnerConfig
    {
        public Neuro.SpikeDetectorAnalysisSettings AnalysisSettings { get; set; }
        /// <summary>
        /// Starts true in the constructor, unlike OverwriteManual on QTRunnerConfig, which starts
        /// false.
        /// </summary>
        public bool EstimateThresholds { get; set; }

        public SpikeRunnerConfig()
        {
            EstimateThresholds = true;
        }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Branelor.Multiwell.Settings.Neuro.SpikeDetectorAnalysisSettings)settings;
        }
    }

    public class BurstRunnerConfig : BaseRunnerConfig
    {
        public Branelor.Multiwell.Settings.Neuro.BurstDetectorAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Neuro.BurstDetectorAnalysisSettings)settings;
        }
    }

    public class TimeSegmentRunnerConfig : BaseRunnerConfig
    {
        public RawData.TimeSegmentAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (RawData.TimeSegmentAnalysisSettings)settings;
        }
    }

    /// <summary>
    /// Like every config here, the cast in SetSettings must name the same type as the property, or
    /// the assignment doesn't compile.
    /// </summary>
    public class SpectralFilterRunnerConfig : BaseRunnerConfig
    {
        public RawData.SpectralFilterAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (RawData.SpectralFilterAnalysisSettings)settings;
        }
    }

    public class NeuroOfflineChannelSelectorRunnerConfig : BaseRunnerConfig
    {
        public Neuro.NeuroOfflineChannelSelectionAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Neuro.NeuroOfflineChannelSelectionAnalysisSettings)settings;
        }
    }

    public class CardioOfflineChannelSelectorRunnerConfig : BaseRunnerConfig
    {
        public Cardio.CardioOfflineChannelSelectionAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Cardio.CardioOfflineChannelSelectionAnalysisSettings)settings;
        }
    }

    public class MinMaxDetectorRunnerConfig : BaseRunnerConfig
    {
        public Cardio.AverageMinMaxAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Cardio.AverageMinMaxAnalysisSettings)settings;
        }
    }

    public class NetworkBurstRunnerConfig : BaseRunnerConfig
    {
        public Neuro.NetworkBurstDetectorAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Neuro.NetworkBurstDetectorAnalysisSettings)settings;
        }
    }

    /// <summary>
    /// SetSettings replaces any settings stored before, so each config holds only the last settings
    /// it was given.
    /// </summary>
    public class SpikeAnalyzerRunnerConfig : BaseRunnerConfig
    {
        public Neuro.SpikeAnalyzerAnalysisSettings AnalysisSettings { get; set; }

        public override void SetSettings(IAnalysisSettings settings)
        {
            AnalysisSettings = (Neuro.SpikeAnalyzerAnalysisSettings)settings;
        }
    }

    // the following classes are necessary to avoid specifying the full set of types in BaseAnalysisSettingsHandler
    public class BaseRunnerConfigList : List<BaseRunnerConfig> { } 
    /// <summary>
    /// A config of another kind can be added to any of these lists, because they all share the
    /// element type of BaseRunnerConfigList. An instance of any of them fits wherever
    /// BaseRunnerConfigList is expected, such as RunnerConfigEventArgs.RunnerConfigs.
    /// </summary>
    public class HBRunnerConfigList : BaseRunnerConfigList { }
    public class HB2DRunnerConfigList : BaseRunnerConfigList { }
    public class AveragerRunnerConfigList : BaseRunnerConfigList { }
    public class QTRunnerConfigList : BaseRunnerConfigList { }
    public class SpikeRunnerConfigList : BaseRunnerConfigList { }
    public class BurstRunnerConfigList : BaseRunnerConfigList { }
    public class TimeSegmentRunnerConfigList : BaseRunnerConfigList { }
    public class SpectralFilterRunnerConfigList : BaseRunnerConfigList { }
    public class NeuroOfflineChannelSelectorRunnerConfigList : BaseRunnerConfigList { }
    public class CardioOfflineChannelSelectorRunnerConfigList : BaseRunnerConfigList { }
    public class MinMaxDetectorRunnerConfigList : BaseRunnerConfigList { }
    public class NetworkBurstRunnerConfigList : BaseRunnerConfigList { }
    public class SpikeAnalyzerRunnerConfigList : BaseRunnerConfigList { }
}
