namespace Branelor.CardioTools
{
    public enum enPropagationPath
    {
        MinMax,
        ManualPath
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
        LongestDistance
    }

    public enum enQTCorrectionProcedure
    {
        Bazett,
        Framingham,
        Fridericia,
        Hodge
    }

    /// <summary>
    /// Undefined is the default value for a new detection.
    /// </summary>
    public enum enTDetectionType
    {
        Undefined,
        Minimum,
        Maximum
    }

    public enum enHBDetectMode
    {
        UserDefinedThreshold,
        SignalDefinedThreshold

    }

    public enum enHBMinMaxMode
    {
        Local,
        Global
    }

    public enum enHBTimeStampType
    {
        Minimum,
        Maximum,
        MaxSlope
    }

    /// <summary>
    /// Picks which detection TDetectorAve.Detect reports in its single-detection event.
    /// </summary>
    public enum enTDetectionTarget
    {
        GlobalExtremum,
        GlobalMax,
        GlobalMin,
        LatestDetection,
        LatestMax,
        LatestMin
    }
}
