// Stand-in for HDF.PInvoke (not served here): H5O, opening objects of any kind and asking what they are (the HDF5 1.10 H5O_info_t).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Unlike HDF.PInvoke, whose H5O has a static constructor that calls H5.open, this stub has no
    /// static constructor, so first use of the class does not open the HDF5 library.
    /// </summary>
    public sealed class H5O
    {
        public enum type_t
        {
            UNKNOWN = -1,
            GROUP = 0,
            DATASET = 1,
            NAMED_DATATYPE = 2,
            NTYPES = 3
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct hdr_info_t
        {
            public uint version;
            public uint nmesgs;
            public uint nchunks;
            public uint flags;
            public ulong space_total;
            public ulong space_meta;
            public ulong space_mesg;
            public ulong space_free;
            public ulong mesg_present;
            public ulong mesg_shared;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public ulong fileno;
            public ulong addr;
            public type_t type;
            public uint rc;
            public long atime;
            public long mtime;
            public long ctime;
            public long btime;
            public ulong num_attrs;
            public hdr_info_t hdr;
            public ulong meta_size_obj_index_size;
            public ulong meta_size_obj_heap_size;
            public ulong meta_size_attr_index_size;
            public ulong meta_size_attr_heap_size;
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oopen", CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oclose")]
        public static extern int close(long object_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oget_info_by_name", CharSet = CharSet.Ansi)]
        public static extern int get_info_by_name(long loc_id, string name, ref info_t oinfo, long lapl_id = H5P.DEFAULT);
    }
}
