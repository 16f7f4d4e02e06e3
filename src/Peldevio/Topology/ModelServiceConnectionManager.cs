/*
 * Keeps a local copy of one device's ConnectionManager state variables, updated by the event
 * callbacks the control point invokes on this handler. Subscribe and UnSubscribe count callers:
 * only the first Subscribe asks the control point for events, and only the drop to zero, or
 * Dispose, ends them. Each callback first reads a mutex-guarded tear-down flag and ignores the
 * event once tear-down has begun. Every accepted event stores its value and raises that variable's
 * change event. The sequence-0 event of each of the three variables counts towards
 * EEventSubscribed, which is raised when the third arrives.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

using Peldevio.Topology;
using Peldevio.Control;
using Peldevio.Control.Upnp;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.UpnpAv.ControlPoint;


namespace Peldevio.Topology
{
    /// <summary>
    /// Tracks the renderer's ConnectionManager state variables, with the same subscriber counting
    /// and tear-down handling as the AVTransport model.
    /// </summary>
    public class ModelServiceConnectionManager : ServiceConnectionManagerEventHandler, IModelSubscribeable, IDisposable
    {
        /// <summary>
        /// Used both to start and to end the event subscription for this handler.
        /// </summary>
        private ControlPoint iControlPoint;
        private Service iService;
        private bool iStatusOk = true;
        private string iSourceProtocolInfo = "";
        private string iSinkProtocolInfo = "";
        private string iCurrentConnectionIDs = "";
        /// <summary>
        /// Guards only iTearDown, which Subscribe clears, DoUnSubscribe sets and each event
        /// callback reads before acting.
        /// </summary>
        private Mutex iTearDownMutex;
        private bool iTearDown;
        /// <summary>
        /// Count of sequence-0 events received; it is reset only when Subscribe takes the
        /// subscriber count to 1.
        /// </summary>
        private uint iReceivedEvents = 0;
        /// <summary>
        /// Successful Subscribe calls minus UnSubscribe calls; UnSubscribe never takes it below
        /// zero.
        /// </summary>
        private uint iSubscribers = 0;
        public ModelServiceConnectionManager(ControlPoint aControlPoint, Device aDevice)
        {
            iControlPoint = aControlPoint;
            // Looked up by either id spelling and then by type; only when all three fail is
            // ServiceNotFound thrown.
            iService = aDevice.FindServiceById("urn:upnp-org:serviceId:ConnectionManager");
            if(iService == null)
            {
                iService = aDevice.FindServiceById("urn:schemas-upnp-org:serviceId:ConnectionManager");
            }
            if(iService == null)
            {
                iService = aDevice.FindServiceByType("urn:schemas-upnp-org:service:ConnectionManager", 1);
            }
            if(iService != null)
            {
            }
            else
            {
                throw new ServiceNotFound("urn:upnp-org:serviceId:ConnectionManager");
            }
            // Created only once a service was found, because the throw above ends construction
            // otherwise.
            iTearDownMutex = new Mutex();
        }
        public bool StatusOk
        {
            get
            {
                return iStatusOk;
            }
            private set
            {
                // Handlers run only when the value actually changes, so setting the same value
                // twice raises EEventStatusOk once.
                if(iStatusOk != value)
				{
					iStatusOk = value;
					if(iEventStatusOk != null)
					{
						iEventStatusOk();
					}
				}
            }
        }
        public string SinkProtocolInfo
        {
            get
            {
                return iSinkProtocolInfo;
            }
        }
        public event DEventSender EEventSubscribed
        {
            add
            {
                iEventSubscribed += value;
                // A handler added after all three initial events have arrived is called at once,
                // so a late listener still learns that the subscription is complete. A handler
                // added earlier waits for CheckForSubscribedEvent.
                if(IsSubscribed())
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
            add
            {
                iEventUnSubscribed += value;
            }
            remove
            {
                iEventUnSubscribed -= value;
            }
        }
        public event DEvent EEventStatusOk
        {
            add
            {
                iEventStatusOk += value;
            }
            remove
            {
                iEventStatusOk -= value;
            }
        }
        public event DEvent EEventSourceProtocolInfo
        {
            add
            {
                iEventSourceProtocolInfo += value;
            }
            remove
            {
                iEventSourceProtocolInfo -= value;
            }
        }
        public event DEvent EEventSinkProtocolInfo
        {
            add
            {
                iEventSinkProtocolInfo += value;
            }
            remove
            {
                iEventSinkProtocolInfo -= value;
            }
        }
        public event DEvent EEventCurrentConnectionIDs
        {
            add
            {
                iEventCurrentConnectionIDs += value;
            }
            remove
            {
                iEventCurrentConnectionIDs -= value;
            }
        }
        /// <summary>
        /// Backing delegates; each is null until a handler is added, hence the null checks before
        /// raising.
        /// </summary>
        private event DEventSender iEventSubscribed;
        private event DEventSender iEventUnSubscribed;
        private event DEvent iEventStatusOk;
        private event DEvent iEventSourceProtocolInfo;
        private event DEvent iEventSinkProtocolInfo;
        private event DEvent iEventCurrentConnectionIDs;
        
        public void Dispose()
        {
            // Tears down the event subscription and raises EEventUnSubscribed without changing
            // iSubscribers.
            DoUnSubscribe();
        }
        public bool Subscribe()
        {
            // The flag is cleared before counting, so events of a new subscription get through
            // even though an earlier tear-down left it set.
            iTearDownMutex.WaitOne();
            iTearDown = false;
            iTearDownMutex.ReleaseMutex();
            iSubscribers++;
            // Only the step from 0 to 1 subscribes. With two callers the count goes to 1 and then
            // 2, and the second call just returns true.
            if(iSubscribers == 1)
            {
                // Restarting from zero means a fresh subscription needs all three initial events
                // again before EEventSubscribed fires.
                iReceivedEvents = 0;
                try
                {
                    iControlPoint.Subscribe(this, iService);
                }
                catch(EventSubscriber.SubscriptionFailed)
                {
                    // Undoing the increment keeps the count at zero, so the next Subscribe tries
                    // the control point again. The failure is reported as false rather than
                    // thrown.
                    iSubscribers--;
                    return false;
                }
            }
            return true;
        }
        public void UnSubscribe()
        {
            if(iSubscribers > 0)
            {
                iSubscribers--;
            }
            // From two subscribers, the first call brings the count to 1 and events keep flowing,
            // while the second reaches 0 and tears down. A call made when the count is already
            // zero also reaches this branch.
            if(iSubscribers == 0)
            {
                DoUnSubscribe();
            }
        }
        /// <summary>
        /// Sets the tear-down flag first so events that arrive during unsubscribe are dropped.
        /// </summary>
        private void DoUnSubscribe()
        {
            iTearDownMutex.WaitOne();
            iTearDown = true;
            iTearDownMutex.ReleaseMutex();
            iControlPoint.Unsubscribe(this);
            if(iEventUnSubscribed != null)
            {
                iEventUnSubscribed(this);
            }
        }
        public override void EventSourceProtocolInfo(string aValue, uint aSeq)
        {
            iTearDownMutex.WaitOne();
            // The flag is copied under the mutex and the rest runs after release, so the handlers
            // raised below never run while the mutex is held.
            bool TearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            if(!TearingDown)
            {
                // The protocol info is kept as the raw string the device sent, unparsed.
                iSourceProtocolInfo = aValue;
                // Unlike the ContentDirectory and Sdp models, the change event is raised for
                // sequence-0 events as well as later ones.
                if(iEventSourceProtocolInfo != null)
                {
                    iEventSourceProtocolInfo();
                }
                // Each of the three state variables brings one initial event with sequence 0; all
                // three must arrive before the subscription counts as complete.
                if(aSeq == 0)
                {
                    iReceivedEvents++;
                    CheckForSubscribedEvent();
                }
            }
        }
        public override void EventSinkProtocolInfo(string aValue, uint aSeq)
        {
            iTearDownMutex.WaitOne();
            bool TearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            if(!TearingDown)
            {
                iSinkProtocolInfo = aValue;
                if(iEventSinkProtocolInfo != null)
                {
                    iEventSinkProtocolInfo();
                }
                if(aSeq == 0)
                {
                    iReceivedEvents++;
                    CheckForSubscribedEvent();
                }
            }
        }
        public override void EventCurrentConnectionIDs(string aValue, uint aSeq)
        {
            iTearDownMutex.WaitOne();
            bool TearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            if(!TearingDown)
            {
                iCurrentConnectionIDs = aValue;
                if(iEventCurrentConnectionIDs != null)
                {
                    iEventCurrentConnectionIDs();
                }
                if(aSeq == 0)
                {
                    iReceivedEvents++;
                    CheckForSubscribedEvent();
                }
            }
        }
        private void CheckForSubscribedEvent()
        {
            // Called after each sequence-0 event. It fires when the count is exactly 3, so the
            // third initial event raises it and any further sequence-0 event does not.
            if(IsSubscribed() &&
                iEventSubscribed != null)
            {
                iEventSubscribed(this);
            }
        }
        private bool IsSubscribed()
        {
            // Complete only at exactly three initial events, one per evented variable, and only
            // while someone is subscribed.
            return iReceivedEvents == 3 && iSubscribers != 0;
        }
    }
}
