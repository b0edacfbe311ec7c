/*
 * Dispatches to the Multiwell or Cardio2D variant of the subclass. New streams follow
 * RawDataSource, and any source other than Multiwell takes the Cardio2D path. Existing cutout
 * files follow the extension of the first cutout file name.
 */
using System;
using System.Linq;
using Branelor.DataStream;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.FileIO
{
    public abstract class CardioBaseAverageStreamWriter : AnalyzerCutoutStreamWriter
    {
        protected CardioBaseAverageStreamWriter(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings) { }

        public override InfoStreamSegment MakeNewStreamFromRawDataFile(ExperimentIdentifier exp, IAnalogReader reader)
        {
            return settings[exp].RawDataSource == AnalyzerSettings.enDataSource.Multiwell
                ? MakeNewCutoutStreamMultiwell(exp, reader)
                : MakeNewCutoutStreamCardio2D(exp, reader);
        }

        protected abstract InfoStreamSegment MakeNewCutoutStreamMultiwell(ExperimentIdentifier exp, IAnalogReader reader);
        protected abstract InfoStreamSegment MakeNewCutoutStreamCardio2D(ExperimentIdentifier exp, IAnalogReader reader);

        public override InfoStreamSegment GetStreamFromCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader)
        {
            // EndsWith with one string argument is case-sensitive, so a name ending in ".MWC"
            // takes the Cardio2D path. First throws if no cutout file names are set.
            return settings[exp].FileNameInfos.GetCutoutFileNames().First().EndsWith(".mwc")
                ? GetStreamFromMultiwellCutoutFile(exp, reader)
                : GetStreamFromCardio2DCutoutFile(exp, reader);
        }

        protected abstract InfoStreamSegment GetStreamFromCardio2DCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader) where T : struct;

        protected abstract InfoStreamSegment GetStreamFromMultiwellCutoutFile<T>(ExperimentIdentifier exp,
            ISegmentReader<T> reader) where T : struct;
    }
}
