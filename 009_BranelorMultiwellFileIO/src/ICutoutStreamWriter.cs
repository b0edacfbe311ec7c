/*
 * Declares a writer of a cutout segment stream. It builds the stream description from a raw-data
 * IAnalogReader or from an existing cutout file, updates it, and writes the cutouts through an
 * IExperimentWriter.
 */
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
	public interface ICutoutStreamWriter
    {
		Branelor.DataStream.InfoStreamSegment Stream { get; set; }
		Branelor.DataStream.InfoStreamSegment MakeNewStreamFromRawDataFile(ExperimentIdentifier exp, IAnalogReader reader);
		/// <summary>
		/// T is the segment sample type and carries the same struct constraint that
		/// ISegmentReader&lt;T&gt; requires.
		/// </summary>
		Branelor.DataStream.InfoStreamSegment GetStreamFromCutoutFile<T>(ExperimentIdentifier exp, ISegmentReader<T> reader) where T : struct;
		void UpdateStreamInfo(ExperimentIdentifier exp, Branelor.DataStream.InfoStreamSegment stream);
		void WriteCutouts(ExperimentIdentifier exp, IExperimentWriter writer);
    }
}
