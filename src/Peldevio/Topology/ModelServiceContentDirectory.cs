/*
 * Wraps a device's ContentDirectory service for browsing and for tracking container changes.
 * Browse goes through a ServiceContentDirectoryControl, and its outcome drives StatusOk. Subscribe
 * and UnSubscribe count callers: only the first asks the control point for events, and only the
 * drop to zero sets a mutex-guarded flag that makes later callbacks be ignored and ends the
 * subscription. The initial SystemUpdateID and ContainerUpdateIDs events (sequence 0) complete the
 * subscription and raise EEventSubscribed. Later ContainerUpdateIDs events update the stored text
 * and raise EEventContainerUpdateIDs.
 */
using System;
using System.Threading;

using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Upnp.Control.Av;

namespace Peldevio.Topology
{
    /// <summary>
    /// A media server's ContentDirectory service: browsing, and the container updates it events,
    /// with the same subscriber counting and tear-down handling as the ConnectionManager model.
    /// </summary>
    public class ModelServiceContentDirectory : ServiceContentDirectoryEventHandler, IModelSubscribeable
    {
        private ControlPoint iControlPoint;
        private Service iService;
        /// <summary>
        /// Carries the Browse action; it is built with the service and 5000 and used only by
        /// Browse.
        /// </summary>
        private ServiceContentDirectoryControl iControl;
        private bool iStatusOk = true;
        /// <summary>
        /// Raw ContainerUpdateIDs text as last evented, stored for the initial event as well as
        /// later ones.
        /// </summary>
        private string iContainerUpdateIDs = "";
        private Mutex iTearDownMutex;
        private bool iTearDown;
        /// <summary>
        /// Counts sequence-0 events; two are needed, one per evented variable.
        /// </summary>
        private uint iReceivedEvents = 0;
        private uint iSubscribers = 0;
        public ModelServiceContentDirectory(ControlPoint aControlPoint, Device aDevice)
        {
            iControlPoint = aControlPoint;
            iService = aDevice.FindServiceById("urn:upnp-org:serviceId:ContentDirectory");
            if(iService == null)
            {
                iService = aDevice.FindServiceById("urn:schemas-upnp-org:serviceId:ContentDirectory");
            }
            if(iService == null)
            {
                iService = aDevice.FindServiceByType("urn:schemas-upnp-org:service:ContentDirectory", 1);
            }
            if(iService == null)
            {
                throw new ServiceNotFound("urn:upnp-org:serviceId:ContentDirectory");
            }
            // Built only after a service was found.
            iControl = new ServiceContentDirectoryControl(iService, 5000);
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
        public string ContainerUpdateIDs
        {
            get
            {
                return iContainerUpdateIDs;
            }
        }
        public event DEventSender EEventSubscribed
        {
            add
            {
                iEventSubscribed += value;
                // A late handler is called at once if both initial events have already arrived.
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
        public event DEvent EEventContainerUpdateIDs
        {
            add
            {
                iEventContainerUpdateIDs += value;
            }
            remove
            {
                iEventContainerUpdateIDs -= value;
            }
        }
        private event DEventSender iEventSubscribed;
        private event DEventSender iEventUnSubscribed;
        private event DEvent iEventStatusOk;
        private event DEvent iEventContainerUpdateIDs;

        /// <summary>
        /// A failed subscription takes the count back down and is passed on to the caller as
        /// EventSubscriber.SubscriptionFailed.
        /// </summary>
        public bool Subscribe()
        {
            iTearDownMutex.WaitOne();
            // Cleared before counting, so callbacks of the new subscription are not dropped by an
            // earlier tear-down.
            iTearDown = false;
            iTearDownMutex.ReleaseMutex();
            iSubscribers++;
            // Only the step from 0 to 1 asks the control point for events and restarts the
            // initial-event count.
            if(iSubscribers == 1)
            {
                iReceivedEvents = 0;
                try
                {
                    iControlPoint.Subscribe(this, iService);
                }
                catch(EventSubscriber.SubscriptionFailed)
                {
                    iSubscribers--;
                    // Rethrown after the count is restored, so the next Subscribe tries again.
                    // This method therefore only ever returns true.
                    throw;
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
            // Tear-down runs when the count reaches zero, and also on a call made when the count
            // is already zero.
            if(iSubscribers == 0)
            {
                iTearDownMutex.WaitOne();
                // Set before the control point unsubscribes, so callbacks arriving during that
                // call are ignored.
                iTearDown = true;
                iTearDownMutex.ReleaseMutex();
                iControlPoint.Unsubscribe(this);
                if(iEventUnSubscribed != null)
                {
                    iEventUnSubscribed(this);
                }
            }
        }
        /// <summary>
        /// Errors go on to the caller; a device that does not answer also marks the status down.
        /// </summary>
        public void Browse(string aObjectId, string aBrowseFlag, string aFilter, uint aStartingIndex, uint aRequestedCount, string aSortCriteria, out string aResult, out uint aNumberReturned, out uint aTotalMatches, out uint aUpdateId)
        {
            try
            {
                iControl.Browse(aObjectId, aBrowseFlag, aFilter, aStartingIndex, aRequestedCount, aSortCriteria, out aResult, out aNumberReturned, out aTotalMatches, out aUpdateId);
            }
            catch(ControlRequest.InvokeFailed)
            {
                // Only InvokeFailed marks the status down; any other exception leaves StatusOk as
                // it was.
                StatusOk = false;
                throw;
            }
            // A successful call marks the status up again. Since the setter raises EEventStatusOk
            // only on a change, recovering after failures raises it once.
            StatusOk = true;
        }
        public override void EventSystemUpdateID(uint aValue, uint aSeq)
        {
            // The SystemUpdateID value is not kept; its initial event only counts towards
            // completing the subscription.
            if(!TearingDown() && aSeq == 0)
            {
                iReceivedEvents++;
                CheckForSubscribedEvent();
            }
        }
        public override void EventContainerUpdateIDs(string aValue, uint aSeq)
        {
            if(!TearingDown())
            {
                iContainerUpdateIDs = aValue;
                // The initial value is stored and counted, but EEventContainerUpdateIDs is raised
                // only for later events. Listeners learn of the first value through
                // EEventSubscribed instead.
                if(aSeq == 0)
                {
                    iReceivedEvents++;
                    CheckForSubscribedEvent();
                }
                else if(iEventContainerUpdateIDs != null)
                {
                    iEventContainerUpdateIDs();
                }
            }
        }
        private bool TearingDown()
        {
            // Read under the same mutex that Subscribe and UnSubscribe write the flag under.
            iTearDownMutex.WaitOne();
            bool tearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            return tearingDown;
        }
        private void CheckForSubscribedEvent()
        {
            if(IsSubscribed() && iEventSubscribed != null)
            {
                iEventSubscribed(this);
            }
        }
        private bool IsSubscribed()
        {
            // Complete at the two initial events, SystemUpdateID and ContainerUpdateIDs.
            return iReceivedEvents == 2 && iSubscribers != 0;
        }
    }
}
