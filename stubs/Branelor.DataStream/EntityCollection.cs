// Stand-in for Branelor.DataStream (the maker's library, not served): EntityCollection<T>, the entities of a stream keyed by their ID.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    public class EntityCollection<T> where T : InfoEntity
    {
        private readonly SortedDictionary<int, T> items = new SortedDictionary<int, T>();

        public void Add(T item)
        {
            lock (items)
                items[item.ID] = item;
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
        }

        public T GetItem(int id)
        {
            lock (items)
                return items[id];
        }

        public Dictionary<int, T> GetItems()
        {
            lock (items)
                return new Dictionary<int, T>(items);
        }

        public List<int> GetIDs()
        {
            lock (items)
                return items.Keys.ToList();
        }
    }
}
