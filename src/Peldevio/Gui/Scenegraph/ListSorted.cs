/*
 * Keeps entries ordered by the comparison passed to each Add. Find returns the first entry its
 * finder matches, or null. Each add or delete triggers the base class's refresh of the list.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Gui.Scenegraph
{
    /// <summary>
    /// Entries kept in the order that the comparison given with each Add sets.
    /// </summary>
    public class ListSorted : ListUnsorted
    {
        public void Add(IListable aListable, Comparison<IListable> aComparison)
        {
            lock (iEntries)
            {
                int index = 0;
                // A linear scan past every entry that compares lower or equal, so equal entries
                // keep their arrival order.
                while (index < iEntries.Count && aComparison(iEntries[index], aListable) <= 0)
                {
                    index++;
                }
                iEntries.Insert(index, aListable);
            }
            // Called after the lock is released, so the list can read entries while it refreshes.
            Changed();
        }

        public IListable Find(IListableFinder aFinder)
        {
            lock (iEntries)
            {
                foreach (IListable listable in iEntries)
                {
                    if (aFinder.Matches(listable))
                    {
                        return (listable);
                    }
                }
            }
            return (null);
        }

        public void Delete(IListable aListable)
        {
            lock (iEntries)
            {
                iEntries.Remove(aListable);
            }
            Changed();
        }
    }
}
