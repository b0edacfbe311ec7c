// Stand-in for HDF.PInvoke (not served here): H5A, attributes addressed by object name.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Binds each call straight to its HDF5 entry point in the Linux library that Constants names,
    /// where HDF.PInvoke names the Windows hdf5.dll. Only the by-name attribute calls and type,
    /// read, write and close are declared.
    /// </summary>
    public sealed class H5A
    {
        [DllImport(Constants.DLLFileName, EntryPoint = "H5Acreate_by_name", CharSet = CharSet.Ansi)]
        public static extern long create_by_name(long loc_id, string obj_name, string attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aopen_by_name", CharSet = CharSet.Ansi)]
        public static extern long open_by_name(long loc_id, string obj_name, string attr_name, long aapl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aexists_by_name", CharSet = CharSet.Ansi)]
        public static extern int exists_by_name(long loc_id, string obj_name, string attr_name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Adelete_by_name", CharSet = CharSet.Ansi)]
        public static extern int delete_by_name(long loc_id, string obj_name, string attr_name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aget_type")]
        public static extern long get_type(long attr_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aread")]
        public static extern int read(long attr_id, long type_id, IntPtr buf);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Awrite")]
        public static extern int write(long attr_id, long type_id, IntPtr buf);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aclose")]
        public static extern int close(long attr_id);
    }
}
