/*
 * Tracks and drives the AVTransport service of one UPnP device. Subscribe counts callers, and only
 * the first one subscribes through the control point. The first LastChange event with sequence 0
 * then raises the subscribed event and arms the 500 ms poll timer. Each Notify poll calls
 * GetPositionInfo to refresh elapsed time and position. A 6 s watchdog timer marks StatusOk false
 * if that call does not return in time. Transport commands share one error policy, and a teardown
 * flag under a mutex makes polls and events that arrive after unsubscribing do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

using Peldevio.Topology;
using Peldevio.Control;
using Peldevio.Control.Upnp;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.UpnpAv.ControlPoint;


namespace Peldevio.Topology
{
    public class ModelServiceAvTransport : ServiceAVTransportEventHandler, IModelSubscribeable, IDisposable
    {
        private Device iDevice;
        private ControlPoint iControlPoint;
        private ServiceAVTransportControl iControl;
        private Service iService;
        private UpnpObject iMetadata;
        /// <summary>
        /// Elapsed seconds divided by duration seconds, set by Notify; left unchanged when a poll
        /// reports a zero duration.
        /// </summary>
        private float iTrackPosition;
        /// <summary>
        /// Set by Stop and SeekTracks so that a STOPPED state does not raise
        /// EEventCurrentTrackIndex; cleared by EventLastChange on the next state change.
        /// </summary>
        private bool iIgnoreStopEvent;
        private bool iStatusOk = true;
        private string iCurrentTrackURI = "";
        private Time iTrackElapsedTime = new Time(0);
        private uint iTrackDuration = 0;
        private string iTransportState = "";
        private Timer iUpdateTimer;
        private Timer iStatusOkTimer;
        /// <summary>
        /// Cleared by a successful Previous or Next while status is ok, and set back to true by
        /// every LastChange event that passes the teardown check.
        /// </summary>
        private bool iAllowTrackSkip = true;
        private Mutex iTearDownMutex;
        /// <summary>
        /// Read and written only while holding iTearDownMutex; true from DoUnSubscribe until the
        /// next Subscribe.
        /// </summary>
        private bool iTearDown;
        /// <summary>
        /// Counts LastChange events with sequence 0 since the first subscriber; IsSubscribed needs
        /// this to be exactly 1.
        /// </summary>
        private uint iReceivedEvents = 0;
        /// <summary>
        /// Number of outstanding Subscribe calls; UnSubscribe never takes it below zero.
        /// </summary>
        private uint iSubscribers = 0;
        public ModelServiceAvTransport(ControlPoint aControlPoint, Device aDevice)
        {
            iControlPoint = aControlPoint;
            iDevice = aDevice;
            // Looks the service up by two service IDs, then by type at version 1, and throws
            // ServiceNotFound if all three lookups fail.
            iService = aDevice.FindServiceById("urn:upnp-org:serviceId:AVTransport");
            if(iService == null)
            {
                iService = aDevice.FindServiceById("urn:schemas-upnp-org:serviceId:AVTransport");
            }
            if(iService == null)
            {
                iService = aDevice.FindServiceByType("urn:schemas-upnp-org:service:AVTransport", 1);
            }
            if(iService != null)
            {
                iControl = new ServiceAVTransportControl(iService, 1000);
            }
            else
            {
                throw new ServiceNotFound("urn:upnp-org:serviceId:AVTransport");
            }

            // With AutoReset off, each Start gives one tick; Notify re-arms the poll after every
            // attempt, so polling continues until DoUnSubscribe stops it.
            iUpdateTimer = new Timer();
            iUpdateTimer.Interval = 500;
            iUpdateTimer.Elapsed += new EventHandler(Notify);
            iUpdateTimer.AutoReset = false;
            
            // Watchdog started before each GetPositionInfo and stopped when the call returns or
            // throws; if it fires first, NotifyStatusOk marks the device as not ok.
            iStatusOkTimer = new Timer();
            iStatusOkTimer.Interval = 6000;
            iStatusOkTimer.Elapsed += new EventHandler(NotifyStatusOk);
            iStatusOkTimer.AutoReset = false;
            
            iTearDownMutex = new Mutex();
        }
        public bool StatusOk
        {
            get
            {
                return iStatusOk;
            }
            // Raises EEventStatusOk only on a real change, so setting the same value again fires
            // nothing.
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
        public UpnpObject Metadata
        {
            get
            {
                return iMetadata;
            }
        }
        public string TrackElapsedTime
        {
            get
            {
                return iTrackElapsedTime.ToString();
            }
        }
        public float TrackPosition
        {
            get
            {
                return iTrackPosition;
            }
        }
        public string TransportState
        {
            get
            {
                return iTransportState;
            }
        }
        public event DEventSender EEventSubscribed
        {
            // A handler added after the subscription has already completed is called at once, so a
            // late listener still learns of it.
            add
            {
                iEventSubscribed += value;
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
        public event DEvent EEventTransportState
        {
            add
            {
                iEventTransportState += value;
            }
            remove
            {
                iEventTransportState -= value;
            }
        }
        public event DEvent EEventTrackElapsedTime
        {
            add
            {
                iEventTrackElapsedTime += value;
            }
            remove
            {
                iEventTrackElapsedTime -= value;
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
        public event DEvent EEventMetaData
        {
            add
            {
                iEventMetaData += value;
            }
            remove
            {
                iEventMetaData -= value;
            }
        }
        private event DEventSender iEventSubscribed;
        private event DEventSender iEventUnSubscribed;
        private event DEvent iEventStatusOk;
        private event DEvent iEventTransportState;
        private event DEvent iEventTrackElapsedTime;
        private event DEvent iEventCurrentTrackIndex;
        private event DEvent iEventMetaData;
        
        public void Dispose()
        {
            // Tears down whatever the subscriber count is.
            DoUnSubscribe();
        }
        public bool Subscribe()
        {
            // Clears the teardown flag first so that polls and events are processed again once the
            // subscription is back.
            iTearDownMutex.WaitOne();
            iTearDown = false;
            iTearDownMutex.ReleaseMutex();
            iSubscribers++;
            if(iSubscribers == 1)
            {
                // Reset so that the first sequence-0 event of this subscription makes IsSubscribed
                // true.
                iReceivedEvents = 0;
                try
                {
                    // Only the first subscriber makes the device subscription; a failure there
                    // takes the count back down and returns false, so a later call tries again.
                    iControlPoint.Subscribe(this, iService);
                }
                catch(EventSubscriber.SubscriptionFailed)
                {
                    iSubscribers--;
                    return false;
                }
            }
            return true;
        }
        public void UnSubscribe()
        {
            // Reaching zero runs the teardown, and so does a call made when the count is already
            // zero.
            if(iSubscribers > 0)
            {
                iSubscribers--;
            }
            if(iSubscribers == 0)
            {
                DoUnSubscribe();
            }
        }
        private void DoUnSubscribe()
        {
            // The flag is set before the timer stops and the subscription is dropped, so a Notify
            // or EventLastChange that runs after this point does nothing.
            iTearDownMutex.WaitOne();
            iTearDown = true;
            iTearDownMutex.ReleaseMutex();
            iUpdateTimer.Stop();
            iControlPoint.Unsubscribe(this);
            if(iEventUnSubscribed != null)
            {
                iEventUnSubscribed(this);
            }
        }
        
        public void Notify(Object aSender, EventArgs aArgs)
        {
            iTearDownMutex.WaitOne();
            // The flag is read under the lock, and the rest of the poll runs without holding it.
            bool TearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            if(!TearingDown)
            {
                try
                {
                    uint track;
                    string trackDuration;
                    string trackMetaData;
                    string trackUri;
                    string relativeTime;
                    string absoluteTime;
                    int relativeCount;
                    uint absoluteCount;
                    // The 500 ms update timer is used as a polling interval to detect stalled control points
                    // We don't have a timeout when we invoke ControlRequests to the state variable service
                    // therefore we need something else to check we have lost contact with the control point
                    // that owns this state variable service. We assume that if we don't receive a response
                    // to a GetPositionInfo event within 6s we have likely failed all future events so update
                    // StatusOk accordingly.
                    iStatusOkTimer.Start();
                    // Of the outputs, only trackDuration and absoluteTime are used below.
                    iControl.GetPositionInfo(0, out track, out trackDuration, out trackMetaData, out trackUri, out relativeTime, out absoluteTime, out relativeCount, out absoluteCount);
                    iStatusOkTimer.Stop();
                    // Logs only the transition back to online.
                    if (!StatusOk)
                    {
                        System.Console.WriteLine("ModelServiceAvTransport.Notify(" + iDevice.FriendlyName + "): online");
                    }
                    StatusOk = true;
                    // This branch and each catch below re-arm the poll, so a failed call does not
                    // end polling.
                    iUpdateTimer.Start();
                    // If either string is empty, elapsed time, duration and position are reset to
                    // zero. Example: if the Time values give 90 and 180 total seconds, the
                    // position is 90 / 180 = 0.5.
                    if(absoluteTime != "" && trackDuration != "")
                    {
                        iTrackElapsedTime = new Time(absoluteTime);
                        // The duration's seconds give the length used in the ratio.
                        iTrackDuration = (uint)(new Time(trackDuration).SecondsTotal);
                        // A zero duration skips the division and keeps the previous position.
                        if(iTrackDuration > 0)
                        {
                            iTrackPosition = iTrackElapsedTime.SecondsTotal / (float)iTrackDuration;
                        }
                    }
                    else
                    {
                        iTrackElapsedTime = new Time(0);
                        iTrackDuration = 0;
                        iTrackPosition = 0;
                    }
                    // Raised after every successful poll, even when the values did not change.
                    if(iEventTrackElapsedTime != null)
                    {
                        iEventTrackElapsedTime();
                    }
                }
                catch(ControlRequest.InvokeFailed e)
                {
                    // A failed invoke counts as lost contact: it is logged only on the change from
                    // ok to not ok, then StatusOk is cleared.
                    iStatusOkTimer.Stop();
                    iUpdateTimer.Start();
                    if(StatusOk)
                    {
                        System.Console.WriteLine("ModelServiceAvTransport.Notify(" + iDevice.FriendlyName + "):\n" + e);
                    }
                    StatusOk = false;
                }
                catch(ControlRequest.InvokeError e)
                {
                    // Service-level errors and other exceptions are logged but leave StatusOk as
                    // it is.
                    iStatusOkTimer.Stop();
                    iUpdateTimer.Start();
                    System.Console.WriteLine("ModelServiceAvTransport.Notify:\n" + e);
                }
                catch(Exception e)
                {
                    iStatusOkTimer.Stop();
                    iUpdateTimer.Start();
                    System.Console.WriteLine("ModelServiceAvTransport.Notify:\n" + e);
                }
            }
        }
        private void NotifyStatusOk(Object aSender, EventArgs aArgs)
        {
             // Runs when GetPositionInfo has not returned within the 6000 ms watchdog interval.
             StatusOk = false;
        }
        public void Previous()
        {
            try
            {
                // Sent even while status is not ok, unlike Play, Pause, Stop and Seek.
                iControl.Previous(0);
                if(StatusOk)
                {
                    if(iAllowTrackSkip)
                    {
                        StatusOk = true;
                        iAllowTrackSkip = false;
                    }
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                // Errors 402 and 718 go back to the caller; any other service error is ignored.
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                // A transport failure marks status not ok, which blocks Play, Pause, Stop and Seek
                // until a poll succeeds again.
                System.Console.WriteLine("ModelServiceAvTransport.Previous:\n" + e);
                StatusOk = false;
            }
        }
        public void Next()
        {
            try
            {
                iControl.Next(0);
                if(StatusOk)
                {
                    if(iAllowTrackSkip)
                    {
                        StatusOk = true;
                        iAllowTrackSkip = false;
                    }
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                // Same error policy as Previous: 402 and 718 are rethrown, other service errors
                // are dropped.
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.Next:\n" + e);
                StatusOk = false;
            }
        }
        public void Play()
        {
            try
            {
                // Commands are dropped without notice while status is not ok; the play speed is
                // sent as the string "1".
                if(StatusOk)
                {
                    iControl.Play(0, "1");
                    StatusOk = true;
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.Play:\n" + e);
                StatusOk = false;
            }
        }
        public void Pause()
        {
            try
            {
                if(StatusOk)
                {
                    iControl.Pause(0);
                    StatusOk = true;
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.Pause:\n" + e);
                StatusOk = false;
            }
        }
        public void Stop()
        {
            try
            {
                if(StatusOk)
                {
                    // Set before sending, so the STOPPED change this causes does not raise
                    // EEventCurrentTrackIndex.
                    iIgnoreStopEvent = true;
                    iControl.Stop(0);
                    StatusOk = true;
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.Stop:\n" + e);
                StatusOk = false;
            }
        }
        public void Seek(float aPosition)
        {
            try
            {
                if(StatusOk)
                {
                    // The fraction times the duration in seconds, truncated: 0.25 with a 200 s
                    // duration seeks to 50 s, sent as a relative time; with no known duration it
                    // seeks to 0.
                    Time seektime = new Time((int)(aPosition * iTrackDuration));
                    iControl.Seek(0, "REL_TIME", seektime.ToString());
                    StatusOk = true;
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.Seek:\n" + e);
                StatusOk = false;
            }
        }
        public void SeekTracks(Item aTrack)
        {
            try
            {
                if(StatusOk)
                {
                    // Suppresses the current-track-index event for the state change that the track
                    // switch causes.
                    iIgnoreStopEvent = true;
                    if(aTrack == null)
                    {
                        // A null track stops playback instead of loading one.
                        Stop();
                    }
                    else
                    {
                        // The first resource's URI and the item's XML become the new transport
                        // URI, then playback starts.
                        Assert.Check(aTrack.Res.Count>0);
                        iControl.SetAVTransportURI(0, aTrack.Res[0].Uri, aTrack.Xml);
                        Play();
                        StatusOk = true;
                    }
                }
            }
            catch(ControlRequest.InvokeError e)
            {
                // The 402 and 718 errors that Play rethrows land here and are rethrown again;
                // other service errors still try Play and are logged.
                switch (e.Error)
                {
                    case 402: // invalid arguments
                    case 718: // invalid instance id
                        throw e;
                    default:
                        Play();
                        System.Console.WriteLine("ModelServiceAvTransport.SeekTracks:\n" + e);
                        break;
                }
            }
            catch(ControlRequest.InvokeFailed e)
            {
                System.Console.WriteLine("ModelServiceAvTransport.SeekTracks:\n" + e);
                StatusOk = false;
            }
        }
        public override void EventLastChange(string aValue, uint aSeq)
        {
            iTearDownMutex.WaitOne();
            bool TearingDown = iTearDown;
            iTearDownMutex.ReleaseMutex();
            if(!TearingDown)
            {
                // Parses the LastChange value; a field parsed as "INVALID" leaves the stored state
                // unchanged.
                EventParserAvTransport parser = new EventParserAvTransport(0);
                parser.Parse(aValue);
                if(parser.TransportState != iTransportState &&
                    parser.TransportState != "INVALID")
                {
                    iTransportState = parser.TransportState;
                    if(iEventTransportState != null)
                    {
                        iEventTransportState();
                    }
                    // Example: after Stop sets the flag, a change from PLAYING to STOPPED raises
                    // the transport state event but not the track index event, then clears the
                    // flag; any state change clears it, so it suppresses at most one.
                    if(iTransportState == "STOPPED" && !iIgnoreStopEvent)
                    {
                        if(iEventCurrentTrackIndex != null)
                        {
                            iEventCurrentTrackIndex();
                        }
                    }
                    iIgnoreStopEvent = false;
                }
                if(parser.CurrentTrackURI != iCurrentTrackURI &&
                    parser.CurrentTrackURI != "INVALID")
                {
                    iCurrentTrackURI = parser.CurrentTrackURI;
                    try
                    {
                        List<UpnpObject> l = new List<UpnpObject>();
                        try
                        {
                            // A UpnpClassError leaves the list empty, so the URI fallback below
                            // builds the metadata.
                            l = UpnpObjectFactory.Create(parser.CurrentTrackMetaData);
                        }
                        catch(UpnpClassError)
                        {
                            // unrecognised class name (ie playlist entry)
                        }
                        if(l.Count > 0)
                        {
                            iMetadata = l[0];
                        }
                        else
                        {
                            iMetadata = UpnpObjectFactory.CreateItemFromUri(parser.CurrentTrackURI);
                        }
                    }
                    catch(Exception e)
                    {
                        // Any other failure clears the metadata; EEventMetaData still fires in
                        // either case.
                        System.Console.WriteLine(e);
                        iMetadata = null;
                    }
                    if(iEventMetaData != null)
                    {
                        iEventMetaData();
                    }
                }
                // Track skip is re-enabled on every event, whatever changed.
                iAllowTrackSkip = true;
                // Sequence 0 marks the first event of a subscription; only the first such event
                // raises EEventSubscribed, because a second one takes the count to 2.
                if(aSeq == 0)
                {
                    iReceivedEvents++;
                    CheckForSubscribedEvent();
                }
            }
        }
        public override void EventDRMState(string aValue, uint aSeq)
        {
        }
        private void CheckForSubscribedEvent()
        {
            if(IsSubscribed())
            {
                // Polling starts here and not in Subscribe, so GetPositionInfo is called only once
                // the device's events have begun to arrive.
                iUpdateTimer.Start();
                if(iEventSubscribed != null)
                {
                    iEventSubscribed(this);
                }
            }
        }
        private bool IsSubscribed()
        {
            // True only with exactly one sequence-0 event and at least one subscriber.
            return iReceivedEvents == 1 && iSubscribers != 0;
        }
    }
}
