/*
 * Identifies an experiment run by a GUID, an integer ID and a plate region, with value equality
 * over all three fields. HasEqualBase compares only GUID and ID, so the same run in two plate
 * regions matches there but not under ==.
 */
using System;

namespace Branelor.Multiwell.Utilities
{
    public readonly struct ExperimentIdentifier
    {
        /// <summary>
        /// Pairs an empty GUID with int.MinValue and region 0, so it equals any identifier built
        /// from those same values.
        /// </summary>
        public static ExperimentIdentifier InvalidID = new ExperimentIdentifier(Guid.Empty, int.MinValue);
        public Guid ExperimentGuid { get; }

        public int ID { get; }

        public int PlateRegion { get; }

        public ExperimentIdentifier(Guid experiment, int id, int plateRegion = 0)
        {
            ID = id;
            PlateRegion = plateRegion;
            ExperimentGuid = experiment;
        }

        public override bool Equals(object obj)
        {
            if (obj is ExperimentIdentifier == false)
            {
                return false;
            }

            ExperimentIdentifier exp = (ExperimentIdentifier)obj;
            return exp.ExperimentGuid == ExperimentGuid && exp.ID == ID && exp.PlateRegion == PlateRegion;
        }

        public override int GetHashCode()
        {
            // Combines the three fields by repeated multiplication by 31, so identifiers that are
            // equal under Equals give equal hashes.
            int hash = 19;
            hash = hash * 31 + ExperimentGuid.GetHashCode();
            hash = hash * 31 + ID.GetHashCode();
            hash = hash * 31 + PlateRegion.GetHashCode();

            return hash;
        }

        public static bool operator ==(ExperimentIdentifier exp1, ExperimentIdentifier exp2)
        {
            return exp1.Equals(exp2);
        }

        public static bool operator !=(ExperimentIdentifier exp1, ExperimentIdentifier exp2)
        {
            return !exp1.Equals(exp2);
        }

        public static bool HasEqualBase(ExperimentIdentifier exp1, ExperimentIdentifier exp2)
        {
            return exp1.ExperimentGuid == exp2.ExperimentGuid && exp1.ID == exp2.ID;
        }

        public override string ToString()
        {
            return "Experiment: " + ExperimentGuid + ", ID: " + ID + ", Region: " + PlateRegion;
        }
    }
}
