/*
 * Mirrors a device's Sdp service: disc type, total tracks and current track, which change only
 * through events, plus a Track setter sent through ServiceSdpControl. Subscribe and UnSubscribe
 * count callers; only the first asks the control point for events, and the last, or Dispose, sets
 * the mutex-guarded tear-down flag and unsubscribes. Each event handler stores its value and
 * passes the sequence number to Received. Received counts sequence-0 events towards
 * EEventSubscribed and turns later ones into change events. Disc type has no change event of its
 * own.
 */
using System;
using System.Threading;

using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Media;

namespace Peldevio.Topology
{
    /// <summary>
    /// Model of a device's disc service, kept in step by its events once at least one caller has
    /// subscribed.
    /// </summary>
    public sealed class ModelServiceSdp : ServiceSdpEventHandler, IModelSubscribeable, IDisposable
    {
        public ModelServiceSdp(ControlPoint aControlPoint, Device aDevice)
        {
            iControlPoint = aControlPoint;
            iService = aDevice.FindServiceById("urn:peldevio-co-uk:serviceId:Sdp");
            if (iService == null)
            {
                throw new ServiceNotFound("urn:peldevio-co-uk:serviceId:Sdp");
            }
            // Used only by the Track setter; built with the service and 1500.
            iControl = new ServiceSdpControl(iService, 1500);
            // Created unowned, so any thread's first WaitOne can take it.
            iTearDownMutex = new Mutex(false);
        }

        public string DiscType
        {
            get { return iDiscType; }
        }

        public uint TotalTracks
        {
            get { return iTotalTracks; }
        }

        /// <summary>
        /// Setting asks the device for the track; the value read changes when the device's event
        /// arrives.
        /// </summary>
        public int Track
        {
            get { return iTrack; }
            set { iControl.SetTrack(value); }
        }

        public void Dispose()
        {
            // A subscription already ended by UnSubscribe, or never made, is not ended again.
            if (iSubscribers > 0)
            {
                // Zeroing the count first means a later UnSubscribe finds no subscribers and does
                // not tear down a second time.
                iSubscribers = 0;
                DoUnSubscribe();
            }
        }

        public bool Subscribe()
        {
            iTearDownMutex.WaitOne();
            iTearDown = false;
            iTearDownMutex.ReleaseMutex();

            iSubscribers++;
            if (iSubscribers == 1)
            {
                try
                {
                    // Reset inside the try, before subscribing, so the initial events of the new
                    // subscription count from zero.
                    iReceivedEvents = 0;
                    iControlPoint.Subscribe(this, iService);
                }
                catch (EventSubscriber.SubscriptionFailed e)
                {
                    // The failure is written to the console and reported as false. The count is
                    // restored so the next Subscribe tries the control point again.
                    Console.WriteLine("ModelServiceSdp.Subscribe:\n" + e);
                    iSubscribers--;
                    return false;
                }
            }
            return true;
        }

        public void UnSubscribe()
        {
            if (iSubscribers > 0)
            {
                iSubscribers--;
                // Nested inside the check, so a call with no subscribers does nothing and only the
                // step from 1 to 0 tears down.
                if (iSubscribers == 0)
                {
                    DoUnSubscribe();
                }
            }
        }

        public event DEventSender EEventSubscribed
        {
            add
            {
                iEventSubscribed += value;
                // A handler added after all three initial events arrived is called at once.
                if (IsSubscribed())
                {
                    value(this);
                }
            }
            remove
            {
                iEventSubscribed -= value;
            }
        }

        public event DEventSender EEventUnSubscribed
        {
            add { iEventUnSubscribed += value; }
            remove { iEventUnSubscribed -= value; }
        }

        public event DEvent EEventTotalTracks
        {
            add { iEventTotalTracks += value; }
            remove { iEventTotalTracks -= value; }
        }

        public event DEvent EEventTrack
        {
            add { iEventTrack += value; }
            remove { iEventTrack -= value; }
        }

        public override void EventDiscType(string aValue, uint aSeq)
        {
            if (!TearingDown())
            {
                iDiscType = aValue;
                // Passing null means a later disc-type event only updates DiscType and raises
                // nothing.
                Received(aSeq, null);
            }
        }

        public override void EventTotalTracks(uint aValue, uint aSeq)
        {
            if (!TearingDown())
            {
                iTotalTracks = aValue;
                Received(aSeq, iEventTotalTracks);
            }
        }

        public override void EventTrack(int aValue, uint aSeq)
        {
            if (!TearingDown())
            {
                iTrack = aValue;
                Received(aSeq, iEventTrack);
            }
        }

        /// <summary>
        /// An initial event (sequence 0) counts towards the subscribed notice; a later one raises
        /// its change event.
        /// </summary>
        private void Received(uint aSeq, DEvent aChanged)
        {
            // On a fresh subscription the three initial events bring the count to 1, 2 and 3. Only
            // at 3 does IsSubscribed hold and EEventSubscribed fire.
            if (aSeq == 0)
            {
                iReceivedEvents++;
                if (IsSubscribed() && iEventSubscribed != null)
                {
                    iEventSubscribed(this);
                }
            }
            else if (aChanged != null)
            {
                aChanged();
            }
        }

        private bool TearingDown()
        {
            iTearDownMutex.WaitOne();
            bool tearDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            return (tearDown);
        }

        private bool IsSubscribed()
        {
            // Three evented values: disc type, total tracks and track.
            return ((iReceivedEvents == 3) && (iSubscribers > 0));
        }

        private void DoUnSubscribe()
        {
            iTearDownMutex.WaitOne();
            iTearDown = true;
            iTearDownMutex.ReleaseMutex();

            iControlPoint.Unsubscribe(this);

            if (iEventUnSubscribed != null)
            {
                iEventUnSubscribed(this);
            }
        }

        private event DEventSender iEventSubscribed;
        private event DEventSender iEventUnSubscribed;
        private event DEvent iEventTotalTracks;
        private event DEvent iEventTrack;

        private ControlPoint iControlPoint;
        private Service iService;
        private ServiceSdpControl iControl;
        /// <summary>
        /// Empty until the device's first DiscType event arrives.
        /// </summary>
        private string iDiscType = "";
        private uint iTotalTracks;
        /// <summary>
        /// Holds -1 until the device's first Track event arrives.
        /// </summary>
        private int iTrack = -1;
        private uint iReceivedEvents;
        private uint iSubscribers;
        private Mutex iTearDownMutex;
        private bool iTearDown;
    }
}
