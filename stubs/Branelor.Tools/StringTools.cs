// Stand-in for Branelor.Tools (the maker's library, not served): StringTools, shortens a path name for display.
using System.Collections.Generic;
using System.IO;

namespace Branelor.Tools
{
    public static class StringTools
    {
        /// <summary>
        /// Shortens the path to at most maxLength characters by putting "..." in place of the
        /// folders next to the file name, e.g. "C:\data\2024\run\plate1.mws" gives
        /// "C:\...\run\plate1.mws"; keeps the end of the file name when even that is too long.
        /// </summary>
        public static string ShortenPathname(string path, int maxLength)
        {
            if (path == null || path.Length <= maxLength)
                return path;

            const string ellipsis = "...";
            char separator = path.Contains("\\") ? '\\' : Path.DirectorySeparatorChar;
            var parts = new List<string>(path.Split(separator));
            string fileName = parts[parts.Count - 1];
            if (parts.Count > 2)
            {
                string root = parts[0];
                var tail = parts.GetRange(1, parts.Count - 1);
                while (tail.Count > 1)
                {
                    tail.RemoveAt(0);
                    string candidate = root + separator + ellipsis + separator + string.Join(separator.ToString(), tail);
                    if (candidate.Length <= maxLength)
                        return candidate;
                }
            }

            int keep = maxLength - ellipsis.Length;
            return keep > 0 ? ellipsis + fileName.Substring(fileName.Length - System.Math.Min(keep, fileName.Length)) : ellipsis.Substring(0, System.Math.Max(0, maxLength));
        }
    }
}
