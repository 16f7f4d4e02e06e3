/*
 * Presents a media renderer's playlist, capped at kMaxTracksAllowed tracks, through a threaded
 * cache over an L2 cache over the playlist list. It tracks the current track index locally from
 * service events and adjusts it when tracks are deleted through PlaylistDelete. Some events are
 * forwarded straight to the service or the list. Subscribed state is kept under a mutex so that
 * late EEventSubscribed handlers are called at once and current-track events are raised only while
 * subscribed. Dispose detaches the service handlers before disposing the list layers.
 */
namespace Peldevio.Topology
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Peldevio.Gui.Scenegraph;

    public sealed class ModelPlaylistMedia : IDisposable
    {
        public ModelPlaylistMedia(ModelServiceMedia aModelServiceMedia)
        {
            iModelServiceMedia = aModelServiceMedia;
            // Both list layers are sized to the track cap, not to the current playlist length.
            iListMediaPlaylist = new ListPlaylistMedia(iModelServiceMedia, kMaxTracksAllowed);
            iListCacheL2 = new ListCache(iListMediaPlaylist, kMaxTracksAllowed);
            iListCache = new ListCacheThreadedPlaylistMedia(iListCacheL2);
            iModelServiceMedia.EEventSubscribed += new DEventSender(EventSubscribed);
            iModelServiceMedia.EEventUnSubscribed += new DEventSender(EventUnSubscribed);
            iModelServiceMedia.EEventPlaylistDelete += new DEvent(EventPlaylistDelete);
            iModelServiceMedia.EEventCurrentTrackIndex += new DEvent(EventCurrentTrackIndex);
            iModelServiceMedia.EEventTransportState += new DEvent(EventTransportState);
            iMutex = new Mutex(false);
        }

        public UpnpObject CurrentTrackMetadata
        {
            get
            {
                // Metadata comes from the L2 cache entry at the current index; it is null when
                // there is no valid current track or the entry is not a TrackUpnp.
                int i = CurrentTrackIndex;
                if (i != -1)
                {
                    IListable listable = iListCacheL2.Entry((uint)i);
                    TrackUpnp trackUpnp = listable as TrackUpnp;
                    if (trackUpnp != null)
                    {
                        return (trackUpnp.Track);
                    }
                }
                return (null);
            }
        }

        public uint TrackCount
        {
            get
            {
                return (iListMediaPlaylist.Count);
            }
        }

        public int CurrentTrackIndex
        {
            get
            {
                // The stored index is returned only while it is below the track count, so a stale
                // index after the list shrinks reads as -1.
                if (iCurrentTrackIndex < TrackCount)
                {
                    return (iCurrentTrackIndex);
                }
                return (-1);
            }
            set
            {
                // Only asks the service to seek. The local index changes when the service reports
                // the new current track through EventCurrentTrackIndex.
                iModelServiceMedia.SeekTracks(value, "Absolute");
            }
        }

        public uint MaxTracksAllowed
        {
            get
            {
                return (kMaxTracksAllowed);
            }
        }

        public IListEntryProvider ListEntryProvider
        {
            get
            {
                return (iListCache);
            }
        }

        public event DEventSender EEventSubscribed
        {
            add
            {
                // A handler added after subscription has completed is called immediately, under
                // the mutex, so it does not miss the subscribed state.
                iMutex.WaitOne();
                iEventSubscribed += value;
                if (iSubscribed)
                {
                    value(this);
                }
                iMutex.ReleaseMutex();
            }
            remove
            {
                iMutex.WaitOne();
                iEventSubscribed -= value;
                iMutex.ReleaseMutex();
            }
        }

        public event DEventSender EEventUnSubscribed
        {
            add
            {
                iModelServiceMedia.EEventUnSubscribed += value;
            }
            remove
            {
                iModelServiceMedia.EEventUnSubscribed -= value;
            }
        }

        public event DEvent EEventCurrentTrackIndex
        {
            add
            {
                iEventCurrentTrackIndex += value;
            }
            remove
            {
                iEventCurrentTrackIndex -= value;
            }
        }

        public event DEvent EEventPlaylistInsert
        {
            add
            {
                iModelServiceMedia.EEventPlaylistInsert += value;
            }
            remove
            {
                iModelServiceMedia.EEventPlaylistInsert -= value;
            }
        }

        public event DEvent EEventPlaylistDelete
        {
            add
            {
                iModelServiceMedia.EEventPlaylistDelete += value;
            }
            remove
            {
                iModelServiceMedia.EEventPlaylistDelete -= value;
            }
        }

        public event DEvent EEventPlaylistMove
        {
            add
            {
                iModelServiceMedia.EEventPlaylistMove += value;
            }
            remove
            {
                iModelServiceMedia.EEventPlaylistMove -= value;
            }
        }

        public event DEvent EEventTrackCount
        {
            add
            {
                iListMediaPlaylist.EEventTrackCount += value;
            }
            remove
            {
                iListMediaPlaylist.EEventTrackCount -= value;
            }
        }

        // IDisposable
        public void Dispose()
        {
            // Handlers are detached before the lists are disposed, so service events no longer
            // reach this object during teardown.
            iModelServiceMedia.EEventSubscribed -= new DEventSender(EventSubscribed);
            iModelServiceMedia.EEventUnSubscribed -= new DEventSender(EventUnSubscribed);
            iModelServiceMedia.EEventPlaylistDelete -= new DEvent(EventPlaylistDelete);
            iModelServiceMedia.EEventCurrentTrackIndex -= new DEvent(EventCurrentTrackIndex);
            iModelServiceMedia.EEventTransportState -= new DEvent(EventTransportState);
            iMutex.WaitOne();
            iSubscribed = false;
            iMutex.ReleaseMutex();
            if (iListCache != null)
            {
                iListCache.Dispose();
            }
            if (iListCacheL2 != null)
            {
                iListCacheL2.Dispose();
            }
            if (iListMediaPlaylist != null)
            {
                iListMediaPlaylist.Dispose();
            }
        }

        public void PlaylistDeleteAll()
        {
            iListMediaPlaylist.DeleteAll();
            iCurrentTrackIndex = -1;
        }

        /// <summary>
        /// Adjusts the local index after a delete. With the current index at 5, deleting 2 tracks
        /// from index 1 ends at 2, which is below 5, so the index becomes 3. If the range starts
        /// before the current track and covers it, the index moves to aStartIndex, or to -1 when
        /// that is past the end.
        /// </summary>
        public void PlaylistDelete(uint aStartIndex, uint aCount)
        {
            iListMediaPlaylist.Delete(aStartIndex, aCount);
            // Deleting everything that is left clears the current track.
            if (TrackCount - aCount == 0)
            {
                iCurrentTrackIndex = -1;
            }
            else if (aStartIndex + aCount - 1 < CurrentTrackIndex)
            {
                iCurrentTrackIndex -= (int)aCount;
            }
            else if (aStartIndex < iCurrentTrackIndex)
            {
                if (aStartIndex < TrackCount)
                {
                    iCurrentTrackIndex = (int)aStartIndex;
                }
                else
                {
                    iCurrentTrackIndex = -1;
                }
            }
        }

        public void Insert(uint aStartIndex, List<Item> aItems)
        {
            iListMediaPlaylist.Insert(aStartIndex, aItems);
        }

        public void SetPlaylistTrackCount()
        {
            iListMediaPlaylist.SetPlaylistTrackCount();
        }

        /// <summary>
        /// Subscribed handlers are raised while the mutex is held, the same lock the add accessor
        /// uses, so a handler cannot be called twice for one subscription.
        /// </summary>
        private void EventSubscribed(object aSender)
        {
            iMutex.WaitOne();
            iSubscribed = true;
            if (iEventSubscribed != null)
            {
                iEventSubscribed(this);
            }
            iMutex.ReleaseMutex();
        }

        private void EventUnSubscribed(object aSender)
        {
            iMutex.WaitOne();
            iSubscribed = false;
            iMutex.ReleaseMutex();
        }

        private void EventPlaylistDelete()
        {
            MessagePlaylistDelete playlistDelete = iModelServiceMedia.MessagePlaylistDelete;
            // Deleting 2 tracks from index 3 covers indices 3 and 4. Only then is the current
            // index re-read from the service.
            if (playlistDelete.Index <= iCurrentTrackIndex && iCurrentTrackIndex < playlistDelete.Index + playlistDelete.Count)
            {
                EventCurrentTrackIndex();
            }
        }

        private void EventCurrentTrackIndex()
        {
            MessageCurrentTrackIndex currentTrackIndex = iModelServiceMedia.MessageCurrentTrackIndex;
            iCurrentTrackIndex = currentTrackIndex.Index;
            // The index is stored even when not subscribed, but handlers are only raised while
            // subscribed.
            if (iSubscribed && iEventCurrentTrackIndex != null)
            {
                iEventCurrentTrackIndex();
            }
        }

        private void EventTransportState()
        {
            // At this transport state the playlist has no current track.
            if (iModelServiceMedia.TransportState == "Eop")
            {
                iCurrentTrackIndex = -1;
            }
        }

        // eventing

        private event DEventSender iEventSubscribed;
        private event DEvent iEventCurrentTrackIndex;

        // members

        private const uint kMaxTracksAllowed = 1000;

        private ModelServiceMedia iModelServiceMedia;
        private ListPlaylistMedia iListMediaPlaylist;
        private ListCache iListCache;
        private ListCache iListCacheL2;
        private Mutex iMutex;
        private bool iSubscribed;
        /// <summary>
        /// -1 means no current track; it starts that way and returns to it on delete-all, an
        /// emptied playlist or the "Eop" transport state.
        /// </summary>
        private int iCurrentTrackIndex = -1;
    }
}
