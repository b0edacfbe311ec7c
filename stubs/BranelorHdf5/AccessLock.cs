// Stand-in for BranelorHdf5 (the maker's library, not served): AccessLock, one process-wide lock around HDF5 file access; it may be released on another thread than the one that took it.
using System.Threading;

namespace BranelorHdf5
{
    public static class AccessLock
    {
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public static void Lock()
        {
            semaphore.Wait();
        }

        public static void Release()
        {
            semaphore.Release();
        }
    }
}
