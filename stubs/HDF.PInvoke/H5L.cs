// Stand-in for HDF.PInvoke (not served here): H5L, iterating the links of a group and reading external links.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Binds each call straight to its HDF5 C entry point in the Linux library that Constants
    /// names, where HDF.PInvoke names the Windows hdf5.dll. Only link iteration, existence, info
    /// and external-link value calls are declared.
    /// </summary>
    public sealed class H5L
    {
        public enum type_t
        {
            ERROR = -1,
            HARD = 0,
            SOFT = 1,
            EXTERNAL = 64,
            MAX = 255
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public type_t type;
            public uint corder_valid;
            public long corder;
            public int cset;
            /// <summary>The union of the address (hard link) and the value size (soft, external link).</summary>
            public IntPtr u;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int iterate_t(long group, IntPtr name, ref info_t info, IntPtr op_data);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Literate")]
        public static extern int iterate(long grp_id, H5.index_t idx_type, H5.iter_order_t order, ref ulong idx, iterate_t op, IntPtr op_data);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lexists", CharSet = CharSet.Ansi)]
        public static extern int exists(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lget_info", CharSet = CharSet.Ansi)]
        public static extern int get_info(long loc_id, string name, ref info_t linfo, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lget_val", CharSet = CharSet.Ansi)]
        public static extern int get_val(long loc_id, string name, IntPtr buf, IntPtr size, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lunpack_elink_val")]
        public static extern int unpack_elink_val(IntPtr ext_linkval, IntPtr link_size, ref uint flags, ref IntPtr filename, ref IntPtr obj_path);
    }
}
