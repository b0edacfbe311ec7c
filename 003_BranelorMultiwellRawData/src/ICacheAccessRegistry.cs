/*
 * Declares the contract for tracking which well, dose and channel combinations a cache holds. It
 * records accesses and fetches per dose or per channel, tests membership, hands back elements
 * chosen for removal, and clears.
 */
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.Multiwell.RawData
{
    public interface ICacheAccessRegistry
    {
        void Access(WellIdentifier well, List<string> doses, int channel);
        void Access(WellIdentifier well, string dose, List<int> channels);
        void Fetch(WellIdentifier well, List<string> doses, int channel);
        void Fetch(WellIdentifier well, string dose, List<int> channels);
        bool Contains(WellIdentifier well, string dose, int channel);

        int GetNumCacheElementsForRemoval();
        CacheElement RemoveNext();
        List<CacheElement> RemoveNext(int n);

        void Clear();
    }
}
