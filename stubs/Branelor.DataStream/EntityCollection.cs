// Stand-in for Branelor.DataStream (the maker's library, not served): EntityCollection<T>, the entities of a stream keyed by their ID.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    public class EntityCollection<T> : IEnumerable<T> where T : InfoEntity
    {
        private readonly SortedDictionary<int, T> items = new SortedDictionary<int, T>();

        internal event System.Action Changed;

        /// <summary>While false, adding, removing and clearing entities raise no change event.</summary>
        public bool Notify { get; set; } = true;

        public int Count
        {
            get
            {
                lock (items)
                    return items.Count;
            }
        }

        public void Add(T item)
        {
            lock (items)
                items[item.ID] = item;
            if (Notify)
                Changed?.Invoke();
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
            if (Notify)
                Changed?.Invoke();
        }

        public void Remove(int id)
        {
            lock (items)
                items.Remove(id);
            if (Notify)
                Changed?.Invoke();
        }

        /// <summary>Replaces the entities with those of another collection.</summary>
        internal void CopyFrom(EntityCollection<T> source)
        {
            Clear();
            foreach (T item in source)
                Add(item);
        }

        public void Remove(T item)
        {
            Remove(item.ID);
        }

        /// <summary>null when no entity has this ID.</summary>
        public T GetItem(int id)
        {
            lock (items)
                return items.TryGetValue(id, out T item) ? item : null;
        }

        public Dictionary<int, T> GetItems()
        {
            lock (items)
                return new Dictionary<int, T>(items);
        }

        /// <summary>The entities of one group (well).</summary>
        public List<T> GetItems(int groupID)
        {
            lock (items)
                return items.Values.Where(x => x.GroupID == groupID).ToList();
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

        /// <summary>The groups (wells) of the entities, each once, in ID order of their first entity.</summary>
        public List<int> GetGroupIDs()
        {
            lock (items)
                return items.Values.Select(x => x.GroupID).Distinct().ToList();
        }

        /// <summary>The IDs of the entities of one group (well).</summary>
        public List<int> GetIDs(int groupID)
        {
            lock (items)
                return items.Values.Where(x => x.GroupID == groupID).Select(x => x.ID).ToList();
        }

        /// <summary>Enumerates a copy of the entities in ID order.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (items)
                return items.Values.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
