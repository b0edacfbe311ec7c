/*
 * Exports cardio analysis output in two forms besides the inherited results XML. Segment export
 * gathers stream writers for average cutouts, dose events and phase events (plus triggered-average
 * cutouts when enabled), hands them to an AnalyzerCutoutFileWriter and lets it write into an
 * ExperimentWriter opened on the target file. Template export writes one well's analyzer and
 * raw-data settings only when that well belongs to the given experiment and carries cardio
 * settings.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public class CardioExportNode : BaseExportNode
    {
        public CardioExportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings) { }


        public override async Task ExportSegmentFilesAsync(string fileName)
        {
            var streamWriterCollection = new AnalyzerCutoutFileWriter.CutoutFileStreamWriters();
            streamWriterCollection.CutoutStreamWriter = new CardioAverageStreamWriter(results, settings);
            // The triggered-average writer is set only when at least one experiment has an enabled
            // min/max detector algorithm; otherwise that slot stays unassigned.
            if (ExportTriggeredCutouts())
            {
                streamWriterCollection.TriggeredCutoutStreamWriter = new CardioTriggeredAverageStreamWriter(results, settings);
            }
            streamWriterCollection.DoseEventStreamWriter = new DoseEventStreamWriter();
            streamWriterCollection.PhaseEventStreamWriter = new PhaseEventStreamWriter();
            var cutoutWriter = new AnalyzerCutoutFileWriter(settings, streamWriterCollection);
            var expWriter    = new ExperimentWriter();
            expWriter.Open(fileName);
            try
            {
                // The write runs on a separate task, and awaiting it inside try means Close runs
                // only after writing ends, including when Write throws.
                await Task.Factory.StartNew(() => cutoutWriter.Write(expWriter));
            }
            finally
            {
                expWriter.Close();
            }
        }


        public override async Task ExportTemplate(string fileName, ExperimentIdentifier experiment, WellIdentifier well)
        {
            // A missing experiment or a well not listed in it ends the method without writing any
            // file.
            if (settings.ContainsKey(experiment) && settings[experiment].Wells.Contains(well))
            {
                var instrumentSettings = settings.GetSettingsForWell(well).ApplicationSettings;
                if (instrumentSettings is CardioSettings cardio)
                {
                    await Task.Run(() => AnalyzerTemplateIO.WriteTemplate(fileName, cardio.AnalyzerSettings, settings[experiment].RawDataSettings, well,
                                                                          settings[experiment].ExperimentSettings.Compounds[0].WellSeries(well.ID)));
                }
            }
        }


        private bool ExportTriggeredCutouts()
        {
            return settings.Any(x => 
            {
                // Every settings entry must hold CardioSettings or this cast throws; an empty
                // collection makes Any return false, so no triggered writer is added.
                var cardioSettings = (CardioSettings)(x.Value.ApplicationSettings);
                return cardioSettings.AnalyzerSettings.MinMaxDetectorSettings.AlgorithmSettings.Get().Values.Any(y => y.Enabled);
            });
        }
    }
}
