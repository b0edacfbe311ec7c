/*
 * Chooses which cache entries to evict by keeping two ordered groups under one lock: prefetched
 * entries not yet accessed, and accessed entries ordered by recency. Access moves each requested
 * element out of prefetched and to the back of accessed. Fetch queues elements as prefetched
 * unless they were already accessed. RemoveNext empties prefetched first. It then takes accessed
 * entries from wells other than the latest request's well once they exceed a limit, and otherwise
 * the least recently accessed entry. GetNumCacheElementsForRemoval counts exactly those surplus
 * entries.
 */
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.RawData
{
    public class CacheAccessPrefetchRegistry : ICacheAccessRegistry
    {
        /// <summary>
        /// Number of accessed entries from wells other than the current one that may remain before
        /// they become eviction candidates.
        /// </summary>
        private const int maxNumOldWellElements = 36;
        private readonly object accessLock = new object();
        /// <summary>
        /// Fetched but not yet accessed, oldest first; these are evicted before anything in
        /// accessed.
        /// </summary>
        private List<CacheElement> prefetched = new List<CacheElement>();
        /// <summary>
        /// Accessed entries in access order, with the most recently accessed at the end.
        /// </summary>
        private List<CacheElement> accessed = new List<CacheElement>();
        /// <summary>
        /// Entries of the latest Access call; its first element supplies the current well.
        /// </summary>
        private List<CacheElement> lastAccessed = new List<CacheElement>();

        public void Access(WellIdentifier well, List<string> doses, int channel)
        {
            lock (accessLock)
            {
                lastAccessed.Clear();
                foreach (var dose in doses)
                {
                    var item = new CacheElement(well, dose, channel);
                    // An accessed element is no longer a prefetch candidate.
                    for (var j = 0; j < prefetched.Count; j++)
                    {
                        if (prefetched[j].Equals(item))
                        {
                            prefetched.RemoveAt(j);
                            break;
                        }
                    }

                    // Removing and then appending moves a repeated access to the back, so accessed
                    // stays ordered by recency.
                    for (var j = 0; j < accessed.Count; j++)
                    {
                        if (accessed[j].Equals(item))
                        {
                            accessed.RemoveAt(j);
                            break;
                        }
                    }
                    accessed.Add(item);
                    lastAccessed.Add(item);
                }
            }
        }

        /// <summary>
        /// Same steps as the overload above, for several channels of one dose.
        /// </summary>
        public void Access(WellIdentifier well, string dose, List<int> channels)
        {
            lock (accessLock)
            {
                lastAccessed.Clear();
                foreach (var t in channels)
                {
                    var item = new CacheElement(well, dose, t);
                    for (var j = 0; j < prefetched.Count; j++)
                    {
                        if (prefetched[j].Equals(item))
                        {
                            prefetched.RemoveAt(j);
                            break;
                        }
                    }

                    for (var j = 0; j < accessed.Count; j++)
                    {
                        if (accessed[j].Equals(item))
                        {
                            accessed.RemoveAt(j);
                            break;
                        }
                    }
                    accessed.Add(item);
                    lastAccessed.Add(item);
                }
            }
        }

        public CacheElement RemoveNext()
        {
            lock (accessLock)
            {
                CacheElement next;
                // Prefetched entries that were never accessed go first, oldest first.
                if (prefetched.Count > 0)
                {
                    next = prefetched[0];
                    prefetched.RemoveAt(0);
                    return next;
                }

                if (lastAccessed.Count > 0)
                {
                    // Example: with 40 accessed entries from wells other than the last request's
                    // well, the oldest of those is removed rather than the oldest overall.
                    if (accessed.Count(x => x.Well != lastAccessed[0].Well) > maxNumOldWellElements)
                    {
                        next = accessed.First(x => x.Well != lastAccessed[0].Well);
                        accessed.Remove(next);
                        return next;
                    }

                    // Otherwise the least recently accessed entry goes, whatever its well.
                    if (accessed.Count > 0)
                    {
                        next = accessed[0];
                        accessed.Remove(next);
                        return next;
                    }
                }
            }
            // Reached when prefetched is empty and either no Access happened since the last Clear
            // or accessed is empty; accessed entries are then kept.
            return null;
        }

        /// <summary>
        /// Each RemoveNext call locks separately, so the result holds null entries when fewer than
        /// n elements are removable.
        /// </summary>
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
            lock (accessLock)
            {
                foreach (var dose in doses)
                {
                    FetchInternal(well, dose, channel);
                }
            }
        }

        public void Fetch(WellIdentifier well, string dose, List<int> channels)
        {
            lock (accessLock)
            {
                foreach (var t in channels)
                {
                    FetchInternal(well, dose, t);
                }
            }
        }

        private void FetchInternal(WellIdentifier well, string dose, int channel)
        {
            var cacheElement = new CacheElement(well, dose, channel);
            // An element already in accessed stays there; fetching it again does not turn it into
            // a prefetch candidate.
            if (accessed.Count > 0 && accessed.Any(t => t.Equals(cacheElement)))
            {
                return;
            }

            // Re-fetching a prefetched element moves it to the back of prefetched.
            for (var i = 0; i < prefetched.Count; i++)
            {
                if (prefetched[i].Equals(cacheElement))
                {
                    prefetched.RemoveAt(i);
                    break;
                }
            }
            prefetched.Add(cacheElement);
        }

        public void Clear()
        {
            lock (accessLock)
            {
                accessed.Clear();
                prefetched.Clear();
                lastAccessed.Clear();
            }
        }

        public int GetNumCacheElementsForRemoval()
        {
            lock (accessLock)
            {
                // Example: 3 prefetched entries and 40 accessed entries from other wells give 3 +
                // (40 - 36) = 7, the number of RemoveNext calls that take from those two groups.
                int numElementsToRemove = prefetched.Count;
                if (accessed.Count > 0 && lastAccessed.Count > 0)
                {
                    int numElements = accessed.Count(x => x.Well != lastAccessed[0].Well);
                    if (numElements > maxNumOldWellElements)
                    {
                        numElementsToRemove += numElements - maxNumOldWellElements;
                    }
                }
                return numElementsToRemove;
            }
        }

        public bool Contains(WellIdentifier well, string dose, int channel)
        {
            lock (accessLock)
            {
                var cacheElement = new CacheElement(well, dose, channel);
                if (prefetched.Any(p => p.Equals(cacheElement)))
                {
                    return true;
                }

                if (accessed.Any(p => p.Equals(cacheElement)))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
