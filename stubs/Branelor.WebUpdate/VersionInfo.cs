// Stand-in for Branelor.WebUpdate (the maker's update service, not served): VersionInfo, one published version.
using System;

namespace Branelor.WebUpdate
{
    public class VersionInfo
    {
        public enum enUpdateLevel
        {
            Smart,
            Minor,
            Critical
        }

        public VersionInfo(Version version, enUpdateLevel updateLevel)
        {
            Version = version;
            UpdateLevel = updateLevel;
        }

        public Version Version { get; }

        public enUpdateLevel UpdateLevel { get; }
    }
}
