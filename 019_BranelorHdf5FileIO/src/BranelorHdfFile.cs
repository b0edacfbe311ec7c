using System;
using System.Collections.Generic;
using System.Linq;
using HDF;
using HDF.PInvoke;
using System.IO;

using Branelor.DataStream;



namespace Branelor.Hdf5.FileIO
{
    // -------------------------------------------------------------------------------------------

    /// <summary>
    /// Class that represents the whole structure of an Hdf5 file.
    /// </summary>
    public class BranelorHdfFile
    {
        /// <summary>
        /// A new file starts closed, with default metadata, an acquisition whose stream
        /// dictionaries are all empty, and no custom groups. FileID and RootDataSets stay unset
        /// until something else assigns them.
        /// </summary>
        public BranelorHdfFile()
        {
            IsOpen = false;
            Meta = new FileMeta();
            Acquisition = new Acquisition();
            CustomData = new Dictionary<Guid, Hdf5Group>();
        }

        public bool IsOpen
        {
            get;
            internal set;
        }

        public FileMeta Meta
        {
            get;
            internal set;
        }

        public Identifier FileID
        {
            get;
            internal set;
        }

        public Hdf5Datasets RootDataSets
        {
            get;
            internal set;
        }

        public Acquisition Acquisition
        {
            get;
            internal set;
        }

        /// <summary>
        /// A dictionary that maps a unique key to a HDF5 Group. Stream IDs are used as keys.
        /// </summary>
        public Dictionary<Guid, Hdf5Group> CustomData
        {
            get;
            internal set;
        }


        /// <summary>
        /// IsOpen is cleared first. Then every stream reader or writer is closed, one kind after
        /// another, and its dictionary is emptied. If any Close throws, the readers after it stay
        /// open and their dictionaries keep their entries.
        /// </summary>
        public void Close()
        {
            IsOpen = false;

            // Sensor streams nest two levels deep, by sensor ID and then by sensor index. Each
            // array at the bottom is closed on its own.
            foreach(Guid key in Acquisition.SensorData.Keys)
            {
                foreach(int sensorId in Acquisition.SensorData[key].DataIO.Keys)
                {
                    foreach (int sensorIndex in Acquisition.SensorData[key].DataIO[sensorId].Keys)
                    {
                        Acquisition.SensorData[key].DataIO[sensorId][sensorIndex].Close();
                    }
                }
            }

            // Each dictionary is cleared only after its loop ends, because clearing it during the
            // foreach would invalidate the enumerator.
            Acquisition.SensorData.Clear();

            foreach (Guid key in Acquisition.ChannelData.Keys)
            {
                foreach (int channelId in Acquisition.ChannelData[key].DataIO.Keys)
                {
                    Acquisition.ChannelData[key].DataIO[channelId].Close();
                }
            }

            Acquisition.ChannelData.Clear();

            // EventStream does not create its DataIO in the constructor. An event stream whose
            // DataIO was never assigned throws NullReferenceException here. The same applies to
            // time-value, spike and marker streams.
            foreach (Guid key in Acquisition.EventData.Keys)
            {
                Acquisition.EventData[key].DataIO.Close();
            }

            Acquisition.EventData.Clear();

            foreach (Guid key in Acquisition.TimeValueData.Keys)
            {
                Acquisition.TimeValueData[key].DataIO.Close();
            }

            Acquisition.TimeValueData.Clear();

            foreach (Guid key in Acquisition.SpikeData.Keys)
            {
                Acquisition.SpikeData[key].DataIO.Close();
            }

            Acquisition.SpikeData.Clear();

            foreach (Guid key in Acquisition.MarkerData.Keys)
            {
                Acquisition.MarkerData[key].DataIO.Close();
            }

            Acquisition.MarkerData.Clear();

            // Every segment reader in the stream is closed, whatever its Int32 key.
            foreach (Guid key in Acquisition.SegmentData.Keys)
            {
                foreach(var dataIOSegmentObj in Acquisition.SegmentData[key].DataIO.Values)
                {
                    dataIOSegmentObj.Close();
                }
            }

            Acquisition.SegmentData.Clear();

            // Custom groups are only dropped from the dictionary. No Close is called on them here.
            CustomData.Clear();

        }

    }

    // -------------------------------------------------------------------------------------------

    /// <summary>
    /// Class that represents the file meta data. Used to interface with the Hdf5Attributes class.
    /// </summary>
    public class FileMeta
    {
        /// <summary>
        /// Creates a new instance of a file meta class.
        /// </summary>
        public FileMeta()
        {
            // some dummy values

            FileVersion     = 3;
            // These are the defaults. Zero ticks makes Date return DateTime.MinValue.
            ProgramName     = "Unknown";
            ProgramID       = Guid.Empty;
            ProgramVersion  = "Unknown";
            DateTimeTicks   = 0;
        }

        /// <summary>
        /// Copies all data from a FileMeta object to this instance.
        /// </summary>
        /// <param name="source"></param>
        public void Copy(FileMeta source)
        {
            // Only the name, version and ticks are copied. FileVersion and ProgramID keep the
            // values this instance already has.
            ProgramName = source.ProgramName;
            ProgramVersion = source.ProgramVersion;
            DateTimeTicks = source.DateTimeTicks;
        }


        /// <summary>
        /// The version of this meta class.
        /// </summary>
        public int FileVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the value of the creation time of the file in ticks.
        /// </summary>
        public Int64 DateTimeTicks
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the date of the creation time of the file.
        /// </summary>
        public DateTime Date
        {
            get
            {
                // DateTimeTicks counts 100-nanosecond units since 0001-01-01. A value that is
                // negative or beyond DateTime.MaxValue makes this getter throw
                // ArgumentOutOfRangeException.
                return new DateTime(DateTimeTicks);
            }
            set
            {
                DateTimeTicks = value.Ticks;
            }
        }

        /// <summary>
        /// Holds the name of the program the file was created with.
        /// </summary>
        public String ProgramName
        {
            get;
            set;
        }

        public Guid ProgramID
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the program version the file was created with.
        /// </summary>
        public String ProgramVersion
        {
            get;
            set;
        }

        // ----------

        /// <summary>
        /// Write the data of this instance to a file.
        /// </summary>
        /// <param name="file">File that holds the attributes.</param>
        public void Write(Hdf5File file)
        {
            // Write file version.
            //
            file.Attributes.Add<int>("Version", Version);

            // Write critical version.
            //
            file.Attributes.Add<int>("FileVersion", FileVersion);

            // Write program name.
            //
            file.Attributes.Add<String>("ProgramName", ProgramName);

            // Write programm ID.
            // 
            file.Attributes.Add<String>("ProgramID", ProgramID.ToString());

            // Write program version.
            //
            file.Attributes.Add<String>("ProgramVersion", ProgramVersion);

            // Write programm date.
            //
            file.Attributes.Add<String>("DateTime", Date.ToString());

            // Write programm date ticks.
            //
            file.Attributes.Add<Int64>("DateTimeTicks", DateTimeTicks);
        }

        /// <summary>
        /// Reads the attribute data from file and populates this instance.
        /// </summary>
        /// <param name="file">File that holds the attributes.</param>
        public void Read(Hdf5File file)
        {
            // Any failure, such as a missing attribute, a stored type that does not match the
            // cast, or a malformed Guid string, is replaced by one generic exception. Fields
            // assigned before the failure keep their new values.
            try
            {
                // The stored "FileVersion" decides whether ProgramID can be read. For files below 3,
                // ProgramID keeps its current value, which is Guid.Empty on a fresh instance.
                int version = (int)file.Attributes["Version"].Value;

                // Read critical version.
                //
                FileVersion = (int)file.Attributes["FileVersion"].Value;

                // Read program name.
                //
                ProgramName = (String)file.Attributes["ProgramName"].Value;

                // Reading program id was added in file format version 3
                if (FileVersion >= 3)
                {
                    // Read program id.
                    //
                    ProgramID = new Guid((String)file.Attributes["ProgramID"].Value);
                }

                // Read program version.
                //
                ProgramVersion = (String)file.Attributes["ProgramVersion"].Value;

                // Read date in ticks.
                DateTimeTicks = (Int64)file.Attributes["DateTimeTicks"].Value; 
            }
            catch(Exception)
            {
                // The original exception is not attached, so callers see only this message.
                throw new Exception("Error reading file header.");
            }
        }

        // ----------

        private Int32 Version = 1;
    }

    // -------------------------------------------------------------------------------------------

    public class Acquisition
    {
        public Acquisition()
        {
            Meta = new DataSourceMeta();
            Settings = null;
            SensorData = new Dictionary<Guid, SensorStream>();
            ChannelData = new Dictionary<Guid, ChannelStream>();
            EventData = new Dictionary<Guid, EventStream>();
            SpikeData = new Dictionary<Guid, SpikeStream>();
            MarkerData = new Dictionary<Guid, MarkerStream>();
            TimeValueData = new Dictionary<Guid, TimeValueStream>();
            SegmentData = new Dictionary<Guid, SegmentStream>();
        }

        public DataSourceMeta Meta
        {
            get;
            internal set;
        }

        public Hdf5Group Settings
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the sensor streams. The key is the ID on the stream.
        /// </summary>
        public Dictionary<Guid, SensorStream> SensorData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the analog streams. The key is the ID on the stream.
        /// </summary>
        public Dictionary<Guid, ChannelStream> ChannelData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the event streams holding. The key is the ID of the stream.
        /// </summary>
        public Dictionary<Guid, EventStream> EventData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the spike streams. The key is the ID of the stream.
        /// </summary>
        public Dictionary<Guid, SpikeStream> SpikeData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the time value streams. The key is the ID of the stream.
        /// </summary>
        public Dictionary<Guid, TimeValueStream> TimeValueData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the segment streams. The key is the ID of the stream.
        /// </summary>
        public Dictionary<Guid, SegmentStream> SegmentData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Dictionary containing the marker streams. The key is the ID of the stream.
        /// </summary>
        public Dictionary<Guid, MarkerStream> MarkerData
        {
            get;
            internal set;
        }
    }

    // -------------------------------------------------------------------------------------------

    public class DataSourceMeta
    {
        // --- operations ---

        public DataSourceMeta()
        {
            // From and To default to -1. Version stays 0 until Read or a setter changes it.
            DateTicks = 0;

            From = -1;
            To = -1;
        }

        // ------------------

        public Int32 Version
        {
            get;
            set;
        }

        // Date

        public Int64 DateTicks
        {
            get;
            set;
        }

        public DateTime Date
        {
            get
            {
                return new DateTime(DateTicks);
            }
            set
            {
                DateTicks = value.Ticks;
            }
        }

        // From

        public long From
        {
            get;
            set;
        }

        // To 

        public long To
        {
            get;
            set;
        }

        // --- operations ---

        public void Write(Hdf5Group group)
        {
            // Date is written as invariant-culture text next to the ticks. Read restores the date
            // from DateTicks only, so the text attribute is never read back.
            group.Attributes.Add("Version", Version);

            group.Attributes.Add("Date", Date.ToString(System.Globalization.CultureInfo.InvariantCulture));
            group.Attributes.Add("DateTicks", DateTicks);

            group.Attributes.Add("From", From);
            group.Attributes.Add("To", To);
        }

        public void Read(Hdf5Group group)
        {
            // Version

            Version = (int)group.Attributes["Version"].Value;

            // Date Ticks

            DateTicks = (long)group.Attributes["DateTicks"].Value;

            // From To

            From = (long)group.Attributes["From"].Value;
            // The casts unbox exactly Int32 or Int64. An attribute stored with any other type
            // throws InvalidCastException. Write stores these fields with their own types, so a
            // round trip matches.
            To   = (long)group.Attributes["To"].Value;
        }
    }

    // -------------------------------------------------------------------------------------------

    public class SensorStream
    {
        /// <summary>
        /// DataIO maps a sensor ID to a map from sensor index to array. Close walks both levels.
        /// </summary>
        public SensorStream(enFrameSubType subType)
        {
            SubType = subType;
            DataIO = new Dictionary<int, Dictionary<int, DataIOArray>>();
        }

        public enFrameSubType SubType
        {
            get;
            private set;
        }

        public Dictionary<int, Dictionary<int, DataIOArray>> DataIO
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// DataIO is keyed by channel ID, with one channel reader per key.
    /// </summary>
    public class ChannelStream
    {
        public ChannelStream(enAnalogSubType subType)
        {
            SubType = subType;
            DataIO = new Dictionary<int, DataIOChannels>();
        }

        public enAnalogSubType SubType
        {
            get;
            private set;
        }

        public Dictionary<int, DataIOChannels> DataIO {
            get;
            internal set;
        }
    }

    /// <summary>
    /// DataIO must be assigned before BranelorHdfFile.Close runs, because Close calls it without a
    /// null check.
    /// </summary>
    public class EventStream
    {
        public EventStream(enEventSubType subType)
        {
            SubType = subType;
        }

        public enEventSubType SubType
        {
            get;
            private set;
        }

        public DataIOEvent DataIO
        {
            get;
            internal set;
        }
    }

    public class SegmentStream
    {
        public SegmentStream(enSegmentSubType subType)
        {
            SubType = subType;
            DataIO = new Dictionary<Int32, DataIOSegment>();
        }

        public enSegmentSubType SubType
        {
            get;
            private set;
        }

        /// <summary>
        /// The property is get-only, so this dictionary instance is fixed for the stream's
        /// lifetime. Only its entries change.
        /// </summary>
        public Dictionary<Int32, DataIOSegment> DataIO { get; }
    }

    /// <summary>
    /// DataIO must be assigned before BranelorHdfFile.Close runs, because Close calls it without a
    /// null check.
    /// </summary>
    public class SpikeStream
    {
        public SpikeStream(enSpikeSubType subType)
        {
            SubType = subType;
        }

        public enSpikeSubType SubType
        {
            get;
            private set;
        }

        public DataIOSpikes DataIO
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// DataIO must be assigned before BranelorHdfFile.Close runs, because Close calls it without a
    /// null check.
    /// </summary>
    public class MarkerStream
    {
        public MarkerStream(enMarkerSubType subType)
        {
            SubType = subType;
        }

        public enMarkerSubType SubType
        {
            get;
            private set;
        }

        public DataIOMarker DataIO
        {
            get;
            internal set;
        }
    }
       
    /// <summary>
    /// DataIO must be assigned before BranelorHdfFile.Close runs, because Close calls it without a
    /// null check.
    /// </summary>
    public class TimeValueStream
    {
        public TimeValueStream(enTimeValueSubType subType)
        {
            SubType = subType;
        }

        public enTimeValueSubType SubType
        {
            get;
            private set;
        }

        public DataIOTimeValue DataIO
        {
            get;
            internal set;
        }
    }









}
