/*
 * Writes one recorder's share of an acquisition into an HDF5 file through the Hdf5.FileIO Writer.
 * PrepareRawDataFile opens Path, stores the lab book as a root dataset and creates an
 * "Acquisition" group with a "Settings" subgroup holding AcquisitionSettings. It then registers
 * analog, event and spike streams, cutting raw and spike streams down to the recorder's channels
 * and gating most stream kinds by the Record flags. Registered analog groups are kept in a map so
 * StartDose can add datasets for a stream when a dose begins. Write calls then forward data, again
 * limiting raw channels and spikes to ChannelIDs. FinishRecording stores the duration and Close
 * closes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Accord.Math;

using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Class to export data into HDF5 files
    /// </summary>
    class RecorderWriterHdf : IRecorderWriter
    {
        #region Private fields...

        /// <summary>
        /// Replaced by PrepareRawDataFile; the write methods filter against these fields.
        /// </summary>
        private RecorderSettings recSettings = new RecorderSettings();
        private RecorderInfo recInfo = new RecorderInfo();

        private readonly Writer writer;

        /// <summary>
        /// Both groups are created in PrepareRawDataFile. WriteSettings writes into
        /// acquisitionSettingsGroup, so it needs that call to have run first.
        /// </summary>
        private Hdf5Group acquisitionGroup;
        private Hdf5Group acquisitionSettingsGroup;

        /// <summary>
        /// Filled only with the analog streams actually added to the file, and searched by
        /// StartDose to find the groups that need datasets.
        /// </summary>
        private readonly Dictionary<Hdf5Group, InfoStreamAnalog> mapH5Group2BranelorStream = new Dictionary<Hdf5Group, InfoStreamAnalog>();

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

        public RecorderWriterHdf(int id)
        {
            ID = id;
            writer = new Writer();
            // Starts as an empty list so the settings loop in PrepareRawDataFile runs even when
            // the caller sets nothing; assigning null would make that loop throw.
            AcquisitionSettings = new List<ISettingsHdf>();
        }

        #endregion

        #region Write methods...

        /// <summary>
        /// Function to write raw data into hdf5 file
        /// </summary>
        /// <param name="recSettings">Recorder settings</param>
        /// <param name="recInfo">Recorder info</param>
        /// <param name="meta">h5 file metadata</param>
        /// <param name="labBook">Collection containing experiment settings (Lab book)</param>
        public bool PrepareRawDataFile(RecorderSettings recSettings, RecorderInfo recInfo, FileMeta meta, LabBook labBook)
        {
            this.recSettings = recSettings;
            this.recInfo = recInfo;

            // Only a failure to open the file becomes false. Errors from the later writes
            // propagate as exceptions.
            try
            {
                writer.Open(Path, meta, false);
            }
            catch (Exception)
            {
                return false;
            }
            // A one-element dataset that holds the lab book as a single record.
            ulong[] dims = new ulong[1] { 1 };
            writer.WriteCustomDataset2Root(labBook.ID, labBook.Version, labBook.GetH5DataType(), dims, labBook.ToArray());

            DataSourceMeta sMeta = new DataSourceMeta()
            {
                DateTicks = meta.DateTimeTicks,
                From = 0,
                Version = 1
            };

            // The acquisition starts at 0 and takes the file's date ticks.
            acquisitionGroup = writer.AddAcquisition("Acquisition", sMeta);

            acquisitionSettingsGroup = writer.AddSettingsGroup(acquisitionGroup, "Settings");
            // Settings are written after their group exists, and WriteSettings skips null entries.
            foreach (var settings in AcquisitionSettings)
            {
                WriteSettings(settings);
            }

            // Analog streams
            foreach (Guid id in recSettings.AnalogStreams.Keys)
            {
                // Sort to data packages according to type
                if (recSettings.AnalogStreams[id].DataSubType == enAnalogSubType.Raw)
                {
                    // Electrode streams
                    if (recSettings.RecordElectrodeData)
                    {
                        // Raw electrode streams are copied and cut down to this recorder's
                        // channels. Channels the stream lacks (a deactivated well or an excluded
                        // channel) are left out, as the raw data file does.
                        InfoStreamAnalog info = new InfoStreamAnalog();
                        info.Copy(recSettings.AnalogStreams[id]);
                        info.Entities.Clear();

                        // Entities follow ChannelIDs order. For example, ChannelIDs {5, 2, 9} on a
                        // stream without channel 9 gives entities 5 then 2.
                        foreach (int ch in recInfo.ChannelIDs.Where(recSettings.AnalogStreams[id].Entities.Contains))
                        {
                            info.Entities.Add(recSettings.AnalogStreams[id].Entities.GetItem(ch));
                        }
                        Hdf5Group grp = writer.AddStream(acquisitionGroup, info);
                        mapH5Group2BranelorStream.Add(grp, info);
                    }
                }
                else if (recSettings.AnalogStreams[id].DataSubType == enAnalogSubType.AA)
                {
                    // Auxiliary streams
                    if (recSettings.RecordAuxiliary)
                    {
                        Hdf5Group grp = writer.AddStream(acquisitionGroup, recSettings.AnalogStreams[id]);
                        mapH5Group2BranelorStream.Add(grp, recSettings.AnalogStreams[id]);
                    }
                }
                else if (recSettings.AnalogStreams[id].DataSubType == enAnalogSubType.DIG)
                {
                    // Digital input streams
                    if (recSettings.RecordDigitalIn)
                    {
                        Hdf5Group grp = writer.AddStream(acquisitionGroup, recSettings.AnalogStreams[id]);
                        mapH5Group2BranelorStream.Add(grp, recSettings.AnalogStreams[id]);
                    }
                }
                else if (recSettings.AnalogStreams[id].DataSubType == enAnalogSubType.STG)
                {
                    // STG streams
                    if (recSettings.RecordSTG)
                    {
                        Hdf5Group grp = writer.AddStream(acquisitionGroup, recSettings.AnalogStreams[id]);
                        mapH5Group2BranelorStream.Add(grp, recSettings.AnalogStreams[id]);
                    }
                }
            }

            // Event streams
            foreach (Guid id in recSettings.EventStreams.Keys)
            {
                // Event streams are always added, with no Record flag check, and are not put in
                // the map, so StartDose never touches them.
                writer.AddStream(acquisitionGroup, recSettings.EventStreams[id]);
            }
            // Spike streams
            foreach (Guid id in recSettings.SpikeStreams.Keys)
            {
                // When RecordCutouts is off, no spike stream is registered at all.
                if (recSettings.RecordCutouts)
                {
                    // Adjust spike info
                    InfoStreamSpike info = new InfoStreamSpike();
                    info.Copy(recSettings.SpikeStreams[id]);
                    info.Entities.Clear();

                    foreach (int ch in recInfo.ChannelIDs.Where(recSettings.SpikeStreams[id].Entities.Contains))
                    {
                        info.Entities.Add(recSettings.SpikeStreams[id].Entities.GetItem(ch));
                    }
                    writer.AddStream(acquisitionGroup, info);
                }
            }
            // Returns true once every stream has been registered.
            return true;
        }

        public void Close()
        {
            writer.Close();
        }

        public void FinishRecording(long duration)
        {
            writer.UpdateAcquisitionDuration(duration);
        }

        public void StartDose(Guid stream, string dose)
        {
            // Adds datasets to every mapped group whose stream id matches; a stream that was not
            // registered because its flag was off has no group and is skipped.
            foreach (KeyValuePair<Hdf5Group, InfoStreamAnalog> grp in mapH5Group2BranelorStream)
            {
                if (grp.Value.Stream == stream)
                {
                    writer.AddStreamDatasets(grp.Key, grp.Value);
                }
            }
        }

        /// <summary>
        /// Data is forwarded unfiltered, unlike the RawDataPacket overload.
        /// </summary>
        public void WriteChannel<T>(Guid stream, long timeStamp, Dictionary<int, T[]> data) where T : struct
        {
            writer.WriteChannel(stream, timeStamp, data);
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, RawDataPacket<T> packet) where T : struct
        {
            // First we need to reduce the data packate to the channels we are saving
            if (recSettings.AnalogStreams[stream].DataSubType == enAnalogSubType.Raw)
            {
                Dictionary<int, DataChunk<T>> data = new Dictionary<int, DataChunk<T>>();
                // Recorded channels the packet lacks are skipped. Channels outside ChannelIDs are
                // dropped.
                foreach (int ch in recInfo.ChannelIDs.Where(packet.Data.ContainsKey))
                {
                    data.Add(ch, packet.Data[ch]);
                }
                // The reduced packet keeps the original From and To, so only its channel set
                // changes.
                RawDataPacket<T> newPacket = new RawDataPacket<T>(packet.From, packet.To, data);
                writer.WriteChannel(stream, timeStamp, newPacket);
            }
            else
            {
                writer.WriteChannel(stream, timeStamp, packet);
            }
        }

        public void WriteEvent<T>(Guid stream, DataEvent<T> evt) where T : struct
        {
            writer.WriteEvent(stream, evt.EventID, evt.TimeStamp, evt.Duration, evt.Info);
        }

        public void WriteEvent<T>(Guid stream, int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            writer.WriteEvent(stream, eventID, timeStamp, duration, info);
        }

        public void WriteMarker(Guid stream, int markerID, long timeStamp, EnMarkerSource source, EnMarkerType type, string label)
        {
            writer.WriteMarker(stream, markerID, timeStamp, source, type, label);
        }

        public void WriteSegment<T>(Guid stream, int id, DataSegment<T> segment) where T : struct
        {
            writer.WriteSegment(stream, id, segment);
        }

        public void WriteSettings(ISettingsHdf settings)
        {
            // Null settings are ignored rather than written.
            if (settings != null)
            {
                ulong[] dims = new ulong[1] { 1 };
                writer.WriteCustomDataset(acquisitionSettingsGroup, settings.ID, settings.Version, settings.GetH5DataType(), dims, settings.ToArray());
            }
        }

        public void WriteSpikes(Guid stream, int chID, List<DataSpike> spikes)
        {
            // Only spikes on this recorder's channels are written; the others are dropped without
            // error.
            if (recInfo.ChannelIDs.Contains(chID))
            {
                foreach (DataSpike spike in spikes)
                {
                    writer.WriteSpike(stream, chID, spike.TimeStamp, spike.Waveform);
                }
            }
        }

        public void WriteSpikes(Guid stream, int chID, List<Spike> spikes)
        {
            // Writes only when exactly one spike stream exists, and then always to that stream's
            // key. The stream argument is not used, and with zero or several spike streams nothing
            // is written.
            if (recInfo.ChannelIDs.Contains(chID) && recSettings.SpikeStreams.Count == 1)
            { 
                Guid guid = recSettings.SpikeStreams.Keys.First();

                // The power is ChannelDataUnitExponent + 6. For example, exponent -6 and factor 1
                // give 10^0 × 1 = 1, while exponent -9 and factor 100 give 10^-3 × 100 = 0.1.
                double scaleFactor = Math.Pow(10, ChannelDataUnitExponent - -6) * ChannelDataConversionFactor;
                foreach (Spike spike in spikes)
                {
                    // Scale data and remove the cutout offset at the end
                    double[] cut = spike.Cutout.Select(x => x * scaleFactor).ToArray();

                    // Accord's RemoveAt returns a copy one element shorter; for example, a
                    // 33-sample cutout is written as 32 samples.
                    writer.WriteSpike(guid, chID, spike.Timestamp, cut.RemoveAt(cut.Length - 1));
                }
            }
        }

        public void WriteTimeValue(Guid stream, int id, long timeStamp, double value)
        {
            writer.WriteTimeValue(stream, id, timeStamp, value);
        }

        public void WriteAverage<T>(Guid stream, int sensorID, long from, long to, T[] mean, T[] stdDev, int samples, int typeSize) where T : struct
        {
            // Averages and data blocks are not supported by this writer and throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public void WriteDataBlock<T>(Guid stream, int entityID, long from, long to, DataBlock<T> data)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
