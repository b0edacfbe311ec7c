// Stand-in for HDF.PInvoke (not served here): H5S, dataspaces (extents and hyperslab selections).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5S
    {
        public const long ALL = 0;
        public const ulong UNLIMITED = ulong.MaxValue;

        public enum class_t
        {
            NO_CLASS = -1,
            SCALAR = 0,
            SIMPLE = 1,
            NULL = 2
        }

        /// <summary>
        /// This stub defines only NOOP, SET and OR; HDF.PInvoke's seloper_t also has AND, XOR,
        /// NOTB, NOTA, APPEND, PREPEND and INVALID.
        /// </summary>
        public enum seloper_t
        {
            NOOP = -1,
            SET = 0,
            OR = 1
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Screate")]
        public static extern long create(class_t type);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Screate_simple")]
        public static extern long create_simple(int rank, ulong[] dims, ulong[] maxdims);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sclose")]
        public static extern int close(long space_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_simple_extent_ndims")]
        public static extern int get_simple_extent_ndims(long space_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_simple_extent_dims")]
        public static extern int get_simple_extent_dims(long space_id, ulong[] dims, ulong[] maxdims);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sselect_hyperslab")]
        public static extern int select_hyperslab(long space_id, seloper_t op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
    }
}
