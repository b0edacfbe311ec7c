/*
 * Declares a writer of an event stream built from a DilutionSeries. It moves events from a file
 * into an IExperimentWriter and creates dose events for a recording.
 */
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
	public interface IEventStreamWriter
    {
		Branelor.DataStream.InfoStreamEvent Stream { get; set; }
		Branelor.DataStream.InfoStreamEvent MakeNewStream(DilutionSeries series);
		void TransferEventsFromFile(RecordingInfo info, IExperimentWriter writer);
		EventStreamDoseEvents CreateDoseEvents(DilutionSeries series, RecordingInfo info);
    }
}
