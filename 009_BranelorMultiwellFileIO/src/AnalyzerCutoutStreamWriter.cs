/*
 * Base for cutout stream writers, holding the results and settings and a Stream property that the
 * file writer assigns per recording before WriteCutouts. Subclasses build a stream description
 * from a raw file or an existing cutout file, adjust it, and write its data.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Results;

namespace Branelor.Multiwell.FileIO
{
    public abstract class AnalyzerCutoutStreamWriter : ICutoutStreamWriter
    {
        public InfoStreamSegment Stream { get; set; }

        protected readonly ResultsCompound results;
        protected readonly AnalyzerSettingsCollection settings;

        protected AnalyzerCutoutStreamWriter(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            this.results = results;
            this.settings = settings;
        }

        public abstract InfoStreamSegment MakeNewStreamFromRawDataFile(ExperimentIdentifier exp, IAnalogReader reader);

        public abstract InfoStreamSegment GetStreamFromCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader) where T : struct;

        public abstract void UpdateStreamInfo(ExperimentIdentifier exp, InfoStreamSegment stream);
        public abstract void WriteCutouts(ExperimentIdentifier exp, IExperimentWriter writer);
    }
}
