namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Provides alternative words for different experiment types
    /// </summary>
    public static class ExperimentAliasGenerator
    {
        /// <summary>
        /// Each enum value needs a case here. Any value not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ExperimentAlias GetExperimentAliases(ExperimentDefinitionSettings.enExperiment experiment)
        {
            switch (experiment)
            {
                case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
                    // Argument order: compound, series singular, series plural, short singular,
                    // short plural, dose, dose-response.
                    return new ExperimentAlias(experiment, "Compound", "Dilution Series", "Dilution Series", "Series", "Series", "Dose", "Dose-Response");
                case ExperimentDefinitionSettings.enExperiment.CellTesting:
                    return new ExperimentAlias(experiment, "Cell Type", "Recording Phase", "Recording Phases", "Phase", "Phases", "Phase", "Treatment-Response");
                case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
                // These experiment types all share the "Group" and phase wording.
                case ExperimentDefinitionSettings.enExperiment.Custom:
                case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
                case ExperimentDefinitionSettings.enExperiment.LedOnly:
                case ExperimentDefinitionSettings.enExperiment.PipetOnly:
                    return new ExperimentAlias(experiment, "Group", "Recording Phase", "Recording Phases", "Phase", "Phases", "Phase", "Treatment-Response");
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Display words for one experiment type. It is immutable once constructed.
    /// </summary>
    public class ExperimentAlias
    {
        /// <summary>
        /// Experiment identifier
        /// </summary>
        public ExperimentDefinitionSettings.enExperiment Experiment { get; }

        /// <summary>
        /// Alias for compound
        /// </summary>
        public string Compound { get; }

        /// <summary>
        /// 'compound' is added before or replaced by the alias for better sounding description in the app
        /// </summary>
        public string NoCompound { get; }

        /// <summary>
        /// Alias for dilution/treatment series (succession of doses)
        /// </summary>
        public string SeriesSingular { get; }

        /// <summary>
        /// see SeriesSingular, but plural
        /// </summary>
        public string SeriesPlural { get; }

        /// <summary>
        /// see SeriesSingular, but abbreviated
        /// </summary>
        public string SeriesShortSingular { get; }

        /// <summary>
        /// see SeriesSingular, but plural and abbreviated
        /// </summary>
        public string SeriesShortPlural { get; }

        /// <summary>
        /// Alias for "dose" (drug amount), replaces "dose" in dose-response curve
        /// </summary>
        public string Dose { get; }

        /// <summary>
        /// Alias for dose-response curve
        /// </summary>
        public string DoseResponse { get; }

        public ExperimentAlias(
            ExperimentDefinitionSettings.enExperiment experiment,
            string compound,
            string seriesSingular,
            string seriesPlural,
            string seriesShortSingular,
            string seriesShortPlural,
            string dose,
            string doseResponse)
        {
            Experiment = experiment;
            Compound = compound;
            SeriesSingular = seriesSingular;
            SeriesPlural = seriesPlural;
            SeriesShortSingular = seriesShortSingular;
            SeriesShortPlural = seriesShortPlural;
            Dose = dose;
            // Derived from the compound word, never passed in; "Cell Type" gives "No Cell Type".
            NoCompound = "No " + Compound;
            DoseResponse = doseResponse;
        }
    }
}
