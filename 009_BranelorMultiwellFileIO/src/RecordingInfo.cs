/*
 * Mutable result that MakeRecordingInfo in AnalyzerExperimentStreamsCreator fills: source file,
 * phase and dose event streams, cutout and triggered-cutout segment streams, dose start/stop IDs,
 * an event reader and the recording duration.
 */
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.Multiwell.FileIO
{
    public class RecordingInfo
    {
        public string SourceFileName { get; set; }
        public InfoStreamEvent PhaseEventStream { get; set; }
        public InfoStreamEvent DoseEventStream { get; set; }

        public InfoStreamSegment CutoutStream { get; set; }
        public InfoStreamSegment TriggeredCutoutStream { get; set; }

        /// <summary>
        /// Stream-ID and dose start and stop (in µs)
        /// </summary>
        public Dictionary<string, (int startID, int stopID)> DoseStartStopEvents { get; set; }

        public IEventReader EventReader { get; set; }

        public long Duration { get; set; }

    }
    
    
}
