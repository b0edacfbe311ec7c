using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{


    public class CutoutReader : BaseSegmentReader<int>, ICutoutProvider
    {
        public int RecordingID
        {
            get { return reader.RecordingID; }
            set { reader.RecordingID = value; }
        }
        public CutoutReader(ISegmentReader<int> reader) : base(reader, enSegmentSubType.NeuroCutout)
        {
        }

        public void FileOpen(string fileName)
        {
            reader.FileOpen(fileName);
        }

        public void FileClose()
        {
            reader.FileClose();
        }
        
        /// <summary>
        /// Returns the spikes with occur between the time range
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="timeRange"></param>
        /// <returns></returns>
        public List<Spike> GetSpikes(int chID, TimeRange timeRange)
        {
            if (mapSegmentEntity.ContainsKey(chID))
            {
                List<Spike> spikeList = new List<Spike>();

                // Each call rewinds the reader to the start of this channel's entity, so calls for
                // different channels can be made in any order.
                reader.SetReaderPosition(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                var entity = SegmentStream.Entities.GetItem(mapSegmentEntity[chID].ID);
                bool newData = true;
                do
                {
                    DataSegment<int> tmpData = reader.ReadNextSegment(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                    // A null segment or a timestamp at or after the range end stops the loop;
                    // segments are taken to arrive in time order, so nothing later can fall inside
                    // the range.
                    if (tmpData != null && tmpData.TimeStamp < timeRange.To)
                    {
                        // Segments before the range start are read and skipped, which keeps the
                        // loop going without adding them.
                        if (timeRange.Contains(tmpData.TimeStamp))
                        {
                            int unitID = tmpData.SegmentID;
                            //---try to extract the right spike if it doesnt work e.g. not implemented in the lib
                            if (!tmpData.Segments.ContainsKey(unitID))
                            {
                                //---sometimes its 0 also for not sorted cutous
                                unitID = 0;
                            }
                            Spike spike = new Spike();
                            spike.Timestamp = tmpData.TimeStamp;
                            spike.UnitID = tmpData.SegmentID;
                            spike.Cutout = tmpData.Segments[unitID];
                            spike.PreInterval = entity.PreInterval;
                            spike.PostInterval = entity.PostInterval;

                            spikeList.Add(spike);
                        }
                    }
                    else
                    {
                        newData = false;
                    }
                } while (newData);
                return spikeList;
            }
            // Null marks a channel without a segment entity, while an empty list means the channel
            // exists but had no spikes.
            return null;
        }

        /// <summary>
        /// Get spike dictionary comprised of all channels read as defined by their segments within a specific time range.
        /// </summary>
        /// <param name="timeRange"></param>
        /// <returns></returns>
        public Dictionary<int, List<Spike>> GetSpikeDict(TimeRange timeRange)
        {
            return GetSpikeDict(mapSegmentEntity.Keys, timeRange);
        }

        public Dictionary<int, List<Spike>> GetSpikeDict(IEnumerable<int> chIDs, TimeRange timeRange)
        {
            var result = new Dictionary<int, List<Spike>>();
            foreach (int id in chIDs)
            {
                List<Spike> spikeList = GetSpikes(id, timeRange);
                // Channels without spikes, or without an entity, are left out of the dictionary
                // rather than mapped to empty lists.
                if (spikeList != null && spikeList.Count > 0)
                {
                    // A channel ID repeated in chIDs makes Add throw.
                    result.Add(id, spikeList);
                }
            }
            return result;
        }


        /// <summary>
        /// Get spike dictionary comprised of all channels.
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<Spike>> GetSpikeDict()
        {
            return GetSpikeDict(mapSegmentEntity.Keys);
        }

        public Dictionary<int, List<Spike>> GetSpikeDict(IEnumerable<int> chIDs)
        {
            var result = new Dictionary<int, List<Spike>>();
            foreach (int id in chIDs)
            {

                List<Spike> spikeList = GetSpikes(id);
                if (spikeList != null && spikeList.Count > 0)
                {
                    result.Add(id, spikeList);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns all spikes of a channel
        /// </summary>
        /// <param name="chID"></param>
        /// <returns></returns>
        public List<Spike> GetSpikes(int chID)
        {
            if (mapSegmentEntity.ContainsKey(chID))
            {
                List<Spike> spikeList = new List<Spike>();

                reader.SetReaderPosition(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                var entity = SegmentStream.Entities.GetItem(mapSegmentEntity[chID].ID);
                bool newData = true;
                do
                {
                    DataSegment<int> tmpData = reader.ReadNextSegment(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                    // Without a time range, reading goes on until the reader returns null at the
                    // end of the entity's data.
                    if (tmpData != null)
                    {
                        int unitID = tmpData.SegmentID;
                        //---try to extract the right spike if it doesnt work e.g. not implemented in the lib
                        if (!tmpData.Segments.ContainsKey(unitID))
                        {
                            //---sometimes its 0 also for not sorted cutous
                            unitID = 0;
                        }
                        Spike spike = new Spike();
                        spike.Timestamp = tmpData.TimeStamp;
                        spike.UnitID = tmpData.SegmentID;
                        spike.Cutout = tmpData.Segments[unitID];
                        spike.PreInterval = entity.PreInterval;
                        spike.PostInterval = entity.PostInterval;

                        spikeList.Add(spike);
                    }
                    else
                    {
                        newData = false;
                    }
                } while (newData);
                return spikeList;
            }
            return null;
        }

        /// <summary>
        /// Overrides the base method in case there are multiple streams.
        /// For cutout reading its important to find a neuronal cutout stream and to prefer one generated by BRANELORNeuroCutoutDetect if there is one.
        /// </summary>
        protected override InfoStreamSegment GetSegmentStream()
        {
            // Find all segment streams with type Cutout
            var streams = reader.GetSegmentStreams().Values.Where(x => x.DataSubType == enSegmentSubType.NeuroCutout).ToList();

            // If no streams found, abort
            if (streams.Count == 0)
                throw new InvalidDataException("No cutout stream found");

            // If there is only one segment stream, choose that one
            if (streams.Count == 1)
                return streams[0];

            // If there are multiple streams, return the first that has this predefined name
            var myStream = streams.FirstOrDefault(x => x.Label == NeuroCutoutStreamWriter.StreamLabel);

            if (myStream != null)
                return myStream;

            // Otherwise fall back to the first cutout stream
            return streams[0];
        }
    }
}
