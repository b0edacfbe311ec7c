// Stand-in for HDF.PInvoke (not served here): H5G, creating, opening and closing groups.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Binds to the Linux HDF5 library that Constants names, not HDF.PInvoke's Windows hdf5.dll.
    /// </summary>
    public sealed class H5G
    {
        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gcreate2", CharSet = CharSet.Ansi)]
        public static extern long create(long loc_id, string name, long lcpl_id = H5P.DEFAULT, long gcpl_id = H5P.DEFAULT, long gapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gopen2", CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long gapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gclose")]
        public static extern int close(long group_id);
    }
}
