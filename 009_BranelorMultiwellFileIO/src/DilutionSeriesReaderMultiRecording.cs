using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    ///     Reads the DilutionSeries from each recording and decides which recording to use for each dose
    /// </summary>
    public class DilutionSeriesReaderMultiRecording
    {
        #region Fields

        private readonly AnalyzerSettings settings;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DilutionSeriesReaderMultiRecording" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public DilutionSeriesReaderMultiRecording(AnalyzerSettings settings)
        {
            this.settings = settings;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Populates the doses in the ExperimentSettings based on the doses read from each recording ID.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        public void ReadDosesFromFile(IEventReader fileReader)
        {
            // Reading is done on a copy so the reader's rebuilt series do not replace the live
            // settings; only time ranges are carried back.
            var preRecordingSettings = new ExperimentSettings();
            preRecordingSettings.Copy(settings.ExperimentSettings);

            var reader = DilutionSeriesReaderFactory.MakeDilutionSeriesReader(fileReader, preRecordingSettings);
            reader.ReadDilutionSeries();

            foreach (var well in preRecordingSettings.Compounds[0].WellIDs)
            {
                var preSeries = preRecordingSettings.Compounds[0].WellSeries(well);
                var series = settings.ExperimentSettings.Compounds[0].WellSeries(well);
                foreach (var dose in preSeries)
                    series[dose.Label].SetTimeRange(dose);
            }
        }

        /// <summary>
        ///     Given a recording ID, updates doses in the ExperimentSettings with the read in recording events.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        /// <param name="dosesInFile">The doses in file.</param>
        public void ReadRecordingSeries(IEventReader fileReader, List<string> dosesInFile)
        {
            var doseSettings = new ExperimentSettings();
            doseSettings.Copy(settings.ExperimentSettings);

            var reader = DilutionSeriesReaderFactory.MakeDilutionSeriesReader(fileReader, doseSettings);
            reader.ReadRecordingSeries();

            // Only the first well of each group is read, on the assumption that grouped wells
            // share one series.
            foreach (var wellGroup in doseSettings.Compounds[0].GetGroupedWells())
            {
                var series = doseSettings.Compounds[0].WellSeries(wellGroup[0]);
                var wellSeries = settings.ExperimentSettings.Compounds[0].WellSeries(wellGroup[0]);
                foreach (var doseLabel in dosesInFile)
                    if (wellSeries.Contains(doseLabel))
                        wellSeries[doseLabel].SetTimeRange(series.DoseAtIndex(0));
            }
        }

        /// <summary>
        ///     Remove doses in the Experiment Settings with no time
        /// </summary>
        public void RemoveMissingDoses()
        {
            foreach (var wellGroup in settings.ExperimentSettings.Compounds[0].GetGroupedWells())
            {
                var series = settings.ExperimentSettings.Compounds[0].WellSeries(wellGroup[0]);
                // The filter is materialised with ToList so doses can be removed from the series
                // being filtered.
                foreach (var dose in series.Where(x => x.Duration == 0).ToList())
                    series.Remove(dose);
                // The trimmed series is written back to the whole group so all its wells stay
                // alike.
                settings.ExperimentSettings.Compounds[0].SetDilutionSeriesForWells(wellGroup, series);
            }
        }

        #endregion
    }
}
