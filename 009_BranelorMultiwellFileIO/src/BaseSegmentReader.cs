/*
 * Locates one segment stream of a chosen subtype in a segment reader and indexes its entities by
 * channel ID, so derived readers can fetch per-channel data. Initialize must run first: it sets
 * SegmentStream and rebuilds the channel map, and the accessors for conversion factor, tick and
 * exponent depend on both. InitializeAndReadDilutionSeries also reads the dilution series through
 * the same underlying reader, but only after initialization succeeds.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    public class BaseSegmentReader<T> where T : struct
    {

        protected ISegmentReader<T> reader;
        private readonly enSegmentSubType subType;

        public InfoStreamSegment SegmentStream { get; private set; }

        /// <summary>
        /// Keyed by the first source channel ID of each entity; if two entities share that first
        /// ID, Add throws during Initialize.
        /// </summary>
        protected Dictionary<int, InfoSegment> mapSegmentEntity = new Dictionary<int, InfoSegment>();

        protected BaseSegmentReader( ISegmentReader<T> reader, enSegmentSubType subType)
        {
            this.reader = reader;
            this.subType = subType;
        }

        /// <summary>
        /// Initialisation: gets segment stream and corresponding channel IDs
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            SegmentStream = GetSegmentStream();

            // The base GetSegmentStream throws rather than returning null, so this check only
            // matters for overrides that can return null.
            if (SegmentStream == null) return false;

            // The map is filled in place with Add, so without this clear a second Initialize would
            // throw on the channel keys already present.
            mapSegmentEntity.Clear();
            //---get Segments/ChannelIDs
            mapSegmentEntity = GetChannelIDToSegmentMap();

            return true; //no problem
        }


        
        public bool InitializeAndReadDilutionSeries(ExperimentSettings settings, bool readDilutionSeries = true)
        {
            if (!Initialize())
                return false;
            
            GetDilutionSeriesFromFile(settings, readDilutionSeries);
            return true;
        }

        private void GetDilutionSeriesFromFile(ExperimentSettings settings, bool readDilutionSeries= true)
        {
            var dsReader = DilutionSeriesReaderFactory.MakeDilutionSeriesReader(reader, settings);
            dsReader.ReadRecordingSeries(readDilutionSeries);
        }

        protected virtual InfoStreamSegment GetSegmentStream()
        {
            foreach (var item in reader.GetSegmentStreams())
            {
                // With several matching streams, the first one in the order GetSegmentStreams
                // enumerates them wins.
                if (item.Value.DataSubType == subType)
                {
                    return item.Value;
                }
            }

            // No stream found
            throw new InvalidDataException("No stream found with the correct subtype " + subType);
        }

        private Dictionary<int, InfoSegment> GetChannelIDToSegmentMap()
        {

            foreach (var entity in SegmentStream.Entities.GetItems().Values)
            {
                mapSegmentEntity.Add(entity.SourceChannels.Keys.First(), entity);
            }

            return mapSegmentEntity;
        }

        public long GetConversionFactor()
        {
            // Reads only the first entity's first source channel and treats its value as valid for
            // the whole stream; before Initialize, SegmentStream is null and this throws.
            return SegmentStream.Entities.GetItems().First().Value.SourceChannels.Values.First().ConversionFactor;
        }

        public long GetTick()
        {
            // The cast throws InvalidCastException if that channel is not an InfoBaseAnalog.
            return ((InfoBaseAnalog)SegmentStream.Entities.GetItems().First().Value.SourceChannels.Values.First()).Tick;
        }

        public int GetSignalExponent()
        {
            return ((InfoBaseAnalog)SegmentStream.Entities.GetItems().First().Value.SourceChannels.Values.First()).Unit.Exponent;
        }
    }
}
