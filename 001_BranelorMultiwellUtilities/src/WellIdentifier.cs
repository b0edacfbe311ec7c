/*
 * Gives a well value identity: equal when experiment GUID and ID both match, with GetHashCode, ==
 * and != following that rule, so identifiers compare by content and work as dictionary keys.
 */
using System;

namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// Identifies a well by its ID within an experiment run; equal when both GUID and ID match.
    /// </summary>
    public class WellIdentifier
    {
        public Guid ExperimentGuid { get; }

        public int ID { get; }

        public WellIdentifier(Guid experiment, int id)
        {
            ExperimentGuid = experiment;
            ID = id;
        }

        public override bool Equals(object obj)
        {
            return obj is WellIdentifier well && well.ExperimentGuid == ExperimentGuid && well.ID == ID;
        }

        public override int GetHashCode()
        {
            int hash = 19;
            hash = hash * 31 + ExperimentGuid.GetHashCode();
            hash = hash * 31 + ID.GetHashCode();

            return hash;
        }

        public static bool operator ==(WellIdentifier well1, WellIdentifier well2)
        {
            // A null left side equals only a null right side; a non-null left with a null right
            // gives false, since the type test in Equals fails on null.
            return well1 is null ? well2 is null : well1.Equals(well2);
        }

        public static bool operator !=(WellIdentifier well1, WellIdentifier well2)
        {
            return !(well1 == well2);
        }

        public override string ToString()
        {
            return "Experiment: " + ExperimentGuid + ", Well: " + ID;
        }
    }
}
