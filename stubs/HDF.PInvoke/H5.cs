// Stand-in for HDF.PInvoke (not served here): H5, the library-wide calls and the index/iteration enums.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5
    {
        public enum index_t
        {
            UNKNOWN = -1,
            NAME = 0,
            CRT_ORDER = 1,
            N = 2
        }

        public enum iter_order_t
        {
            UNKNOWN = -1,
            INC = 0,
            DEC = 1,
            NATIVE = 2,
            N = 3
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5open")]
        public static extern int open();
    }
}
