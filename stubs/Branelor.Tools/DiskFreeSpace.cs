// Stand-in for Branelor.Tools (the maker's library, not served): DiskFreeSpace, the free bytes on the drive
// (mount) that holds a path.
using System;
using System.IO;
using System.Linq;

namespace Branelor.Tools
{
    public static class DiskFreeSpace
    {
        /// <summary>Bytes available to the user on the drive with the longest root that the path lies on.</summary>
        public static long GetAvailableFreeBytes(string path)
        {
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            var drive = DriveInfo.GetDrives()
                .Where(d => fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .First();
            return drive.AvailableFreeSpace;
        }
    }
}
