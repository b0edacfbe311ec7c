// Stand-in for HDF.PInvoke (not served here): H5F, creating, opening, flushing and closing files.
using System.IO;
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

        // The programs name their files with Windows' separator (\), which HDF5 takes as one on Windows only;
        // here the name goes to the library with this system's separator, as Mono's IOMAP does for its own file calls.
        public static long create(string filename, uint flags, long create_plist = H5P.DEFAULT, long access_plist = H5P.DEFAULT) =>
            H5Fcreate(filename.Replace('\\', Path.DirectorySeparatorChar), flags, create_plist, access_plist);

        public static long open(string filename, uint flags, long plist = H5P.DEFAULT) =>
            H5Fopen(filename.Replace('\\', Path.DirectorySeparatorChar), flags, plist);

        [DllImport(Constants.DLLFileName, CharSet = CharSet.Ansi)]
        private static extern long H5Fcreate(string filename, uint flags, long create_plist, long access_plist);

        [DllImport(Constants.DLLFileName, CharSet = CharSet.Ansi)]
        private static extern long H5Fopen(string filename, uint flags, long plist);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fflush")]
        public static extern int flush(long object_id, scope_t scope);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fclose")]
        public static extern int close(long file_id);
    }
}
