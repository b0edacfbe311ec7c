/*
 * Both methods look up linkName relative to the file's root id. IsExternalLink reports whether it
 * names an external link. GetExternalLinkTarget reads the link's packed value into a native
 * buffer, unpacks it, and returns only the target file name.
 */
using System;
using System.Runtime.InteropServices;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO.Helpers
{
    /// <summary>
    /// Tells external links (to an object in another file) from the file's own objects.
    /// </summary>
    public static class LinkHelper
    {
        public static bool IsExternalLink(Hdf5File file, string linkName)
        {
            var info = new H5L.info_t();
            // Short-circuiting means get_info runs only for an existing name, and any negative
            // return gives false.
            return H5L.exists(file.Id, linkName) > 0
                && H5L.get_info(file.Id, linkName, ref info) >= 0
                && info.type == H5L.type_t.EXTERNAL;
        }

        /// <summary>
        /// The name of the file that the external link linkName points into.
        /// </summary>
        public static string GetExternalLinkTarget(Hdf5File file, string linkName)
        {
            var info = new H5L.info_t();
            if (H5L.get_info(file.Id, linkName, ref info) < 0)
                throw new Hdf5LinkAccessException("Cannot read the link " + linkName);
            IntPtr value = Marshal.AllocHGlobal(info.u);
            try
            {
                uint flags = 0;
                IntPtr fileName = IntPtr.Zero;
                IntPtr objectPath = IntPtr.Zero;
                if (H5L.get_val(file.Id, linkName, value, info.u) < 0
                    || H5L.unpack_elink_val(value, info.u, ref flags, ref fileName, ref objectPath) < 0)
                    throw new Hdf5LinkAccessException("Cannot read the external link " + linkName);
                // The unpacked fileName points into the buffer, so it is copied before the finally
                // block frees that buffer.
                return Marshal.PtrToStringAnsi(fileName);
            }
            finally
            {
                Marshal.FreeHGlobal(value);
            }
        }
    }
}
