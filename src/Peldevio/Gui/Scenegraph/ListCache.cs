/*
 * Sits between a list and an entry provider and serves entries by index from a dictionary. On a
 * miss it fetches a block of up to twenty entries starting at that index. The order in which
 * indices entered is kept in a queue, and the oldest indices are evicted once the cache exceeds
 * its size. Changes build a new dictionary under a lock and then swap it in. Refresh empties this
 * cache and a ListCache directly beneath it, then passes the refresh up to the list set through
 * SetList.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Gui.Scenegraph
{
    /// <summary>
    /// Keeps the entries of a provider, fetched a block at a time, up to a size; the oldest entries
    /// are dropped first. iCache is replaced, never changed, so a reader needs no lock.
    /// </summary>
    public class ListCache : IListEntryProvider, IList, IDisposable
    {
        public ListCache(IListEntryProvider aProvider)
            : this(aProvider, kDefaultCacheSize)
        {
        }

        public ListCache(IListEntryProvider aProvider, uint aCacheSize)
        {
            iProvider = aProvider;
            iCacheSize = aCacheSize;
            iCache = new Dictionary<uint, IListable>();
            iOrder = new Queue<uint>();
            iLock = new object();
            // Registering here routes the provider's refresh calls to this cache's Refresh.
            iProvider.SetList(this);
        }

        public uint Count
        {
            // Read live from the provider each time, so it can differ from what the cache holds.
            get { return iProvider.Count; }
        }

        public void SetList(IList aList)
        {
            iList = aList;
        }

        public virtual IListable Entry(uint aIndex)
        {
            IListable entry;
            // Read without the lock, since a published dictionary is never changed afterwards.
            if (iCache.TryGetValue(aIndex, out entry))
            {
                return (entry);
            }
            // A miss fetches the block that begins at aIndex; null comes back if the provider
            // returns nothing.
            List<IListable> entries = CacheListableEntries(aIndex);
            return (entries.Count > 0 ? entries[0] : null);
        }

        public virtual List<IListable> Entries(uint aStartIndex, uint aCount)
        {
            List<IListable> entries = new List<IListable>();
            for (uint i = 0; i < aCount; i++)
            {
                IListable entry = Entry(aStartIndex + i);
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }
            return (entries);
        }

        /// <summary>
        /// Drops this cache and that of a cache it reads from, then tells the list above.
        /// </summary>
        public void Refresh()
        {
            ListCache below = iProvider as ListCache;
            if (below != null)
            {
                below.Clear();
            }
            Clear();
            if (iList != null)
            {
                iList.Refresh();
            }
        }

        public virtual void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Fetches the block from aIndex, at least that one entry, and returns it.
        /// </summary>
        protected List<IListable> CacheListableEntries(uint aIndex)
        {
            uint count = iProvider.Count;
            // With 50 entries, index 45 gives min(20, 5) = 5 and index 10 gives 20; an index at or
            // past the count asks for just 1.
            uint blockSize = (aIndex < count) ? Math.Min(kBlockSize, count - aIndex) : 1;
            // Fetched outside the lock, so a slow provider does not block readers or other
            // fetches.
            List<IListable> entries = iProvider.Entries(aIndex, blockSize);
            lock (iLock)
            {
                // Changes go into a copy, so readers holding the old dictionary see it unchanged.
                Dictionary<uint, IListable> cache = new Dictionary<uint, IListable>(iCache);
                for (int i = 0; i < entries.Count; i++)
                {
                    uint index = aIndex + (uint)i;
                    // Only new indices are queued, which keeps the queue and the dictionary keys
                    // the same set.
                    if (!cache.ContainsKey(index))
                    {
                        iOrder.Enqueue(index);
                    }
                    cache[index] = entries[i];
                }
                // Drops the oldest indices first. With size 100 and 110 held, the first ten queued
                // go. With size 0 every entry is dropped, so each Entry call fetches again.
                while (cache.Count > iCacheSize)
                {
                    cache.Remove(iOrder.Dequeue());
                }
                iCache = cache;
            }
            return (entries);
        }

        private void Clear()
        {
            lock (iLock)
            {
                // A new dictionary is built rather than clearing the old one, for the same reason
                // of readers without the lock.
                iCache = new Dictionary<uint, IListable>();
                iOrder.Clear();
            }
        }

        private const uint kDefaultCacheSize = 100;
        private const uint kBlockSize = 20;

        protected Dictionary<uint, IListable> iCache;
        protected IList iList;

        private IListEntryProvider iProvider;
        private uint iCacheSize;
        private Queue<uint> iOrder;
        private object iLock;
    }
}
