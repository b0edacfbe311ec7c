using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Helper class to handle the file functionality.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Flushes the HDF to file.
        /// </summary>
        /// <param name="_fileId">The file identifier.</param>
        public static void FlushToFile(long _fileId)
        {
            // GLOBAL scope flushes every file in the mount hierarchy, not only the one this id
            // refers to.
            H5F.flush(_fileId, H5F.scope_t.GLOBAL);
        }


    }
}
