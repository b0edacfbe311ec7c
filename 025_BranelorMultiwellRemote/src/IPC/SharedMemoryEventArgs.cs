using System;

namespace Branelor.Multiwell.Remote.IPC
{
    public class SharedMemoryEventArgs : EventArgs
    {
        public SharedMemoryInfo[] SharedMemoryInfos { get; }

        public SharedMemoryEventArgs(SharedMemoryInfo[] sharedMemoryInfos)
        {
            SharedMemoryInfos = sharedMemoryInfos;
        }
    }
}
