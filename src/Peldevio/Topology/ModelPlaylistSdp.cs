/*
 * Turns a disc player's track count into a plain list of labelled tracks for the GUI. Whenever the
 * total-tracks event fires, and also when subscription completes, the list is rebuilt with one
 * TrackBasic per track, named as chapters for DVDs and tracks otherwise. A mutex guards the
 * subscribed flag so that late EEventSubscribed handlers are called at once and EEventTotalTracks
 * fires only while subscribed. Track selection and disc type are read and written directly on the
 * service.
 */
namespace Peldevio.Topology
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Peldevio.Gui.Scenegraph;

    /// <summary>
    /// A list entry that carries only a display label; its selection and disposal methods do
    /// nothing.
    /// </summary>
    public class TrackBasic : IListable, IDisposable
    {
        public TrackBasic(String aTrack)
        {
            iTrack = aTrack;
        }

        public string Track
        {
            get
            {
                return (iTrack);
            }
        }

        // IDisposable
        public void Dispose()
        {
        }

        // IModelSelectable
        public void Highlight()
        {
        }

        public void UnHighlight()
        {
        }

        // IModelSelectable
        public void Select()
        {
        }

        public void UnSelect()
        {
        }

        private String iTrack = "";
    }

    public sealed class ModelPlaylistSdp : IDisposable
    {
        public ModelPlaylistSdp(ModelServiceSdp aModelServiceSdp)
        {
            iModelServiceSdp = aModelServiceSdp;
            iListUnsorted = new ListUnsorted();
            iModelServiceSdp.EEventSubscribed += new DEventSender(EventSubscribed);
            iModelServiceSdp.EEventUnSubscribed += new DEventSender(EventUnSubscribed);
            iModelServiceSdp.EEventTotalTracks += new DEvent(EventTotalTracks);
            iMutex = new Mutex(false);
        }

        public string DiscType
        {
            get
            {
                return (iModelServiceSdp.DiscType);
            }
        }

        public int Track
        {
            get
            {
                return (iModelServiceSdp.Track);
            }
            set
            {
                iModelServiceSdp.Track = value;
            }
        }

        public uint TotalTracks
        {
            get
            {
                return (iModelServiceSdp.TotalTracks);
            }
        }

        public IListEntryProvider ListEntryProvider
        {
            get
            {
                return (iListUnsorted);
            }
        }

        public event DEventSender EEventSubscribed
        {
            add
            {
                // A handler added after subscription has completed is called immediately, so it
                // sees the current state.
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
                iModelServiceSdp.EEventUnSubscribed += value;
            }
            remove
            {
                iModelServiceSdp.EEventUnSubscribed -= value;
            }
        }

        public event DEvent EEventTrack
        {
            add
            {
                iModelServiceSdp.EEventTrack += value;
            }
            remove
            {
                iModelServiceSdp.EEventTrack -= value;
            }
        }

        public event DEvent EEventTotalTracks
        {
            add
            {
                iEventTotalTracks += value;
            }
            remove
            {
                iEventTotalTracks -= value;
            }
        }

        // IDisposable
        public void Dispose()
        {
            // Handlers are detached first, so the service no longer calls into this object while
            // the list is disposed.
            iModelServiceSdp.EEventSubscribed -= new DEventSender(EventSubscribed);
            iModelServiceSdp.EEventUnSubscribed -= new DEventSender(EventUnSubscribed);
            iModelServiceSdp.EEventTotalTracks -= new DEvent(EventTotalTracks);
            iMutex.WaitOne();
            iListUnsorted.Dispose();
            iMutex.ReleaseMutex();
        }

        public void EventSubscribed(object aSender)
        {
            // The list is rebuilt before the flag is set, so this rebuild does not raise
            // EEventTotalTracks on a first subscription; the subscribed event that follows covers
            // it.
            EventTotalTracks();
            iMutex.WaitOne();
            iSubscribed = true;
            if (iEventSubscribed != null)
            {
                iEventSubscribed(this);
            }
            iMutex.ReleaseMutex();
        }

        public void EventUnSubscribed(object aSender)
        {
            iMutex.WaitOne();
            iSubscribed = false;
            iMutex.ReleaseMutex();
        }

        /// <summary>
        /// Labels are 1-based; three tracks on a non-DVD disc become "Track 1", "Track 2" and
        /// "Track 3". The disc type is read again for each track.
        /// </summary>
        public void EventTotalTracks()
        {
            iListUnsorted.Clear();
            uint totalTracks = iModelServiceSdp.TotalTracks;
            for (uint i = 0; i < totalTracks; i++)
            {
                if (iModelServiceSdp.DiscType == "DVD")
                {
                    iListUnsorted.Add(new TrackBasic("Chapter " + (i + 1).ToString()));
                }
                else
                {
                    iListUnsorted.Add(new TrackBasic("Track " + (i + 1).ToString()));
                }
            }
            iMutex.WaitOne();
            // The flag is copied under the mutex, and the event is raised after the mutex is
            // released.
            bool subscribed = iSubscribed;
            iMutex.ReleaseMutex();
            if (subscribed && iEventTotalTracks != null)
            {
                iEventTotalTracks();
            }
        }

        // eventing

        private event DEventSender iEventSubscribed;
        private event DEvent iEventTotalTracks;

        // members

        private ModelServiceSdp iModelServiceSdp;
        private ListUnsorted iListUnsorted;
        private Mutex iMutex;
        private bool iSubscribed;
    }
}
