/*
 * Declares an internal writer for a recording file, visible only within this assembly.
 * PrepareRawDataFile takes recorder settings, recorder info, HDF5 file metadata and a LabBook.
 * After that, the writer stores channel data, data blocks, events, markers, segments, spikes,
 * averages and time values per stream GUID, and marks doses with StartDose. FinishRecording takes
 * the duration, and Close ends the file.
 */
using System;
using System.Collections.Generic;
using Branelor.Hdf5.FileIO;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.FileIO
{
    internal interface IRecorderWriter
	{
		bool Finished { get; set; }
		int ID { get; }
		string Path { get; set; }
		int PlateRegion { get; set; }

		int ChannelDataUnitExponent { get; set; }
		/// <summary>
		/// Paired with ChannelDataUnitExponent as settable properties for the channel data written
		/// below.
		/// </summary>
		long ChannelDataConversionFactor { get; set; }

		void Close();
		void FinishRecording(long duration);
		bool PrepareRawDataFile(RecorderSettings recSettings, RecorderInfo recInfo, Branelor.Hdf5.FileIO.FileMeta meta, LabBook labBook);
		void WriteSettings(ISettingsHdf settings);
		/// <summary>
		/// T is limited to value types, and channel data is given either as arrays keyed by int or
		/// as a RawDataPacket&lt;T&gt;.
		/// </summary>
		void WriteChannel<T>(Guid stream, long timeStamp, Dictionary<int, T[]> data) where T : struct;
		void WriteChannel<T>(Guid stream, long timeStamp, RawDataPacket<T> packet) where T : struct;
		void WriteDataBlock<T>(Guid stream, int entityID, long from, long to, DataBlock<T> data);
		void WriteEvent<T>(Guid stream, DataEvent<T> evt) where T : struct;
		void WriteEvent<T>(Guid stream, int eventID, long timeStamp, long duration, T[] info = null) where T : struct;
		void WriteMarker(Guid stream, int markerID, long timeStamp, EnMarkerSource source, EnMarkerType type, string label);
		void WriteSegment<T>(Guid stream, int id, DataSegment<T> segment) where T : struct;
		void WriteSpikes(Guid stream, int chID, List<DataSpike> spikes);
		void WriteSpikes(Guid stream, int chID, List<Spike> spikes);
		/// <summary>
		/// Mean and standard deviation are arrays of T, and the element size is passed separately
		/// as typeSize next to the sample count.
		/// </summary>
		void WriteAverage<T>(Guid stream, int sensorID, long from, long to, T[] mean, T[] stdDev, int samples, int typeSize) where T : struct;
		void WriteTimeValue(Guid stream, int id, long timeStamp, double value);
		void StartDose(Guid stream, string dose);
	}
}
