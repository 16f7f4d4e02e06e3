/*
 * Threaded list cache for content directory listings whose placeholder row is a
 * ListableUpnpObject.
 */
using Peldevio.Gui.Scenegraph;
using Peldevio.Upnp.Control.Av;

namespace Peldevio.Topology
{
    internal sealed class ListCacheThreadedNasDirectory : ListCacheThreaded
    {
        public ListCacheThreadedNasDirectory(IListEntryProvider aProvider)
            : base(aProvider)
        {
        }

        public ListCacheThreadedNasDirectory(IListEntryProvider aProvider, uint aCacheSize)
            : base(aProvider, aCacheSize)
        {
        }

        protected override IListable ListableNull
        {
            get
            {
                // A new empty-titled item is built on every read, so each cache miss gets its own
                // placeholder, which shows blank until the real entry is cached.
                UpnpObject upnpObjectItem = UpnpObjectFactory.CreateItemFromNull();
                upnpObjectItem.Title = "";

                return new ListableUpnpObject(upnpObjectItem);
            }
        }
    }
}
