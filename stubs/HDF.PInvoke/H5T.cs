// Stand-in for HDF.PInvoke (not served here): H5T, datatypes; the predefined native types are read from the library's globals.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5T
    {
        public static readonly IntPtr VARIABLE = new IntPtr(-1);

        public enum class_t
        {
            NO_CLASS = -1,
            INTEGER = 0,
            FLOAT = 1,
            TIME = 2,
            STRING = 3,
            BITFIELD = 4,
            OPAQUE = 5,
            COMPOUND = 6,
            REFERENCE = 7,
            ENUM = 8,
            VLEN = 9,
            ARRAY = 10,
            NCLASSES
        }

        public enum direction_t
        {
            DEFAULT = 0,
            ASCEND = 1,
            DESCEND = 2
        }

        /// <summary>
        /// These read the globals of the C types signed char, short, int and long long and their
        /// unsigned forms, whereas HDF.PInvoke reads H5T_NATIVE_INT8_g through H5T_NATIVE_UINT64_g;
        /// they describe the same integers wherever those C types are 8, 16, 32 and 64 bits wide.
        /// </summary>
        public static long NATIVE_INT8 => H5DLLImporter.GetHid("H5T_NATIVE_SCHAR_g");
        public static long NATIVE_UINT8 => H5DLLImporter.GetHid("H5T_NATIVE_UCHAR_g");
        public static long NATIVE_INT16 => H5DLLImporter.GetHid("H5T_NATIVE_SHORT_g");
        public static long NATIVE_UINT16 => H5DLLImporter.GetHid("H5T_NATIVE_USHORT_g");
        public static long NATIVE_INT32 => H5DLLImporter.GetHid("H5T_NATIVE_INT_g");
        public static long NATIVE_UINT32 => H5DLLImporter.GetHid("H5T_NATIVE_UINT_g");
        public static long NATIVE_INT64 => H5DLLImporter.GetHid("H5T_NATIVE_LLONG_g");
        public static long NATIVE_UINT64 => H5DLLImporter.GetHid("H5T_NATIVE_ULLONG_g");
        public static long NATIVE_FLOAT => H5DLLImporter.GetHid("H5T_NATIVE_FLOAT_g");
        public static long NATIVE_DOUBLE => H5DLLImporter.GetHid("H5T_NATIVE_DOUBLE_g");
        public static long C_S1 => H5DLLImporter.GetHid("H5T_C_S1_g");

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tcreate")]
        public static extern long create(class_t type, IntPtr size);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tcopy")]
        public static extern long copy(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tclose")]
        public static extern int close(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_class")]
        public static extern class_t get_class(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_size")]
        public static extern IntPtr get_size(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tset_size")]
        public static extern int set_size(long type_id, IntPtr size);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tis_variable_str")]
        public static extern int is_variable_str(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tinsert", CharSet = CharSet.Ansi)]
        public static extern int insert(long parent_id, string name, IntPtr offset, long member_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tpack")]
        public static extern int pack(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_native_type")]
        public static extern long get_native_type(long type_id, direction_t direction);
    }
}
