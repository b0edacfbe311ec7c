namespace GalmeNex
{
    /// <summary>
    /// Represents each type by a number.
    /// </summary>
    public enum enDigitalOutSource
    {
        /// <summary>
        /// These numeric values are fixed, so they must not be renumbered.
        /// </summary>
        Experiment = 0,

        TestControl = 1,

        StimulationPulse = 2
    }
}
