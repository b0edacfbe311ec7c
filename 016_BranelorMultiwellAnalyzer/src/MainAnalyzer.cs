namespace Branelor.MultiwellAnalyzer
{
    /// <summary>
    /// The steps of the Analyzer's neuro analysis flowchart; a flowchart node's ID is its step.
    /// </summary>
    public static class MainAnalyzer
    {
        public enum enTaskIDs
        {
            Raw,
            ROI,
            Filter,
            SpikeDetection,
            BurstDetection,
            NeuralNetworkBursting,
            ChannelSelection,
            Results
        }
    }
}
