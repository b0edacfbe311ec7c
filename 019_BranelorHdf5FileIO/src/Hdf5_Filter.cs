/*
 * Describes HDF5 data filters and decides which of them may be switched on together. Each concrete
 * filter reports a fixed profile, type id, name and description. FilterPipelineFactory holds one
 * filter per type id plus an on/off flag for each, and every enable or disable call goes through
 * rules linking shuffling to compression. Enabling a compression filter turns on an available
 * shuffling filter, disabling gzip turns shuffling off, and shuffling can only be enabled while
 * some compression filter is on. GetConfiguredH5FilterPipeline then hands out copies of the
 * enabled filters only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Hdf5.FileIO
{
    [Serializable]
    public abstract class Filter
    {
        public enum ProfileType
        {
            Compression = 0,
            Shuffling = 1,
            ErrorChecking = 2
        }

        public enum TypeId
        {
            GZIP = 0,
            SHUFFLING = 1
        }

        /// <summary>
        /// Values cast outside the three defined profiles fall to the default branch and give an
        /// empty string.
        /// </summary>
        public string ProfileName
        {
            get
            {
                switch (Profile)
                {
                    case ProfileType.Compression:
                        return "Compression";
                    case ProfileType.Shuffling:
                        return "Shuffling";
                    case ProfileType.ErrorChecking:
                        return "Error checking";
                    default:
                        return string.Empty;
                }
            }
        }
        public abstract ProfileType Profile { get; }
        public abstract TypeId Type { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
    }

    [Serializable]
    public class GzipFilter : Filter
    {
        /// <summary>
        /// Starts at 0 and changes only through the CompressionLevel setter.
        /// </summary>
        private UInt32 compressionLevel;
        public override ProfileType Profile
        {
            get { return ProfileType.Compression; }
        }
        public override TypeId Type
        {
            get { return TypeId.GZIP; }
        }
        public override string Name
        {
            get { return "Gzip Compression"; }
        }
        public override string Description
        {
            get { return "Data compression using the zlib library (part of the HDF5 defintion and thus provided by every HDF5 installation)."; }
        }
        public UInt32 CompressionLevel
        {
            get { return compressionLevel; }
            set
            {
                // The lower bound always holds for an unsigned value, so only the upper bound
                // matters: 7 is stored, while 10 or more leaves the previous level in place
                // without an error.
                if (0u <= value && value < 10u)
                    compressionLevel = value;
            }
        }
        public Tuple<int, int> RangeOfCompressionLevel
        {
            get { return new Tuple<int, int>(0, 9); }
        }
    }

    [Serializable]
    public class ShufflingFilter : Filter
    {
        public override ProfileType Profile
        {
            get { return ProfileType.Shuffling; }
        }
        public override TypeId Type
        {
            get { return TypeId.SHUFFLING; }
        }
        public override string Name
        {
            get { return "Shuffling"; }
        }
        public override string Description
        {
            get { return "Data is shuffled by its byte position in the data unit to improve compression performance." +
                         "That means the 1st, 2nd, 3rd, and 4th bytes of integers are stored together respectively."; }
        }
    }

    /// <summary>
    /// Builds a filter pipeline based on the selected filters.
    /// </summary>
    [Serializable]
    public class FilterPipelineFactory
    {
        
        /// <summary>
        /// Both dictionaries are filled in the same loop, so they always hold the same keys; later
        /// lookups in filterEnabled by an availableFilters key rely on this.
        /// </summary>
        private Dictionary<Filter.TypeId, Filter> availableFilters;
        private Dictionary<Filter.TypeId, bool> filterEnabled;
        /// <summary>
        /// The enabled map must have an entry for every passed filter's type, or the indexer
        /// throws; if two filters share a type, the later one replaces the earlier.
        /// </summary>
        public FilterPipelineFactory(IEnumerable<Filter> h5DataFilters, Dictionary<Filter.TypeId, bool> enabled)
        {
            availableFilters = new Dictionary<Filter.TypeId, Filter>();
            filterEnabled = new Dictionary<Filter.TypeId, bool>();
            foreach (var filter in h5DataFilters)
            {
                availableFilters[filter.Type] = filter;
                filterEnabled[filter.Type] = enabled[filter.Type];
            }
        }

        public Filter GetH5Filter(Filter.TypeId typeId)
        {
            if (availableFilters.ContainsKey(typeId))
                return availableFilters[typeId];
            return null;
        }

        /// <summary>
        /// Returned filters are clones, so changing one (for example a gzip level) does not alter
        /// the factory's stored filter.
        /// </summary>
        public Dictionary<Filter.TypeId, Filter> GetConfiguredH5FilterPipeline()
        {
            var configuredFilters = new Dictionary<Filter.TypeId, Filter>();
            foreach (var key in availableFilters.Keys)
            {
                if (filterEnabled[key])
                {
                    Filter copy = (Filter)ObjectCloner.Clone(availableFilters[key]);
                    configuredFilters[key] = copy;
                }
            }
            return configuredFilters;
        }

        public bool IsFilterEnabled(Filter.TypeId typeId)
        {
            return filterEnabled.ContainsKey(typeId) && filterEnabled[typeId];
        }

        /// <summary>
        /// Types other than shuffling and gzip are always allowed here; EnableFilter separately
        /// checks that the type is known.
        /// </summary>
        public bool CanEnableFilter(Filter.TypeId typeId)
        {
            if (typeId == Filter.TypeId.SHUFFLING)
                return checkShufflingEnablePrecondition();

            if (typeId == Filter.TypeId.GZIP)
                return checkGzipEnablePrecondition();

            return true;
        }

        /// <summary>
        /// Because the key sets match, GetH5Filter cannot return null once the ContainsKey check
        /// has passed.
        /// </summary>
        public bool EnableFilter(Filter.TypeId typeId)
        {
            if (filterEnabled.ContainsKey(typeId) && CanEnableFilter(typeId))
            {
                filterEnabled[typeId] = true;
                if (GetH5Filter(typeId).Profile == Filter.ProfileType.Compression)
                    postConditionCompressionActivated();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for an unknown or already disabled type. Example: with gzip and shuffling
        /// both on, DisableFilter(GZIP) turns both off and returns true.
        /// </summary>
        public bool DisableFilter(Filter.TypeId typeId)
        {
            if (filterEnabled.ContainsKey(typeId) && filterEnabled[typeId])
            {
                if (typeId == Filter.TypeId.GZIP)
                {
                    filterEnabled[typeId] = false;
                    postConditionCompressionDeactivated();
                    return true;
                }
                else
                {
                    filterEnabled[typeId] = false;
                    return true;
                }

            }

            return false;
        }

        private bool checkShufflingEnablePrecondition()
        {
            // Shuffling needs at least one enabled compression filter; with gzip off,
            // EnableFilter(SHUFFLING) returns false.
            return availableFilters.Any(f => f.Value.Profile == Filter.ProfileType.Compression && filterEnabled[f.Key]);

        }

        private bool checkGzipEnablePrecondition()
        {
            // Gzip is refused only while a different compression-profile filter is enabled, so
            // compression filters stay mutually exclusive.
            return !availableFilters.Any(f => f.Value.Profile == Filter.ProfileType.Compression && filterEnabled[f.Key] && f.Key != Filter.TypeId.GZIP);
        }

        // checks a condition that should hold after execution of GZIP deactivation behaviour
        private void postConditionCompressionDeactivated()
        {
            // Shuffling is switched off with gzip because the shuffling precondition no longer
            // holds.
            if (filterEnabled.ContainsKey(Filter.TypeId.SHUFFLING) && filterEnabled[Filter.TypeId.SHUFFLING])
            {
                filterEnabled[Filter.TypeId.SHUFFLING] = false;
            }
        }

        // checks a condition that should hold after execution of GZIP activation behaviour
        private void postConditionCompressionActivated()
        {
            // Sets the SHUFFLING key directly, so this auto-enable assumes the shuffling-profile
            // filter is registered under that type id.
            if (availableFilters.Any(f => f.Value.Profile == Filter.ProfileType.Shuffling && !filterEnabled[f.Key]))
            {
                filterEnabled[Filter.TypeId.SHUFFLING] = true;
            }
        }

    }
}
