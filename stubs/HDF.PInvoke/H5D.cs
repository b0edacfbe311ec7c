// Stand-in for HDF.PInvoke (not served here): H5D, creating, opening, extending, reading and writing datasets.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Binds each call directly to its HDF5 C entry point, with create and open going to the
    /// version-2 H5Dcreate2 and H5Dopen2. The library is the Linux one that Constants names, where
    /// HDF.PInvoke names the Windows hdf5.dll. Only these dataset calls are declared.
    /// </summary>
    public sealed class H5D
    {
        public enum layout_t
        {
            LAYOUT_ERROR = -1,
            COMPACT = 0,
            CONTIGUOUS = 1,
            CHUNKED = 2,
            VIRTUAL = 3,
            NLAYOUTS = 4
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dcreate2", CharSet = CharSet.Ansi)]
        public static extern long create(long loc_id, string name, long type_id, long space_id, long lcpl_id = H5P.DEFAULT, long dcpl_id = H5P.DEFAULT, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dopen2", CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dclose")]
        public static extern int close(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dget_space")]
        public static extern long get_space(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dget_type")]
        public static extern long get_type(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dget_create_plist")]
        public static extern long get_create_plist(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dset_extent")]
        public static extern int set_extent(long dset_id, ulong[] size);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dread")]
        public static extern int read(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dwrite")]
        public static extern int write(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);
    }
}
