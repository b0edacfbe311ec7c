using System.Collections.Generic;
using System.Linq;
using GalmeNex;

namespace Branelor.Multiwell.Remote.IPC
{
    public static class SharedMemoryInfoHelper
    {
        /// <summary>
        /// A device that an instance has entered in the shared memory takes that entry's Enabled
        /// flag; a device that no instance holds is enabled.
        /// </summary>
        public static void UpdateHeadstageInfosFromSharedMemoryInfos(List<InfoHeadstage> devices, List<InfoHeadstage> sharedHeadstages)
        {
            foreach (var device in devices)
            {
                var shared = sharedHeadstages.FirstOrDefault(h => h != null && h.Equals(device));
                device.Enabled = shared?.Enabled ?? true;
            }
        }
    }
}
