// Stand-in for HDF.PInvoke (not served here): H5DLLImporter, reads the library's global ids (H5T_NATIVE_INT32_g, H5P_CLS_..._g) after H5open, as the C macros H5T_NATIVE_INT32, H5P_DATASET_CREATE do.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    internal static class H5DLLImporter
    {
        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        private static readonly IntPtr handle = Open();

        private static IntPtr Open()
        {
            H5.open();
            return dlopen(Constants.DLLFileName, RTLD_NOW);
        }

        /// <summary>The value of the hid_t global named symbol.</summary>
        public static long GetHid(string symbol)
        {
            IntPtr address = dlsym(handle, symbol);
            if (address == IntPtr.Zero)
                throw new EntryPointNotFoundException(symbol);
            return Marshal.ReadInt64(address);
        }
    }
}
