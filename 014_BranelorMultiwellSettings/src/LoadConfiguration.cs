/*
 * Holds one on/off flag per part of a Multiwell-App that can be loaded at startup. Reflection over
 * the class's own bool properties drives the bulk operations: testing all or any flags, building
 * an all-off instance and copying flags from another instance. New bool properties declared on
 * this class join those operations without further changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// A class holding information about what gets loaded when starting a Multiwell-App.
    /// </summary>
    public class LoadConfiguration
    {
        public bool Plate { get; set; }
        public bool LabBook { get; set; }
        public bool Experiment  { get; set; }
        public bool Analyzer  { get; set; }
        public bool DataSource { get; set; }
        public bool Stimulator { get; set; }
        public bool Recorder { get; set; }
        public bool Report { get; set; }
        public bool Displays { get; set; }
        public bool RawData { get; set; }
        public bool DeviceInfo { get; set; }
        public bool LiquidHandling { get; set; }
        public bool ExperimentDefinition { get; set; }

        /// <summary>
        /// Turns on every flag except DeviceInfo and ExperimentDefinition, which start false.
        /// </summary>
        public LoadConfiguration()
        {
            Plate = true;
            LabBook = true;
            Experiment = true;
            Analyzer = true;
            DataSource = true;
            Stimulator = true;
            Recorder = true;
            Report = true;
            Displays = true;
            RawData = true;
            DeviceInfo = false; // must be ignored
            LiquidHandling = true;
            ExperimentDefinition = false; // must be ignored.
        }

        /// <summary>
        /// Returns the public and non-public instance bool properties declared directly on the
        /// runtime type of l, leaving out inherited ones.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPublicBooleanProperties(LoadConfiguration l)
        {
            return l.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(x => x.PropertyType == typeof(bool));
        }

        /// <summary>
        /// All folds the flags with &amp;&amp; starting from true, and Any folds them with ||
        /// starting from false. If there were no flags, All would return true and Any false.
        /// </summary>
        public bool All() => GetPublicBooleanProperties(this).Aggregate(true, (b, info) => b && (bool) info.GetValue(this));
        public bool Any() => GetPublicBooleanProperties(this).Aggregate(false, (b, info) => b || (bool) info.GetValue(this));

        public static LoadConfiguration Everything => new LoadConfiguration();

        /// <summary>
        /// Builds a new instance each time and clears every flag via reflection, so callers can
        /// change it freely.
        /// </summary>
        public static LoadConfiguration Nothing
        {
            get
            {
                var l = new LoadConfiguration();
                foreach (var info in GetPublicBooleanProperties(l))
                {
                    info.SetValue(l, false);
                }
                return l;
            }
        }

        /// <summary>
        /// Overwrites each of this instance's flags with the matching value from source.
        /// </summary>
        public void Copy(LoadConfiguration source)
        {
            foreach (var info in GetPublicBooleanProperties(source))
            {
                info.SetValue(this, info.GetValue(source));
            }
        }
    }
}
