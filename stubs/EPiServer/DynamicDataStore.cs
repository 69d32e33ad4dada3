// Stand-in for Optimizely CMS's Dynamic Data Store: one in-memory store per type, keyed by the object's Guid Id.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.Data.Dynamic
{
    public class DynamicDataStore
    {
        /// <summary>
        /// Stores and their items live only in this static dictionary for the life of the process,
        /// unlike the real Dynamic Data Store, which keeps its data in the CMS database.
        /// </summary>
        private static readonly Dictionary<Type, DynamicDataStore> stores = new Dictionary<Type, DynamicDataStore>();
        private readonly Dictionary<Guid, object> items = new Dictionary<Guid, object>();
        private readonly List<Guid> order = new List<Guid>();
        private readonly Type type;

        private DynamicDataStore(Type type)
        {
            this.type = type;
        }

        internal static DynamicDataStore Get(Type type, bool create)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(type, out var store) && create)
                {
                    store = new DynamicDataStore(type);
                    stores.Add(type, store);
                }
                return store;
            }
        }

        // An empty Guid Id gets a new one, written back to the object; a known Id is replaced.
        public Guid Save(object value)
        {
            var idProperty = type.GetProperty("Id");
            var id = (Guid)idProperty.GetValue(value);
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
                idProperty.SetValue(value, id);
            }
            lock (items)
            {
                if (!items.ContainsKey(id))
                {
                    order.Add(id);
                }
                items[id] = value;
            }
            return id;
        }

        public IEnumerable<T> Items<T>()
        {
            return LoadAll().Cast<T>();
        }

        public object Load(Guid id)
        {
            lock (items)
            {
                return items.TryGetValue(id, out var value) ? value : null;
            }
        }

        public IEnumerable<object> LoadAll()
        {
            lock (items)
            {
                return order.Select(id => items[id]).ToList();
            }
        }

        public void Delete(Guid id)
        {
            lock (items)
            {
                items.Remove(id);
                order.Remove(id);
            }
        }

        public void DeleteAll()
        {
            lock (items)
            {
                items.Clear();
                order.Clear();
            }
        }
    }

    public static class DynamicDataStoreTypeExtensions
    {
        public static DynamicDataStore GetStore(this Type type)
        {
            return DynamicDataStore.Get(type, false);
        }

        public static DynamicDataStore CreateStore(this Type type)
        {
            return DynamicDataStore.Get(type, true);
        }
    }
}
