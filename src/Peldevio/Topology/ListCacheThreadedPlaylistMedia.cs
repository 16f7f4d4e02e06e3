/*
 * Threaded list cache for playlist tracks; the placeholder row is wrapped as a TrackUpnp.
 */
using Peldevio.Gui.Scenegraph;
using Peldevio.Upnp;
using Peldevio.Upnp.Control.Av;

namespace Peldevio.Topology
{
    internal sealed class ListCacheThreadedPlaylistMedia : ListCacheThreaded
    {
        public ListCacheThreadedPlaylistMedia(IListEntryProvider aProvider)
            : base(aProvider)
        {
        }

        public ListCacheThreadedPlaylistMedia(IListEntryProvider aProvider, uint aCacheSize)
            : base(aProvider, aCacheSize)
        {
        }

        protected override IListable ListableNull
        {
            get
            {
                // Built fresh on each read with an empty title, so rows not yet cached show blank.
                UpnpObject upnpObjectItem = UpnpObjectFactory.CreateItemFromNull();
                upnpObjectItem.Title = "";

                return new TrackUpnp(upnpObjectItem);
            }
        }
    }
}
