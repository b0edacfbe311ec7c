// Stand-in for Branelor.DataStream (the maker's library, not served): EntityCollection<T>, the entities of a stream keyed by their ID.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    public class EntityCollection<T> where T : InfoEntity
    {
        private readonly SortedDictionary<int, T> items = new SortedDictionary<int, T>();

        internal event System.Action Changed;

        public void Add(T item)
        {
            lock (items)
                items[item.ID] = item;
            Changed?.Invoke();
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
            Changed?.Invoke();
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

        public bool Contains(int id)
        {
            lock (items)
                return items.ContainsKey(id);
        }

        public List<int> GetIDs()
        {
            lock (items)
                return items.Keys.ToList();
        }
    }
}
