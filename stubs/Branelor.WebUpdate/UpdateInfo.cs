// Stand-in for Branelor.WebUpdate (the maker's update service, not served): UpdateInfo, the versions newer than the running one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.WebUpdate
{
    public class UpdateInfo
    {
        public UpdateInfo(Version currentVersion, IEnumerable<VersionInfo> publishedVersions)
        {
            NewerVersions = publishedVersions.Where(x => x.Version > currentVersion).OrderBy(x => x.Version).ToList();
        }

        public IReadOnlyList<VersionInfo> NewerVersions { get; }

        public VersionInfo NewestVersion => NewerVersions.LastOrDefault();

        public bool HasNewerVersion()
        {
            return NewerVersions.Count > 0;
        }

        /// <summary>Critical when any newer version is critical.</summary>
        public VersionInfo.enUpdateLevel GetHighestUpdateLevel()
        {
            return NewerVersions.Select(x => x.UpdateLevel).DefaultIfEmpty(VersionInfo.enUpdateLevel.Smart).Max();
        }
    }
}
