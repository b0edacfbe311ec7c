// Stand-in for HDF.PInvoke (not served here): H5P, dataset creation property lists (chunking, gzip, shuffling).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Unlike HDF.PInvoke's H5P, whose static constructor calls H5.open, this stub has none and
    /// opens no library on first use.
    /// </summary>
    public sealed class H5P
    {
        /// <summary>H5P_DEFAULT is 0 in the C headers.</summary>
        public const long DEFAULT = 0;

        public static long DATASET_CREATE => H5DLLImporter.GetHid("H5P_CLS_DATASET_CREATE_ID_g");

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pcreate")]
        public static extern long create(long cls_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pclose")]
        public static extern int close(long plist);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_chunk")]
        public static extern int set_chunk(long plist_id, int ndims, ulong[] dim);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pget_layout")]
        public static extern H5D.layout_t get_layout(long plist_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pget_chunk")]
        public static extern int get_chunk(long plist_id, int max_ndims, ulong[] dim);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_deflate")]
        public static extern int set_deflate(long plist_id, uint level);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_shuffle")]
        public static extern int set_shuffle(long plist_id);
    }
}
