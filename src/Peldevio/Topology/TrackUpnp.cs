/*
 * Wraps one UpnpObject so it can sit in a list as an IListable. The object is only handed back
 * through Track, and the dispose, highlight and selection calls have no effect on it.
 */
using Peldevio.Gui.Scenegraph;

namespace Peldevio.Topology
{
    /// <summary>
    /// A playlist row holding the track's metadata.
    /// </summary>
    public class TrackUpnp : IListable
    {
        public TrackUpnp(UpnpObject aTrack)
        {
            iTrack = aTrack;
        }

        public UpnpObject Track
        {
            get { return iTrack; }
        }

        public void Dispose()
        {
        }

        public void Highlight()
        {
        }

        public void UnHighlight()
        {
        }

        public void Select()
        {
        }

        public void UnSelect()
        {
        }

        private UpnpObject iTrack;
    }
}
