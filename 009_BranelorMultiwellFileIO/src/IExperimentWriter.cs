/*
 * Declares the target that experiment results are written to. It exposes the path, the intended
 * file name and whether the file exists. After Open it writes averages, segments and events per
 * stream, along with file and recording headers. FinishRecording takes the duration, and Close
 * ends the write.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace Branelor.Multiwell.FileIO
{
	public interface IExperimentWriter
    {
		int RecordingID { get; set; }
		string Path { get; }
		string IntendedFileName { get; }
		bool FileExists { get; }
		void Open(string path);
		void WriteAverage(Guid stream, int chID, Average avg);
		void WriteSegment(Guid stream, int chID, long timeStamp, Dictionary<int, int[]> segment);
		void WriteEvent(Guid stream, DataEvent<long> evt);
		void WriteEvent(Guid stream, int id, long timestamp);
		void WriteFileHeader(FileHeader header);
		void WriteRecordingHeader(RecordingHeader header);
		void FinishRecording(long duration);
		void Close();
    }
}
