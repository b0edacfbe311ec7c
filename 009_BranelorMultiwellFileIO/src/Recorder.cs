/*
 * Records multiwell experiment streams to files for each recorder. Every recorder ID gets a native
 * writer, and also an HDF5 writer when raw data is recorded with HDF5 output turned on. Streams
 * are registered first with AddStream, which gives each one an Off record state. UpdateFileWriter
 * then builds the writers for one dose, Start prepares their files, and Stop finishes and closes
 * them. Incoming analog, spike, average and event data reach the writers only while the stream's
 * state is Record, and that state is switched by start and stop event IDs arriving on its trigger
 * stream.
 */
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Branelor.Multiwell.FileIO
{
	/// <summary>
	/// Writes experiment data to a file using raw file IO
	/// </summary>
	public class Recorder
	{
		#region [--- File Type ---]

		/// <summary>
		/// Chooses which information should be stored by this Recorder.
		/// </summary>
		public enum enFileType
		{
			/// <summary>
			/// RawData selects the raw data file and, when Settings.SaveHdf5File is set, an extra
			/// HDF5 writer; Cutouts selects the cutouts file and never creates HDF5 writers.
			/// </summary>
			RawData = 0,
			Cutouts
		}

		#endregion

		/// <summary>
		/// Per-dose recorder information: indexed by dose index, with each dose's entry looked up
		/// by recorder ID; replaced as a whole by UpdateFileWriter.
		/// </summary>
		private RecorderInfoCollection recorderInfos = new RecorderInfoCollection();
		private readonly enFileType fileType;
		private readonly System.Guid programID;

		/// <summary>
		/// Native writers, rebuilt by CreateFileWriter with one entry for every recorder of the
		/// chosen dose.
		/// </summary>
		private Dictionary<int, IRecorderWriter> recorderWriters = new Dictionary<int, IRecorderWriter>();		// keys are the recorderIDs
		/// <summary>
		/// HDF5 writers, filled only for RawData with SaveHdf5File set, under the same recorder IDs
		/// as the native writers.
		/// </summary>
		private Dictionary<int, IRecorderWriter> recorderWritersH5 = new Dictionary<int, IRecorderWriter>();		// keys are the recorderIDs

		private bool running;
		/// <summary>
		/// Largest packet end or event time stamp seen by AnalogStream and EventStream; passed to
		/// FinishRecording on Stop.
		/// </summary>
		private long duration;
		/// <summary>
		/// Dose index given to Start; AverageStream uses it to find which recorder owns a channel.
		/// </summary>
		private int startDoseIndex;
		/// <summary>
		/// Last values from SetChannel, copied into the HDF5 writers that CreateFileWriter makes
		/// later; both are zero until SetChannel is called.
		/// </summary>
		private long channelDataConversionFactor;
		private int channelDataUnitExponent;

		/// <summary>
		/// Derived spike stream built by AddStream for the latest spike segment stream; null until
		/// one is added, and replaced by each later one.
		/// </summary>
		private InfoStreamSpike spikeStream;

		/// <summary>
		/// Stream Recording configuration
		/// </summary>
		public RecorderSettings Settings { get; }

		/// <summary>
		/// Lab Book information
		/// </summary>
		public LabBook LabBook { get; set; }

		/// <summary>
		/// Experiment settings
		/// </summary>
		public ExperimentSettings ExperimentSettings { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public Recorder(enFileType fileType, Guid programID)
        {
            this.fileType = fileType;
			this.programID = programID;
			Settings = new RecorderSettings();
        }

		/// <summary>
		/// Recording is turned on.
		/// </summary>
		public void Start(Guid experimentGuid, int doseIndex)
        {
			// Calls while already running are ignored, so files are prepared once per Start and
			// Stop pair.
			if(!running)
            {
				running = true;
				startDoseIndex = doseIndex;
				// LabBook must be assigned before this call, because its experiment GUID is
				// written here and it is handed to every writer.
				LabBook.ExperimentGuid = experimentGuid;
				var now = DateTime.Now;
				// One metadata instance with a single timestamp is shared by all writers, so every
				// file from the same Start carries the same date.
				var fileMeta = new FileMeta
				{
					ProgramName = Assembly.GetEntryAssembly().GetName().Name,
					ProgramVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(),
					ProgramID = programID,
					Date = now,
					DateTimeTicks = now.Ticks,
					FileVersion = 1,
				};
				foreach (var recorderID in recorderWriters.Keys)
				{
					// When the collection has no entry for doseIndex, no file is prepared;
					// otherwise each writer's info is found by its recorder ID in that dose's
					// entry.
					if (recorderInfos.Count > doseIndex)
					{
						recorderWriters[recorderID].PrepareRawDataFile(Settings, recorderInfos[doseIndex][recorderID], fileMeta, LabBook);
					}
				}
				foreach (var recorderID in recorderWritersH5.Keys)
				{
					if (recorderInfos.Count > doseIndex)
					{
						recorderWritersH5[recorderID].PrepareRawDataFile(Settings, recorderInfos[doseIndex][recorderID], fileMeta, LabBook);
					}
				}
			}
		}

		/// <summary>
		/// Recording is turned off.
		/// </summary>
		public void Stop()
        {
			if (running)
            {
				// Each writer gets the duration before Close, native writers first and HDF5
				// writers after.
				foreach (var recorderID in recorderWriters.Keys)
				{
					recorderWriters[recorderID].FinishRecording(duration);
					recorderWriters[recorderID].Close();
				}
				foreach (var recorderID in recorderWritersH5.Keys)
				{
					recorderWritersH5[recorderID].FinishRecording(duration);
					recorderWritersH5[recorderID].Close();
				}
				running = false;
			}

		}

		/// <summary>
		/// Settings are changed.
		/// </summary>
		public void UpdateFileWriter(RecorderInfoCollection infos, GalmeNex.InfoPlate plateInfo, string plateSerialNo, int doseIndex)
        {
			// LabBook must already be assigned; the new infos replace the old ones before
			// CreateFileWriter reads them for doseIndex.
			recorderInfos = infos;
			LabBook.PlateID = plateSerialNo;
			LabBook.PlateLayout = plateInfo.GetMeaName();
			CreateFileWriter(doseIndex);
        }

		void CreateFileWriter(int doseIndex)
        {
			// Stopping first finishes and closes the open writers, so they are not lost with their
			// files still open when both dictionaries are cleared.
			if(running)
            {
				Stop();
            }
			recorderWriters.Clear();
			recorderWritersH5.Clear();
			foreach (var recorderInfo in recorderInfos[doseIndex].Values)
			{
				// A native writer is made for every recorder; only its path depends on the file
				// type.
				recorderWriters.Add(recorderInfo.ID, new RecorderWriterBranelor(recorderInfo.ID));
				if (fileType == enFileType.RawData)
				{
					recorderWriters[recorderInfo.ID].Path = recorderInfo.FileNames.RawDataFile;
					if (Settings.SaveHdf5File)
					{
						// The HDF5 writer takes the conversion values last passed to SetChannel.
						var writer = new RecorderWriterHdf(recorderInfo.ID)
						{
							Path = recorderInfo.FileNames.RawDataFileH5,
							PlateRegion = recorderInfo.PlateRegion,
							ChannelDataUnitExponent = channelDataUnitExponent,
							ChannelDataConversionFactor = channelDataConversionFactor
						};
						recorderWritersH5.Add(recorderInfo.ID, writer);
					}
				}
				else if (fileType == enFileType.Cutouts)
				{
					recorderWriters[recorderInfo.ID].Path = recorderInfo.FileNames.CutoutsFile;
				}
				recorderWriters[recorderInfo.ID].PlateRegion = recorderInfo.PlateRegion;
			}
		}

		/// <summary>
		/// A new stream is detected.
		/// </summary>
		public void AddStream(InfoStreamBase stream, InfoStreamEvent triggerStream, int startEventID, int stopEventID)
        {
			var infoAdded = false;
			// Each recognised stream is added to its typed collection under its GUID. It then gets
			// a StreamRecInfo that starts Off with both timestamps at -1, switched by startEventID
			// and stopEventID on triggerStream, so triggerStream must not be null. Other stream
			// types are ignored.
			switch (stream.StreamType)
			{
				case enStreamType.Analog:
					Settings.AnalogStreams.Add(stream.Stream, (InfoStreamAnalog)stream);
					infoAdded = true;
					break;
				case enStreamType.Event:
					Settings.EventStreams.Add(stream.Stream, (InfoStreamEvent)stream);
					infoAdded = true;
					break;
				case enStreamType.Segment:
					Settings.SegmentStreams.Add(stream.Stream, (InfoStreamSegment)stream);
					infoAdded = true;
					// A spike segment stream also gets a derived spike stream with a new GUID and
					// one spike entity per segment, recording under the same trigger and event
					// IDs.
					if(((InfoStreamSegment)stream).DataSubType == enSegmentSubType.DataTypeSpike)
                    {
						spikeStream = new InfoStreamSpike()
						{
							Stream = Guid.NewGuid(),
							StreamType = enStreamType.Spike,
							DataSubType = enSpikeSubType.AnalyzedWaveformSpike,
							Label = "Spike Data",
							SourceStream = stream.SourceStream
						};
						foreach(var segment in ((InfoStreamSegment)stream).Entities)
                        {
							// Each spike entity copies ID, group and tick from the segment's first
							// source channel, which must be an analog channel for the cast to
							// succeed.
							var chInfo = segment.SourceChannels.Values.First();
							var spikeEntity = new InfoSpike()
							{
								ID = chInfo.ID,
								GroupID = chInfo.GroupID,
								Label = "Spikes",
								DataType = enRawDataType.Double,
								Unit = new Unit(enUnit.Volt, -6),
								Tick = ((InfoBaseAnalog)chInfo).Tick,
								PreInterval = segment.PreInterval,
								PostInterval = segment.PostInterval
							};
							spikeStream.Entities.Add(spikeEntity);
						}
						Settings.SpikeStreams.Add(spikeStream.Stream, spikeStream);
						var streamRecInfo = new RecorderSettings.StreamRecInfo()
						{
							RecordState = RecorderSettings.enStreamRecordState.Off,
							RecordingOnTimeStamp = -1,
							RecordingOffTimeStamp = -1,
							TriggerStream = triggerStream.Stream,
							StartEventID = startEventID,
							StopEventID = stopEventID,
							Stream = spikeStream.Stream
						};
						Settings.StreamRecordInfo.Add(spikeStream.Stream, streamRecInfo);
					}
					break;
				case enStreamType.Spike:
					Settings.SpikeStreams.Add(stream.Stream, (InfoStreamSpike)stream);
					infoAdded = true;
					break;
			}
			if (infoAdded)
			{
				var streamRecInfo = new RecorderSettings.StreamRecInfo()
				{
					RecordState = RecorderSettings.enStreamRecordState.Off,
					RecordingOnTimeStamp = -1,
					RecordingOffTimeStamp = -1,
					TriggerStream = triggerStream.Stream,
					StartEventID = startEventID,
					StopEventID = stopEventID,
					Stream = stream.Stream
				};
				Settings.StreamRecordInfo.Add(stream.Stream, streamRecInfo);
			}
		}

		/// <summary>
		/// New analog data comes in.
		/// </summary>
		public void AnalogStream(Guid stream, RawDataPacket<int> packet, long dataPacketFrom = -1, long dataPacketTo = -1, bool isElec = false)
        {
			if (Settings.StreamRecordInfo.ContainsKey(stream))
			{
				// The duration grows for any registered stream, even while that stream is not
				// recording.
				duration = Math.Max(duration, packet.To);
				if (Settings.StreamRecordInfo[stream].RecordState == RecorderSettings.enStreamRecordState.Record)
				{
					// Each unfinished writer of either kind gets the packet, positioned at
					// packet.From.
					foreach (var writer in recorderWriters.Values)
					{
						if (!writer.Finished)
                        {
							writer.WriteChannel(stream, packet.From, packet);
						}
					}
					foreach (var writer in recorderWritersH5.Values)
					{
						if (!writer.Finished)
                        {
							writer.WriteChannel(stream, packet.From, packet);
						}
					}
				}
			}
		}

		/// <summary>
		/// New spike data comes in.
		/// </summary>
		public void SpikeStream(Guid stream, int chID, List<DataSpike> spikes)
        {
			if (Settings.StreamRecordInfo.ContainsKey(stream))
			{
				if (Settings.StreamRecordInfo[stream].RecordState == RecorderSettings.enStreamRecordState.Record)
                {
					// This overload writes only to HDF5 writers, under the incoming stream GUID.
					foreach (var writer in recorderWritersH5.Values)
					{
						if (!writer.Finished)
						{
							writer.WriteSpikes(stream, chID, spikes);
						}
					}
				}
			}
		}

		/// <summary>
		/// New spike data comes in.
		/// </summary>
		public void SpikeStream(Guid stream, int chID, List<Spike> spikes)
        {
			if (Settings.StreamRecordInfo.ContainsKey(stream))
			{
				// The record state checked is the incoming stream's, even when HDF5 writers
				// receive the spikes under the derived GUID.
				if (Settings.StreamRecordInfo[stream].RecordState == RecorderSettings.enStreamRecordState.Record)
				{
					foreach (var writer in recorderWriters.Values)
					{
						if (!writer.Finished)
						{
							writer.WriteSpikes(stream, chID, spikes);
						}
					}
					foreach (var writer in recorderWritersH5.Values)
					{
						if (!writer.Finished)
						{
							// HDF5 writers receive spikes under the derived spike stream GUID when a
							// spike segment stream was added in AddStream, else under the incoming one.
							writer.WriteSpikes(spikeStream != null ? spikeStream.Stream : stream, chID, spikes);
						}
					}
				}
			}
		}

		/// <summary>
		/// Send event to all recorders
		/// </summary>
		public void EventStream(Guid stream, int eventID, long timeStamp, long eventDuration, long[] data)
		{
			// Regions come from the native writers only, each counted once.
			var plateRegions = recorderWriters.Values.Select(x => x.PlateRegion).Distinct();
			// Record states are captured before any region is handled and restored before each
			// region's pass, because the per-region overload switches states on start and stop
			// events. For example, with regions 0 and 1 and a stop event, region 0's pass writes
			// the event and sets Off; restoring Record lets region 1 write it too. After the loop,
			// the states are the ones left by the last pass.
			var states = Settings.StreamRecordInfo.Values.Select(x => (info: x, state: x.RecordState)).ToList();
			foreach (var plateRegion in plateRegions)
			{
				foreach (var s in states)
				{
					s.info.RecordState = s.state;
				}
				EventStream(stream, eventID, timeStamp, eventDuration, data, plateRegion);
			}
		}

		/// <summary>
		/// A new event belonging to an existing stream comes in.
		/// </summary>
		public void EventStream(Guid stream, int eventID, long timeStamp, long eventDuration, long[] data, int plateRegion)
		{
			// Events on unregistered streams are dropped entirely, including their start and stop
			// handling.
			if (Settings.StreamRecordInfo.ContainsKey(stream))
			{
				duration = Math.Max(duration, timeStamp);
				// Start handling comes before writing, so a start event is written by the same
				// call when it switches its own stream to Record.
				foreach (var info in Settings.StreamRecordInfo.Values)
				{
					if (info.TriggerStream == stream && info.StartEventID == eventID)
					{
						info.RecordState = RecorderSettings.enStreamRecordState.Record;
						foreach (var recorder in recorderWriters.Keys)
						{
							if (!recorderWriters[recorder].Finished && recorderWriters[recorder].PlateRegion == plateRegion)
							{
								// StartDose is called with an empty user name, once for each
								// stream whose start event matches.
								string UserName = "";
								recorderWriters[recorder].StartDose(info.Stream, UserName);
							}
						}
						foreach (var recorder in recorderWritersH5.Keys)
						{
							if (!recorderWritersH5[recorder].Finished && recorderWritersH5[recorder].PlateRegion == plateRegion)
							{
								string UserName = "";
								recorderWritersH5[recorder].StartDose(info.Stream, UserName);
							}
						}
					}
				}
				if (Settings.StreamRecordInfo[stream].RecordState == RecorderSettings.enStreamRecordState.Record)
				{
					foreach (var recorder in recorderWriters.Keys)
					{
						if (!recorderWriters[recorder].Finished && recorderWriters[recorder].PlateRegion == plateRegion)
						{
							recorderWriters[recorder].WriteEvent(stream, eventID, timeStamp, eventDuration, data);
						}
					}
					foreach (var recorder in recorderWritersH5.Keys)
					{
						if (!recorderWritersH5[recorder].Finished && recorderWritersH5[recorder].PlateRegion == plateRegion)
						{
							recorderWritersH5[recorder].WriteEvent(stream, eventID, timeStamp, eventDuration, data);
						}
					}
				}
				// Stop handling comes after writing, so the stop event itself is still written
				// before recording turns Off.
				foreach (var info in Settings.StreamRecordInfo.Values)
				{
					if (info.TriggerStream == stream && info.StopEventID == eventID)
					{
						info.RecordState = RecorderSettings.enStreamRecordState.Off;
					}
				}
			}
		}

		/// <summary>
		/// A new average data packet comes in.
		/// </summary>
		public void AverageStream(Guid stream, int chID, Average avg)
        {
			if (Settings.StreamRecordInfo.ContainsKey(stream))
			{
				if (Settings.StreamRecordInfo[stream].RecordState == RecorderSettings.enStreamRecordState.Record)
				{
					// Only the native writer of the recorder that owns chID at the starting dose
					// receives averages, and averages with zero samples are skipped.
					if(recorderInfos.ContainsRecorderForChannel(chID, startDoseIndex))
                    {
						var recInfo = recorderInfos.GetRecorderForChannel(chID, startDoseIndex);
						if (avg.Samples != 0)
						{
							if (!recorderWriters[recInfo.ID].Finished)
							{
								recorderWriters[recInfo.ID].WriteAverage(stream, chID, avg.From, avg.To, avg.Mean, avg.StdDev, avg.Samples, 4);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears all streams - for use when an experiment is removed
		/// </summary>
		public void ClearStreams()
        {
			// Writers, the derived spike stream field and the duration are left unchanged.
			Settings.StreamRecordInfo.Clear();
			Settings.AnalogStreams.Clear();
			Settings.EventStreams.Clear();
			Settings.SegmentStreams.Clear();
			Settings.SpikeStreams.Clear();
		}

		/// <summary>
		/// Saves the final event data for a compound. This must sync up with the event send for the last dose)
		/// </summary>
		/// <param name="compoundID">Which compound has finished?</param>
		/// <param name="eventStream">Which stream is the stopping event in?</param>
		/// <param name="experimentStopEventID">Which ID does the stopping event have?</param>
		public void SetCompoundFinished(int compoundID, Guid eventStream, int experimentStopEventID, long timeStamp, int doseIndex)
        {
			// eventStream must be registered, because its record state is read by indexer; nothing
			// is written or marked unless that stream is recording.
			if (Settings.StreamRecordInfo[eventStream].RecordState == RecorderSettings.enStreamRecordState.Record)
			{
				// Each recorder of the dose with this compound gets the stop event once, with zero
				// duration and no data, and is then marked finished so every later write skips it.
				foreach (var pr in recorderInfos[doseIndex].Where(x => x.Value.InternalCompoundID == compoundID))
				{
					if (recorderWriters.ContainsKey(pr.Value.ID))
					{
						if (!recorderWriters[pr.Value.ID].Finished)
						{
							recorderWriters[pr.Value.ID].WriteEvent(eventStream, experimentStopEventID, timeStamp, 0, new long[] { });
						}
						recorderWriters[pr.Value.ID].Finished = true;
					}
					if (recorderWritersH5.ContainsKey(pr.Value.ID))
					{
						if (!recorderWritersH5[pr.Value.ID].Finished)
						{
							recorderWritersH5[pr.Value.ID].WriteEvent(eventStream, experimentStopEventID, timeStamp, 0, new long[] { });
						}
						recorderWritersH5[pr.Value.ID].Finished = true;
					}
				}
            }
        }

		/// <summary>
		/// This sets the tick for all streams - for use when recording offline
		/// </summary>
		public void SetTick(long tick)
		{
			// Only spike stream entities change, including a derived spike stream made by
			// AddStream.
			foreach(var stream in Settings.SpikeStreams.Values)
            {
				foreach(var entity in stream.Entities)
                {
					entity.Tick = tick;
                }
            }
		}

		/// <summary>
		/// This sets the channel conversion values for all streams - for use when recording offline
		/// </summary>
		public void SetChannel(long channelDataConversionFactor, int channelDataUnitExponent)
        {
			// Stored for HDF5 writers created later and copied into the existing ones now; native
			// writers never receive these values.
			this.channelDataConversionFactor = channelDataConversionFactor;
			this.channelDataUnitExponent = channelDataUnitExponent;
			foreach (var writer in recorderWritersH5.Values)
			{
				writer.ChannelDataUnitExponent = channelDataUnitExponent;
				writer.ChannelDataConversionFactor = channelDataConversionFactor;
			}
		}
	}
}
