/*
 * Set algebra over a map from experiment identifier to the set of well identifiers in that
 * experiment. Intersect, Except and Union each build a new map with new HashSet instances and
 * leave both inputs unchanged. Example: a = {E1:{W1,W2}, E2:{W3}} and b = {E1:{W2,W4}, E3:{W5}}
 * give Intersect {E1:{W2}}, Except(a,b) {E1:{W1}, E2:{W3}} and Union {E1:{W1,W2,W4}, E2:{W3},
 * E3:{W5}}.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    public class ExperimentWellSet : Dictionary<ExperimentIdentifier, HashSet<WellIdentifier>>
    {
        /// <summary>
        /// Keeps only experiments found in both maps, and drops an experiment whose wells don't
        /// overlap instead of keeping it with an empty set.
        /// </summary>
        public static ExperimentWellSet Intersect(ExperimentWellSet a, ExperimentWellSet b)
        {
            ExperimentWellSet result = new ExperimentWellSet();

            foreach (var expID in a.Keys)
            {
                if (b.ContainsKey(expID))
                {
                    // add new instance
                    result.Add(expID, new HashSet<WellIdentifier>());

                    result[expID].UnionWith(a[expID]);
                    result[expID].IntersectWith(b[expID]);

                    if (result[expID].Count == 0)
                    {
                        result.Remove(expID);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks only at the experiments of baseSet, so experiments found only in except never
        /// appear, and removing every well of an experiment drops its key.
        /// </summary>
        public static ExperimentWellSet Except(ExperimentWellSet baseSet, ExperimentWellSet except)
        {
            ExperimentWellSet result = new ExperimentWellSet();

            foreach (var expID in baseSet.Keys)
            {
                if (except.ContainsKey(expID))
                {
                    // add new instance
                    result.Add(expID, new HashSet<WellIdentifier>());

                    result[expID].UnionWith(baseSet[expID]);
                    result[expID].ExceptWith(except[expID]);

                    if (result[expID].Count == 0)
                    {
                        result.Remove(expID);
                    }
                }
                else
                {
                    // Not in except: the wells are copied as they are, and an empty set stays as
                    // an empty entry.
                    result.Add(expID, new HashSet<WellIdentifier>());
                    result[expID].UnionWith(baseSet[expID]);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Unlike Intersect and Except, an experiment whose combined set is empty is kept with an
        /// empty set.
        /// </summary>
        public static ExperimentWellSet Union(ExperimentWellSet a, ExperimentWellSet b)
        {
            ExperimentWellSet result = new ExperimentWellSet();
        
            // Collecting the keys in a set first gives an experiment found in both maps a single
            // entry, because adding the same key twice to result would throw.
            HashSet<ExperimentIdentifier> allKeys = new HashSet<ExperimentIdentifier>(a.Keys);
            foreach (var key in b.Keys)
            {
                allKeys.Add(key);
            }

            foreach (var expID in allKeys)
            {
                // add new instance
                result.Add(expID, new HashSet<WellIdentifier>());

                if (a.ContainsKey(expID))
                {
                    result[expID].UnionWith(a[expID]);
                }
                if (b.ContainsKey(expID))
                {
                    result[expID].UnionWith(b[expID]);
                }
            }

            return result;
        }
    }
}
