/*
 * Presents the Media service's playlist as list entries. Reads and changes go to the service with
 * its current PlaylistSequence. The count is cached in iCount and is read again when the service
 * is subscribed and after each playlist insert or delete event. Each update raises
 * EEventTrackCount and then asks the list to refresh. Inserts are cut down so that the cached
 * count plus the new tracks does not exceed iMaxTracks.
 */
using System;
using System.Collections.Generic;

using Peldevio.Gui.Scenegraph;

namespace Peldevio.Topology
{
    /// <summary>
    /// The Media service's playlist as list entries. Count follows the device: it is read again
    /// when the service is subscribed and after each insert or delete that the device events.
    /// </summary>
    internal sealed class ListPlaylistMedia : IListEntryProvider, IDisposable
    {
        public ListPlaylistMedia(ModelServiceMedia aModelServiceMedia, uint aMaxTracks)
        {
            iModelServiceMedia = aModelServiceMedia;
            iMaxTracks = aMaxTracks;
            // These handlers are removed in Dispose with new delegates, which compare equal to
            // these.
            iModelServiceMedia.EEventSubscribed += new DEventSender(EventSubscribed);
            iModelServiceMedia.EEventPlaylistInsert += new DEvent(SetPlaylistTrackCount);
            iModelServiceMedia.EEventPlaylistDelete += new DEvent(SetPlaylistTrackCount);
        }

        public uint Count
        {
            get { return (iCount); }
        }

        public event DEvent EEventTrackCount;

        public void SetList(IList aList)
        {
            iList = aList;
        }

        public void SetPlaylistTrackCount()
        {
            // The count is read with the current sequence, so it reflects the playlist state that
            // sequence names.
            iCount = iModelServiceMedia.PlaylistTrackCount(iModelServiceMedia.PlaylistSequence);
            if (EEventTrackCount != null)
            {
                EEventTrackCount();
            }
            if (iList != null)
            {
                iList.Refresh();
            }
        }

        /// <summary>
        /// Sends no more of aTracks than the playlist has room for.
        /// </summary>
        public void Insert(uint aIndex, List<Item> aTracks)
        {
            // With a maximum of 1000 tracks, 990 already held and 25 offered, room is 10 and only
            // the first 10 are sent. A cached count above the maximum gives negative room, and
            // then no tracks are sent.
            int room = (int)iMaxTracks - (int)iCount;
            List<Item> tracks = aTracks.GetRange(0, Math.Max(0, Math.Min(room, aTracks.Count)));
            iModelServiceMedia.PlaylistInsert(iModelServiceMedia.PlaylistSequence, aIndex, PlaylistToXml.Convert(tracks));
        }

        public void Delete(uint aStartIndex, uint aCount)
        {
            iModelServiceMedia.PlaylistDelete(iModelServiceMedia.PlaylistSequence, aStartIndex, aCount);
        }

        public void DeleteAll()
        {
            uint sequence = iModelServiceMedia.PlaylistSequence;
            // The sequence is read once, so the count and the delete refer to the same playlist
            // state.
            iModelServiceMedia.PlaylistDelete(sequence, 0, iModelServiceMedia.PlaylistTrackCount(sequence));
        }

        public IListable Entry(uint aIndex)
        {
            // Null when the read returns no track for that index.
            List<IListable> entries = Entries(aIndex, 1);
            return (entries.Count > 0 ? entries[0] : null);
        }

        public List<IListable> Entries(uint aStartIndex, uint aCount)
        {
            List<IListable> entries = new List<IListable>();
            // Each result is cast to TrackUpnp by the foreach, and a result of any other type
            // throws InvalidCastException.
            foreach (TrackUpnp track in iModelServiceMedia.PlaylistRead(iModelServiceMedia.PlaylistSequence, aStartIndex, aCount))
            {
                entries.Add(track);
            }
            return (entries);
        }

        public void Dispose()
        {
            iModelServiceMedia.EEventSubscribed -= new DEventSender(EventSubscribed);
            iModelServiceMedia.EEventPlaylistInsert -= new DEvent(SetPlaylistTrackCount);
            iModelServiceMedia.EEventPlaylistDelete -= new DEvent(SetPlaylistTrackCount);
        }

        private void EventSubscribed(object aSender)
        {
            SetPlaylistTrackCount();
        }

        private ModelServiceMedia iModelServiceMedia;
        private uint iMaxTracks;
        private uint iCount;
        private IList iList;
    }
}
