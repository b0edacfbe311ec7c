// Stand-in for HDF.PInvoke (not served here): Constants, the HDF5 shared library that every DllImport names (Debian's libhdf5-103-1, by its exact soname so Mono finds it without a dllmap).
namespace HDF.PInvoke
{
    public static class Constants
    {
        public const string DLLFileName = "libhdf5_serial.so.103";
    }
}
