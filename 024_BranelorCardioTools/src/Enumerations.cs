/*
 * Option sets for the cardio tools: propagation path, unit and multiple-hit handling, QT
 * correction procedure, heartbeat detection mode, min/max mode and timestamp type, and T detection
 * type and target. TDetectorAve tags each extremum with enTDetectionType and uses
 * enTDetectionTarget to pick the detection it reports alone.
 */
namespace Branelor.CardioTools
{
    public enum enPropagationPath
    {
        MinMax,
        ManualPath,
        AutoDetect
    }

    public enum enPropagationUnit
    {
        Latency,
        Velocity
    }

    public enum enPropagationMultipleHitHandling
    {
        LowermostChannelID,
        ShortestDistance,
        LongestDistance,
        DetermineAverage
    }

    public enum enQTCorrectionProcedure
    {
        Bazett,
        Framingham,
        Fridericia,
        Hodge
    }

    public enum enTDetectionType
    {
        Undefined,
        Minimum,
        Maximum
    }

    public enum enHBDetectMode
    {
        UserDefinedThreshold,
        SignalDefinedThreshold,
        AutoPosthresholdMinMaxSearch

    }

    public enum enHBMinMaxMode
    {
        Local,
        Global,
        PosThenNeg
    }

    public enum enHBTimeStampType
    {
        Minimum,
        Maximum,
        MaxSlope,
        TimeSpanPeakToPeak
    }

    public enum enTDetectionTarget
    {
        GlobalExtremum,
        GlobalMax,
        GlobalMin,
        LatestDetection,
        LatestMax,
        LatestMin,
        /// <summary>
        /// TDetectorAve.Detect has no case for PeakToBaseline, so this value reports the default
        /// target with amplitude 0 and timestamp -1.
        /// </summary>
        PeakToBaseline
    }
}
