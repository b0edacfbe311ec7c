namespace Branelor.MultiwellAnalyzer.Panels
{
    /// <summary>
    /// The steps of the cardio analysis flowchart; a flowchart node's ID is its step.
    /// </summary>
    internal enum CardioNodes
    {
        Raw,
        ROI,
        Filter,
        HB,
        Avg,
        QT,
        HB2D,
        ChanSel,
        MinMax,
        Results
    }
}
