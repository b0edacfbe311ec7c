/*
 * Writes marker events as binary records into an extendable one-dimensional dataset and reads them
 * back grouped by marker ID. CreateDataset must run first, and it takes the record type from the
 * first Meta entry. Each Write serializes one record with ToArray and hands it to the dataset
 * buffer. Read rewinds to the first chunk and drains ReadNextChunk, which parses records in the
 * same field order that ToArray writes.
 */
using Branelor.DataStream;
using static Branelor.Hdf5.FileIO.BaseH5IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Class for IO operations for marker data.
    /// </summary>
    /// <seealso cref="Branelor.Hdf5.FileIO.DataIOBase" />
    public class DataIOMarker : DataIOBase
    {
        /// <summary>
        /// Gets the marker info stream.
        /// </summary>
        public Dictionary<int, InfoMarker> Meta { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOMarker"/> class.
        /// </summary>
        /// <param name="meta">The meta.</param>
        public DataIOMarker(Dictionary<int, InfoMarker> meta)
        {
            Version = 1;
            Meta = meta;
        }

        internal override void CreateDataset(Hdf5Group group, string name,
            Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            // The dataset starts at 1000 records, may grow without limit, and is chunked in blocks
            // of 1000.
            var dims = new[] { (ulong)1000 };
            var maximumDims = new[] { ulong.MaxValue };
            var chunkDims = new[] { (ulong)1000 };

            Identifier = new Identifier
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = TypeMarkerEntityData,
                TypeID = TypeIDMarkerEntityData
            };
            Dataset = group.Datasets.Add(Identifier.Instance);

            // Meta must hold at least one entry, because its first entry supplies the record data
            // type.
            var keys = new List<int>(Meta.Keys);
            Dataset.Initialize(filterPipeline, Meta[keys[0]].GetMarkerDataType(), dims, maximumDims, chunkDims);
            Identifier.Write(Dataset);
            Dataset.Attributes.Add("Version", Version);
        }

        internal void Write(int markerID, long timeStamp, 
            EnMarkerSource source, EnMarkerType type, string label)
        {
            var data = ToArray(markerID, timeStamp, source, type, label);
            // Records are passed to the dataset buffer one at a time.
            Dataset.WriteToBuffer(data, 1);
        }

        /// <summary>
        /// Gets the array containing the marker data.
        /// </summary>
        /// <param name="markerID">The marker identifier.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="source">The source.</param>
        /// <param name="type">The type.</param>
        /// <param name="label">The label.</param>
        /// <returns>Byte array containing the marker data in serialized form.</returns>
        public static byte[] ToArray(int markerID, long timeStamp,
            EnMarkerSource source, EnMarkerType type, string label)
        {
            // Record layout is a 4-byte marker ID, an 8-byte time stamp, then three 8-byte values.
            // Each value is the address of an unmanaged ANSI copy of the source name, the type
            // name and the trimmed label, so a record is 36 bytes whatever the label length. The
            // label must not be null, since it is trimmed.
            var dataStream = new MemoryStream();
            var dataWriter = new BinaryWriter(dataStream);
            
            dataWriter.Write(markerID);
            dataWriter.Write(timeStamp);
            // Enum values are written by name, so ReadNextChunk can recover them with Enum.Parse.
            dataWriter.Write(Marshal.StringToHGlobalAnsi($"{source}").ToInt64());
            dataWriter.Write(Marshal.StringToHGlobalAnsi($"{type}").ToInt64());
            dataWriter.Write(Marshal.StringToHGlobalAnsi($"{label.Trim()}").ToInt64());
            return dataStream.ToArray();
        }

        internal Dictionary<int, List<DataMarker>> Read()
        {
            var dataMarkers = new Dictionary<int, List<DataMarker>>();
            // Rewinds so that the whole dataset is read, regardless of any earlier ReadNextChunk
            // calls.
            SetFilePosToFirstChunk();
            while (true)
            {
                // A null chunk ends the loop, so an empty dataset yields an empty dictionary.
                var chunk = ReadNextChunk();
                if (chunk == null)
                {
                    break;
                }
                foreach (var item in chunk)
                {
                    // Groups records by marker ID and keeps each marker's records in file order.
                    if (!dataMarkers.ContainsKey(item.MarkerID))
                    {
                        dataMarkers.Add(item.MarkerID, new List<DataMarker>());
                    }
                    dataMarkers[item.MarkerID].Add(item);
                }
            }
            return dataMarkers;
        }

        internal List<DataMarker> ReadNextChunk()
        {
            var dataMarkers = new List<DataMarker>();
            var dataChunk = Dataset.ReadNextChunk();
            if (dataChunk == null)
            {
                return null;
            }
            using (var binReader = new BinaryReader(new MemoryStream(dataChunk.Data)))
            {
                // Parses records until the stream ends. A trailing partial record raises
                // EndOfStreamException, which stops parsing and keeps the records already read.
                while (binReader.BaseStream.Position != binReader.BaseStream.Length)
                {
                    try
                    {
                        // cast is okay because size is fix defined
                        var markerID = binReader.ReadInt32();
                        var timeStamp = binReader.ReadInt64();
                        // Each string field is read back by turning the stored 64-bit address into
                        // a pointer and copying the ANSI string found there.
                        var source = (EnMarkerSource)Enum.Parse(typeof(EnMarkerSource), Marshal.PtrToStringAnsi((IntPtr)binReader.ReadInt64()) ?? string.Empty);
                        var type = (EnMarkerType)Enum.Parse(typeof(EnMarkerType), Marshal.PtrToStringAnsi((IntPtr)binReader.ReadInt64()) ?? string.Empty);
                        var label = Marshal.PtrToStringAnsi((IntPtr)binReader.ReadInt64());
                        dataMarkers.Add(new DataMarker(markerID, timeStamp, source, type, label));
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                }
            }
            return dataMarkers;
        }
    }
}
