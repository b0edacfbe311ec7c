// Stand-in for HDF.PInvoke (not served here): H5F, creating, opening, flushing and closing files.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5F
    {
        public const uint ACC_RDONLY = 0x0000u;
        public const uint ACC_RDWR = 0x0001u;
        public const uint ACC_TRUNC = 0x0002u;
        public const uint ACC_EXCL = 0x0004u;

        public enum scope_t
        {
            LOCAL = 0,
            GLOBAL = 1
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fcreate", CharSet = CharSet.Ansi)]
        public static extern long create(string filename, uint flags, long create_plist = H5P.DEFAULT, long access_plist = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fopen", CharSet = CharSet.Ansi)]
        public static extern long open(string filename, uint flags, long plist = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fflush")]
        public static extern int flush(long object_id, scope_t scope);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fclose")]
        public static extern int close(long file_id);
    }
}
