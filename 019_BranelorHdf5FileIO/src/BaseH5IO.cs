/*
 * Defines the shared type names and GUIDs that tag stored HDF5 objects by kind, and gives concrete
 * readers and writers a file handle and a way to close it. The constants come in name and Guid
 * pairs. Each stream kind has a Stream pair, an EntityMeta pair and an EntityData pair, and
 * segments add a timestamp pair. Close shuts the wrapper file first and then the optional raw
 * handle. GetItemCount turns a dataset shape of rank one to three into a flat element count.
 */
using System;

namespace Branelor.Hdf5.FileIO
{
    public abstract class BaseH5IO
    {
        /// <summary>
        /// Close calls this without a null check, so it must be set before Close is called.
        /// </summary>
        public BranelorHdfFile File { get; internal set; }
        public string Application { get; internal set; }
        public Guid ApplicationID { get; internal set; }

        /// <summary>
        /// A lone name string; unlike the type constants below it has no Guid partner.
        /// </summary>
        public static string StreamSubType = "SubType";

        /// <summary>
        /// File-level type pairs. The string and the Guid of a pair are meant to be used together,
        /// as Identifier carries both.
        /// </summary>
        public static string DataFileType = "BranelorData";
        public static Guid DataFileTypeID = new Guid("CABB6CDD-47E0-417A-8E04-5664CBBC449B");

        public static string SettingsFileType = "BranelorSettings";
        public static Guid SettingsFileTypeID = new Guid("BBDBAB5F-5C91-406C-9632-12CB1CB38D60");



        /// <summary>
        /// Entity-level type pairs. DataIOArray.CreateDataset, for example, stamps its dataset with
        /// the TypeSensorEntityData pair through Identifier.Write. These fields are static and not
        /// readonly, so reassigning one changes what every later writer records.
        /// </summary>
        public static string TypeAcquisition = "Acquisition";
        public static Guid TypeIDAcquisition = new Guid("650D88CE-9F24-4B20-AC2B-254DEFD12761");

        public static string TypeAcqSettings = "AcqSettings";
        public static Guid TypeIDAcqSettings = new Guid("AE56A21C-5270-42D4-8C37-122CB0F118EC");

        public static string TypeSensorStream = "SensorStream";
        public static Guid TypeIDSensorStream = new Guid("15E5A1FE-DF2F-421B-8B60-23EEB2213C45");

        public static string TypeSensorEntityMeta = "SensorMeta";
        public static Guid TypeIDSensorEntityMeta = new Guid("AB2AA189-2E72-4148-A2EF-978119223412");

        public static string TypeSensorEntityData = "SensorData";
        public static Guid TypeIDSensorEntityData = new Guid("49DA47DF-F397-4121-B5DA-35317A93E705");

        public static string TypeChannelStream = "ChannelStream";
        public static Guid TypeIDChannelStream = new Guid("9217AEB4-59A0-4D7F-BDCD-0371C9FD66EB");

        public static string TypeChannelEntityMeta = "ChannelMeta";
        public static Guid TypeIDChannelEntityMeta = new Guid("9E8AC9CD-5571-4EE5-BBFA-8E9D9C436DAA");

        public static string TypeChannelEntityData = "ChannelData";
        public static Guid TypeIDChannelEntityData = new Guid("5EFE7932-DCFE-49FF-BA53-25ACCFF5D622");

        public static string TypeEventStream = "EventStream";
        public static Guid TypeIDEventStream = new Guid("09F288A5-6286-4BED-A05C-02859BAEA8E3");

        public static string TypeEventEntityMeta = "EventMeta";
        public static Guid TypeIDEventEntityMeta = new Guid("8F58017A-1279-4D0F-80B0-78F2D80402B4");

        public static string TypeEventEntityData = "EventData";
        public static Guid TypeIDEventEntityData = new Guid("ABCA7B0C-B6CE-49FA-AD74-A20C352FE4A7");

        public static string TypeSegmentStream = "SegmentStream";
        public static Guid TypeIDSegmentStream = new Guid("DD6D8CBE-71A1-4FD1-8A0D-C58DC8EEA787");

        public static string TypeSegmentEntityMeta = "SegmentMeta";
        public static Guid TypeIDSegmentEntityMeta = new Guid("02961D89-A9A2-4B74-9B32-37F828A79973");

        public static string TypeSegmentEntityData = "SegmentData";
        public static Guid TypeIDSegmentEntityData = new Guid("890197AE-379B-42DD-BEFD-6FE750D9CFA6");

        public static string TypeSegmentTimestampEntityData = "SegmentTimeStamps";
        public static Guid TypeIDSegmentTimestampEntityData = new Guid("0912EE47-16CA-47FC-893C-F130758ADED7");

        public static string TypeSpikeStream = "SpikeStream";
        public static Guid TypeIDSpikeStream = new Guid("26EFE891-C075-409B-94F8-EB3A7DD68C94");

        public static string TypeSpikeEntityMeta = "SpikeMeta";
        public static Guid TypeIDSpikeEntityMeta = new Guid("E1D7616F-621C-4A26-8F60-A7E63A9030B7");

        public static string TypeSpikeEntityData = "SpikeData";
        public static Guid TypeIDSpikeEntityData = new Guid("3E8AAACC-268B-4057-B0BB-45D7DC9EC73B");

        public static string TypeTimeValueStream = "TimeValueStream";
        public static Guid TypeIDTimeValueStream = new Guid("EC258E20-A7D9-48CA-B66C-68355E277D09");

        public static string TypeTimeValueEntityMeta = "TimeValueMeta";
        public static Guid TypeIDTimeValueEntityMeta = new Guid("47D473F4-3130-4163-A73B-8203D7C21264");

        public static string TypeTimeValueEntityData = "TimeValueData";
        public static Guid TypeIDTimeValueEntityData = new Guid("A6ED1133-E575-431E-9274-28A76BE16AB0");


        public static string TypeMarkerStream = "MarkerStream";
        public static Guid TypeIDMarkerStream = new Guid("06797DC9-789F-4B27-8E16-8582C08C5F93");

        public static string TypeMarkerEntityMeta = "MarkerMeta";
        public static Guid TypeIDMarkerEntityMeta = new Guid("191F9CD6-A0BA-44F1-90FC-F80D21224394");

        public static string TypeMarkerEntityData = "MarkerData";
        public static Guid TypeIDMarkerEntityData = new Guid("C0E7C47E-DE95-4CBD-A0A6-F05B122944ED");


        /// <summary>
        /// Optional lower-level handle. When it is null, Close skips it and closes only File.
        /// </summary>
        protected Hdf5File h5File;

        /// <summary>
        /// Closes File first, then closes and disposes h5File if one was set.
        /// </summary>
        public void Close()
        {
            File.Close();
            if (h5File != null)
            {
                h5File.Close();
                h5File.Dispose();
            }
        }

        /// <summary>
        /// Ranks above three, and an empty array, leave the count at 0. For example, {100, 13, 13}
        /// gives 100*13*13 = 16900. The products are plain ulong multiplications, so in an
        /// unchecked context a result beyond ulong range wraps around.
        /// </summary>
        public static ulong GetItemCount(ulong[] dims)
        {
            ulong numberOfItems = 0;
            if (dims.Length == 1) { numberOfItems = dims[0]; }
            if (dims.Length == 2) { numberOfItems = dims[0] * dims[1]; }
            if (dims.Length == 3) { numberOfItems = dims[0] * dims[1] * dims[2]; }
            return numberOfItems;
        }
    }
}
