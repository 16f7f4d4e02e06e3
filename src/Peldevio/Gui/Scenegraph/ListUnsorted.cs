/*
 * Holds entries in a List, locking on it for every read and change. After each add or clear it
 * calls Refresh on the list set through SetList.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Gui.Scenegraph
{
    /// <summary>
    /// Entries in the order they were added; each change tells the list to read again.
    /// </summary>
    public class ListUnsorted : IListEntryProvider, IDisposable
    {
        public uint Count
        {
            get
            {
                lock (iEntries)
                {
                    return ((uint)iEntries.Count);
                }
            }
        }

        public IListable Entry(uint aIndex)
        {
            lock (iEntries)
            {
                // An index at or past Count throws from the List indexer.
                return (iEntries[(int)aIndex]);
            }
        }

        public List<IListable> Entries(uint aStartIndex, uint aCount)
        {
            lock (iEntries)
            {
                // With 5 entries, start 3 and count 10 gives min(10, 2) = 2 entries; a start equal
                // to Count gives none.
                int count = Math.Max(0, Math.Min((int)aCount, iEntries.Count - (int)aStartIndex));
                return (iEntries.GetRange((int)aStartIndex, count));
            }
        }

        public void SetList(IList aList)
        {
            iList = aList;
        }

        public void Add(IListable aListable)
        {
            lock (iEntries)
            {
                iEntries.Add(aListable);
            }
            Changed();
        }

        public void Clear()
        {
            lock (iEntries)
            {
                iEntries.Clear();
            }
            Changed();
        }

        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Callers invoke this outside the lock, so the refreshed list can take the lock to read
        /// again.
        /// </summary>
        protected void Changed()
        {
            if (iList != null)
            {
                iList.Refresh();
            }
        }

        protected List<IListable> iEntries = new List<IListable>();
        private IList iList;
    }
}
