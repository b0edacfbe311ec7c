/*
 * Keeps cache entries, each a well, dose and channel, in the order they were fetched, and hands
 * them back oldest first for eviction. Fetch moves an entry to the back, and Access records the
 * entries of the latest request. RemoveNext passes over the head once if it belongs to that
 * request. It takes no lock of its own.
 */
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CacheAccessFIFO : ICacheAccessRegistry
    {
        /// <summary>
        /// Eviction queue: the head is the oldest fetch and the back is the newest.
        /// </summary>
        private List<CacheElement> doseAccessList = new List<CacheElement>();
        /// <summary>
        /// Entries of the most recent Access call only; each call replaces them.
        /// </summary>
        private List<CacheElement> lastAccessed = new List<CacheElement>();

        public void Access(WellIdentifier well, List<string> doses, int channel)
        {
            lastAccessed.Clear();
            foreach (var dose in doses)
            {
                lastAccessed.Add(new CacheElement(well, dose, channel));
            }
        }

        public void Access(WellIdentifier well, string dose, List<int> channels)
        {
            lastAccessed.Clear();
            foreach (var t in channels)
            {
                lastAccessed.Add(new CacheElement(well, dose, t));
            }
        }

        public CacheElement RemoveNext()
        {
            // Indexing an empty list throws, so the queue must hold an entry;
            // GetNumCacheElementsForRemoval returns 0 in that case.
            var next = doseAccessList[0];
            // Only one rotation happens: with queue [A,B] and both A and B last accessed, A moves
            // behind B and B is returned.
            if (lastAccessed.Count > 0 && lastAccessed.Any(x => x.Equals(next)))
            {
                doseAccessList.RemoveAt(0);
                doseAccessList.Add(next);
            }

            var result = doseAccessList[0];
            doseAccessList.RemoveAt(0);
            return result;
        }

        public List<CacheElement> RemoveNext(int n)
        {
            var result = new List<CacheElement>();
            for (var i = 0; i < n; i++)
            {
                result.Add(RemoveNext());
            }
            return result;
        }

        public void Fetch(WellIdentifier well, List<string> doses, int channel)
        {
            foreach (var dose in doses)
            {
                var x = new CacheElement(well, dose, channel);
                // Drops the earlier queue entry for the same element before appending it, which
                // moves it to the back.
                for (var i = 0; i < doseAccessList.Count; i++)
                {
                    if (doseAccessList[i].Equals(x))
                    {
                        doseAccessList.RemoveAt(i);
                    }
                }
                doseAccessList.Add(x);
            }
        }

        public void Fetch(WellIdentifier well, string dose, List<int> channels)
        {
            foreach (var t in channels)
            {
                var x = new CacheElement(well, dose, t);
                for (var i = 0; i < doseAccessList.Count; i++)
                {
                    if (doseAccessList[i].Equals(x))
                    {
                        doseAccessList.RemoveAt(i);
                    }
                }
                doseAccessList.Add(x);
            }
        }

        public void Clear()
        {
            doseAccessList.Clear();
            lastAccessed.Clear();
        }

        public int GetNumCacheElementsForRemoval()
        {
            // Eviction goes one entry at a time: 1 whenever anything is queued, otherwise 0.
            return doseAccessList.Count > 0 ? 1 : 0;
        }

        public bool Contains(WellIdentifier well, string dose, int channel)
        {
            var cacheElement = new CacheElement(well, dose, channel);
            // Equals compares well, dose and channel, so a freshly built element matches a queued
            // one.
            return doseAccessList.Any(p => p.Equals(cacheElement));
        }
    }
}
