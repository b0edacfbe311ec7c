/*
 * Writes one recorder's share of an acquisition into a raw data file through a RawDataFileIO
 * Writer. PrepareRawDataFile must run first. It stores the settings and recorder info that later
 * write calls filter against. It then builds a file header from the metadata and lab book and a
 * recording header listing analog, event and segment streams, opens Path and writes both headers.
 * Write calls then pass data on to the writer, restricting raw analog data and spikes to the
 * recorder's channels. Several IRecorderWriter operations throw NotSupportedException and
 * StartDose does nothing. FinishRecording passes the duration to the writer and Close closes it.
 */
using System;
using System.Collections.Generic;

using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using Branelor.RawDataFileIO;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Class to export data into BRANELOR raw data files
    /// </summary>
    class RecorderWriterBranelor : IRecorderWriter
    {
        #region Private fields...

        /// <summary>
        /// Empty placeholders until PrepareRawDataFile replaces them. The header helpers and write
        /// methods read these fields, not the method parameters.
        /// </summary>
        private RecorderSettings recSettings = new RecorderSettings();
        private RecorderInfo recInfo = new RecorderInfo();

        /// <summary>
        /// One writer per instance, created in the constructor; Close closes it and it is not
        /// reopened here.
        /// </summary>
        private readonly Writer writer;

        #endregion

        #region Public members...
        /// <summary>
        /// Gets/sets...
        /// </summary>
        public bool Finished { get; set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public int PlateRegion { get; set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public int ChannelDataUnitExponent { get; set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public long ChannelDataConversionFactor { get; set; }

        /// <summary>
        /// Gets/sets...
        /// </summary>
        public List<ISettingsHdf> AcquisitionSettings { get; set; }

        #endregion

        #region Constructor

        public RecorderWriterBranelor(int id)
        {
            ID = id;
            writer = new Writer();
        }

        #endregion

        public void Close()
        {
            writer.Close();
        }

        public void FinishRecording(long duration)
        {
            writer.FinishRecording(duration);
        }

        /// <summary>
        /// Path must be set before the call because Open uses it. Exceptions from Open or the
        /// header writes propagate, so the method returns true whenever it completes.
        /// </summary>
        public bool PrepareRawDataFile(RecorderSettings recSettings, RecorderInfo recInfo, Hdf5.FileIO.FileMeta meta, LabBook labBook)
        {
            this.recSettings = recSettings;
            this.recInfo = recInfo;

            // MeaLayout and MeaName both come from the lab book's PlateLayout, and the file
            // comment is the recorder's CompoundID.
            Branelor.RawDataFileIO.FileHeader fHeader = new FileHeader()
            {
                Date = meta.Date,
                DateTicks = meta.DateTimeTicks,
                ProgramName = meta.ProgramName,
                ProgramVersion = meta.ProgramVersion,

                Magic = labBook.Magic,
                Guid = labBook.ExperimentGuid,
                MeaLayout = labBook.PlateLayout,
                MeaName = labBook.PlateLayout,
                MeaSN = labBook.PlateID,
                Comment = recInfo.CompoundID,

                FileVersion = 1
            };
            // The recording header starts with empty labels and a zero duration; the final
            // duration is handed to the writer later by FinishRecording.
            RecordingHeader rHeader = new RecordingHeader()
            {
                Label = "",
                Comment = "",
                RecordingType = "",
                RecordingID = 0,
                TimeStamp = 0,
                Duration = 0
            };

            // All streams are added to the header before the file is opened, so the header is
            // complete when WriteRecordingHdr writes it.
            AddAnalogStreamsToHeader(rHeader, recInfo);
            AddEventStreamsToHeader(rHeader, recInfo);
            AddSegmentStreamsToHeader(rHeader, recInfo);

            writer.Magic = labBook.Magic;
        
            writer.Open(Path);
            writer.WriteFileHdr(fHeader);
            writer.WriteRecordingHdr(rHeader);

            return true;
        }

        #region Private helpers...

        /// <summary>
        /// Only segment streams that also have an entry in StreamRecordInfo are added. Each label
        /// gets "_" plus the compound ID; for example, "Segments" with compound "C12" becomes
        /// "Segments_C12". Entities are gathered per well, in the order of WellIDs.
        /// </summary>
        private void AddSegmentStreamsToHeader(RecordingHeader rHeader, RecorderInfo info)
        {
            foreach (Guid id in recSettings.SegmentStreams.Keys)
            {
                if (recSettings.StreamRecordInfo.ContainsKey(id))
                {
                    rHeader.AddSegmentStream(id, recSettings.SegmentStreams[id].SourceStream, recSettings.SegmentStreams[id].DataSubType, recSettings.SegmentStreams[id].Label + "_" + info.CompoundID);
                    foreach (int wellID in info.WellIDs)
                    {
                        foreach (InfoSegment iseg in recSettings.SegmentStreams[id].Entities.GetItems(wellID))
                        {
                            rHeader.AddSegmentStreamEntity(id, iseg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event streams take every entity of the stream, not only those of this recorder's wells.
        /// </summary>
        private void AddEventStreamsToHeader(RecordingHeader rHeader, RecorderInfo info)
        {
            foreach (Guid id in recSettings.EventStreams.Keys)
            {
                if (recSettings.StreamRecordInfo.ContainsKey(id))
                {
                    rHeader.AddEventStream(id, recSettings.EventStreams[id].SourceStream, recSettings.EventStreams[id].DataSubType, recSettings.EventStreams[id].Label + "_" + info.CompoundID);
                    foreach (var entities in recSettings.EventStreams[id].Entities.GetItems())
                    {
                        rHeader.AddEventStreamEntity(id, entities.Value);
                    }
                }
            }
        }

        private void AddAnalogStreamsToHeader(RecordingHeader rHeader, RecorderInfo info)
        {
            foreach (Guid id in recSettings.AnalogStreams.Keys)
            {
                if (recSettings.StreamRecordInfo.ContainsKey(id))
                {
                    rHeader.AddAnalogStream(id, recSettings.AnalogStreams[id].SourceStream, recSettings.AnalogStreams[id].DataSubType, recSettings.AnalogStreams[id].Label + "_" + info.CompoundID);
                    // Raw streams list only the channels of this recorder's wells. Every other
                    // analog subtype keeps all of its channels.
                    if (recSettings.AnalogStreams[id].DataSubType == enAnalogSubType.Raw)
                    {
                        foreach (int wellID in info.WellIDs)
                        {
                            foreach (InfoChannel iChannel in recSettings.AnalogStreams[id].Entities.GetItems(wellID))
                            {
                                rHeader.AddAnalogStreamChannel(id, iChannel);
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<int, InfoChannel> iChannel in recSettings.AnalogStreams[id].Entities.GetItems())
                        {
                            rHeader.AddAnalogStreamChannel(id, iChannel.Value);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The stream must be a key of AnalogStreams; otherwise the indexer throws
        /// KeyNotFoundException. Raw data is written in ChannelIDs order, skipping channels the
        /// packet lacks. Other subtypes write every channel in the packet.
        /// </summary>
        public void WriteChannel<T>(Guid stream, long timeStamp, RawDataPacket<T> packet) where T : struct
        {
            // First we need to reduce the data packate to the channels we are saving
            if (recSettings.AnalogStreams[stream].DataSubType == enAnalogSubType.Raw)
            {
                foreach (int ch in recInfo.ChannelIDs)
                {
                    if (packet.Data.ContainsKey(ch))
                    {
                        writer.WriteAnalog(stream, ch, packet.Data[ch].TimeStamp, packet.Data[ch].Data, 4);
                    }
                }
            }
            else
            {
                foreach (int ch in packet.Data.Keys)
                {
                    writer.WriteAnalog(stream, ch, packet.Data[ch].TimeStamp, packet.Data[ch].Data, 4);
                }
            }
        }

        public void WriteEvent<T>(Guid stream, DataEvent<T> evt) where T : struct
        {
            // Events pass through unfiltered, whatever wells the recorder covers.
            writer.WriteEvent(stream, evt.EventID, evt.TimeStamp, evt.Duration, evt.Info, 8);
        }

        public void WriteEvent<T>(Guid stream, int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            writer.WriteEvent(stream, eventID, timeStamp, duration, info, 8);
        }

        public void WriteSegment<T>(Guid stream, int id, DataSegment<T> segment) where T : struct
        {
            // Segments pass through unfiltered, keeping the segment's own Tag.
            writer.WriteSegment(stream, id, segment.TimeStamp, segment.Segments, 4, segment.Tag);
        }

        public void WriteSpikes(Guid stream, int chID, List<Spike> spikes)
        {
            // Spikes on channels outside this recorder are dropped without error.
            if (recInfo.ChannelIDs.Contains(chID))
            {
                foreach (Spike spike in spikes)
                {
                    // Each spike becomes its own one-channel segment keyed by chID, with tag -1.
                    Dictionary<int, int[]> data = new Dictionary<int, int[]>();
                    data.Add(chID, spike.Cutout);
                    writer.WriteSegment(stream, chID, spike.Timestamp, data, 4, -1);
                }
            }
        }

        public void WriteAverage<T>(Guid stream, int sensorID, long from, long to, T[] mean, T[] stdDev, int samples, int typeSize) where T : struct
        {
            writer.WriteAverage(stream, sensorID, from, to, mean, stdDev, samples, typeSize);
        }

        /// <summary>
        /// This and the following operations are not available for this file type and throw
        /// NotSupportedException.
        /// </summary>
        public void WriteDataBlock<T>(Guid stream, int entityID, long from, long to, DataBlock<T> data)
        {
            throw new NotSupportedException();
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, Dictionary<int, T[]> data) where T : struct
        {
            throw new NotSupportedException();
        }

        public void WriteMarker(Guid stream, int markerID, long timeStamp, EnMarkerSource source, EnMarkerType type, string label)
        {
            throw new NotSupportedException();
        }

        public void WriteSettings(ISettingsHdf settings)
        {
            throw new NotSupportedException();
        }

        public void WriteTimeValue(Guid stream, int id, long timeStamp, double value)
        {
            throw new NotSupportedException();
        }

        public void WriteSpikes(Guid stream, int chID, List<DataSpike> spikes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Dose changes leave the raw data file untouched.
        /// </summary>
        public void StartDose(Guid stream, string dose)
        {
        }
    }
}
