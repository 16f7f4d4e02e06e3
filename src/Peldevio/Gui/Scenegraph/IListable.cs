using System;
using System.Collections.Generic;

namespace Peldevio.Gui.Scenegraph
{
    /// <summary>
    /// A row that a list view shows.
    /// </summary>
    public interface IListable : IDisposable
    {
        void Highlight();
        void UnHighlight();
        void Select();
        void UnSelect();
    }

    /// <summary>
    /// The list that a provider tells to read its entries again.
    /// </summary>
    public interface IList
    {
        void Refresh();
    }

    public interface IListEntryProvider
    {
        uint Count { get; }
        IListable Entry(uint aIndex);
        List<IListable> Entries(uint aStartIndex, uint aCount);
        void SetList(IList aList);
    }

    /// <summary>
    /// Picks out the entry that ListSorted.Find looks for.
    /// </summary>
    public interface IListableFinder
    {
        bool Matches(IListable aListable);
    }
}
