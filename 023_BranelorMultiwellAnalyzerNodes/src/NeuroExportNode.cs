/*
 * Exports neuro analysis output besides the inherited results XML. Segment export builds cutout,
 * dose-event and phase-event stream writers, passes them to an AnalyzerCutoutFileWriter and runs
 * it on a separate task against an ExperimentWriter opened on the file, which is closed once
 * writing ends or fails. Template export writes one well's analyzer and raw-data settings only
 * when the well is in the given experiment and its settings are NeuroSettings.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using System.Threading.Tasks;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public class NeuroExportNode : BaseExportNode
    {
        public NeuroExportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings) { }


        public override async Task ExportSegmentFilesAsync(string fileName)
        {
            var streamWriterCollection = new AnalyzerCutoutFileWriter.CutoutFileStreamWriters();
            streamWriterCollection.CutoutStreamWriter = new NeuroCutoutStreamWriter(results, settings);
            streamWriterCollection.DoseEventStreamWriter = new DoseEventStreamWriter();
            streamWriterCollection.PhaseEventStreamWriter = new PhaseEventStreamWriter();
            var cutoutWriter = new AnalyzerCutoutFileWriter(settings, streamWriterCollection);
            var expWriter    = new ExperimentWriter();
            expWriter.Open(fileName);
            try
            {
                await Task.Factory.StartNew(() => cutoutWriter.Write(expWriter));
            }
            finally
            {
                expWriter.Close();
            }
        }


        public override async Task ExportTemplate(string fileName, ExperimentIdentifier experiment, WellIdentifier well)
        {
            // If the experiment is absent or does not list the well, nothing is written and the
            // task simply completes.
            if (settings.ContainsKey(experiment) && settings[experiment].Wells.Contains(well))
            {
                var instrumentSettings = settings.GetSettingsForWell(well).ApplicationSettings;
                if (instrumentSettings is NeuroSettings cardio)
                {
                    // The well series comes from the experiment's first compound, looked up by the
                    // well's ID.
                    await Task.Run(() => AnalyzerTemplateIO.WriteTemplate(fileName, cardio.AnalyzerSettings, settings[experiment].RawDataSettings, well,
                                                                          settings[experiment].ExperimentSettings.Compounds[0].WellSeries(well.ID)));
                }
            }
        }
    }
}
