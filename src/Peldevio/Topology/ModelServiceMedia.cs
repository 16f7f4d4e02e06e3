/*
 * Wraps one device's Media UPnP service as a model that polls playback status, tracks device
 * health and forwards evented state changes to its listeners. Subscribe counts callers and, on the
 * first one, registers this handler with the control point. Once the four counted initial events
 * arrive, CheckForSubscribedEvent reads the status, raises the subscribed event and starts a 500
 * ms one-shot timer. Notify then re-arms that timer after every poll. A six-second watchdog timer
 * around each status call and the success or failure of every control action drive StatusOk. A
 * mutex-guarded tear-down flag makes the poll and the event callbacks do nothing once
 * DoUnSubscribe has run.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Peldevio;
using Peldevio.Control.Upnp;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Media;

namespace Peldevio.Topology
{
    /// <summary>
    /// Each public event is backed by a private event declared at the end of the class. Action
    /// methods only reach the device while StatusOk is true, so commands are dropped without an
    /// error while the device is offline.
    /// </summary>
    public sealed class ModelServiceMedia : ServiceMediaEventHandler, IModelServiceMedia, IModelSubscribeable, IDisposable
    {
        /// <summary>
        /// Supplies FriendlyName for the log lines Notify writes.
        /// </summary>
        private Device iDevice;
        private ControlPoint iControlPoint;
        private ServiceMediaControl iControl;
        private Service iService;
        /// <summary>
        /// Starts true, so actions are allowed before the first status poll has answered.
        /// </summary>
        private bool iStatusOk = true;
        /// <summary>
        /// Fraction of the current track played, computed in SetTrackTimes as elapsed seconds
        /// divided by duration; 0 when either is unknown or the state is "Eop".
        /// </summary>
        private float iTrackPosition;
        private Time iTrackElapsedTime = new Time(0);
        /// <summary>
        /// Last duration from a status poll; Seek multiplies by it, so before any poll a seek goes
        /// to second 0.
        /// </summary>
        private uint iTrackDuration = 0;
        /// <summary>
        /// Set only from the evented TransportState value; the transport state returned by status
        /// polls is passed to SetTrackTimes but never stored here.
        /// </summary>
        private string iTransportState = "";
        private MessageCurrentTrackIndex iMessageCurrentTrackIndex;
        private MessagePlaylistInsert iMessagePlaylistInsert;
        private MessagePlaylistDelete iMessagePlaylistDelete;
        /// <summary>
        /// Drives the periodic Notify poll.
        /// </summary>
        private Timer iUpdateTimer;
        /// <summary>
        /// Watchdog: started just before a status call and stopped after it, so it only fires if
        /// that call takes longer than six seconds.
        /// </summary>
        private Timer iStatusOkTimer;
        private System.Threading.Mutex iTearDownMutex;
        /// <summary>
        /// Read and written only while iTearDownMutex is held, because the timer and the event
        /// callbacks run Notify and the Event methods alongside Subscribe and DoUnSubscribe.
        /// </summary>
        private bool iTearDown;
        /// <summary>
        /// Counts initial events (sequence 0) for transport state, track index, playlist insert and
        /// playlist delete; IsSubscribed needs exactly 4.
        /// </summary>
        private UInt32 iReceivedEvents = 0;
        /// <summary>
        /// Reference count of Subscribe callers; the control point subscription is made on the 0 to
        /// 1 step and dropped when UnSubscribe brings it back to 0.
        /// </summary>
        private UInt32 iSubscribers = 0;

        public ModelServiceMedia(ControlPoint aControlPoint, Device aDevice)
        {
            iDevice = aDevice;
            iControlPoint = aControlPoint;
            // A device without this service id cannot be modelled, so construction fails with
            // ServiceNotFound instead of leaving iControl null.
            iService = aDevice.FindServiceById("urn:peldevio-co-uk:serviceId:Media");
            if (iService != null)
            {
                iControl = new ServiceMediaControl(iService, 5000);
            }
            else
            {
                throw new ServiceNotFound("urn:peldevio-co-uk:serviceId:Media");
            }

            // AutoReset is off, so the poll does not repeat by itself; Notify and
            // CheckForSubscribedEvent start it again each time.
            iUpdateTimer = new Timer();
            iUpdateTimer.Interval = 500; 
            iUpdateTimer.Elapsed += new EventHandler(Notify);
            iUpdateTimer.AutoReset = false;

            // Its Elapsed handler only marks the device offline; Notify stops it when the status
            // call returns or fails.
            iStatusOkTimer = new Timer();
            iStatusOkTimer.Interval = 1000 * 6;
            iStatusOkTimer.Elapsed += new EventHandler(NotifyStatusOk);
            iStatusOkTimer.AutoReset = false;

            iTearDownMutex = new System.Threading.Mutex(false);
        }
        
        public bool StatusOk
        {
            get { return iStatusOk; }

            // The event is raised only when the value actually changes, so the repeated StatusOk =
            // true after each successful call does not flood listeners.
            private set
            {
                if (iStatusOk != value)
                {
                    iStatusOk = value;

                    if (iEventStatusOk != null)
                    {
                        iEventStatusOk();
                    }
                }
            }
        }

        public String TrackElapsedTime
        {
            get { return iTrackElapsedTime.ToString(); }
        }

        public float TrackPosition
        {
            get { return iTrackPosition; }
        }

        public String TransportState
        {
            get { return iTransportState; }
        }

        /// <summary>
        /// Fixed UPnP ProtocolInfo list of nine http-get entries, one per audio MIME type, each in
        /// protocol:network:format:info form with wildcards; the string is rebuilt on every read.
        /// </summary>
        public String ProtocolInfo
        {
            get
            {
                string lProtocolInfo = "http-get:*:audio/x-flac:*," +
                                       "http-get:*:audio/wav:*," +
                                       "http-get:*:audio/wave:*," +
                                       "http-get:*:audio/x-wav:*," +
                                       "http-get:*:audio/mpeg:*," +
                                       "http-get:*:audio/x-mpeg:*," +
                                       "http-get:*:audio/mp1:*," +
                                       "http-get:*:audio/aiff:*," +
                                       "http-get:*:audio/x-aiff:*";
                return lProtocolInfo;
            }
        }

        /// <summary>
        /// Unlike the action methods this is not gated on StatusOk and catches nothing, so a failed
        /// request propagates to the caller; a successful one marks the device online.
        /// </summary>
        public uint PlaylistSequence
        {
            get
            {
                uint lSeq = 0;
                iControl.PlaylistSequence(out lSeq);
                StatusOk = true;
                return lSeq;
            }
        }

        public MessageCurrentTrackIndex MessageCurrentTrackIndex
        {
            get { return iMessageCurrentTrackIndex; }
        }

        public MessagePlaylistInsert MessagePlaylistInsert
        {
            get { return iMessagePlaylistInsert; }
        }

        public MessagePlaylistDelete MessagePlaylistDelete
        {
            get { return iMessagePlaylistDelete; }
        }

        /// <summary>
        /// A handler added after subscription is already complete is called at once with this
        /// model, so late listeners still learn the model is ready.
        /// </summary>
        public event DEventSender EEventSubscribed
        {
            add
            {
                iEventSubscribed += value;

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
                iEventPlaylistInsert += value;
            }
            
            remove
            {
                iEventPlaylistInsert -= value;
            }
        }

        public event DEvent EEventPlaylistDelete
        {
            add
            {
                iEventPlaylistDelete += value;
            }
            
            remove
            {
                iEventPlaylistDelete -= value;
            }
        }
        
        public event DEvent EEventPlaylistMove
        {
            add
            {
                iEventPlaylistMove += value;
            }
            
            remove
            {
                iEventPlaylistMove -= value;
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

        /// <summary>
        /// Tears down without looking at the subscriber count, so any remaining Subscribe callers
        /// lose their subscription too.
        /// </summary>
        public void Dispose()
        {
            DoUnSubscribe();
        }

        /// <summary>
        /// Clearing the tear-down flag first lets the poll and event callbacks act again after an
        /// earlier DoUnSubscribe.
        /// </summary>
        public bool Subscribe()
        {
            this.iTearDownMutex.WaitOne();
            iTearDown = false;
            this.iTearDownMutex.ReleaseMutex();

            iSubscribers++;
            // Only the first caller subscribes with the control point; later callers share it and
            // just raise the count.
            if (iSubscribers == 1)
            {
                // Reset so IsSubscribed counts the initial events of this new subscription, not
                // ones from a previous one.
                this.iReceivedEvents = 0;

                try
                {
                    iControlPoint.Subscribe(this, iService);
                }
                catch (EventSubscriber.SubscriptionFailed e)
                {
                    Console.WriteLine("ModelServiceMedia.Subscribe:\n" + e);
                    // The count goes back down, so a later Subscribe tries the device again.
                    iSubscribers--;
                    return false;
                }

            }
            return true;
        }
        
        /// <summary>
        /// The count never goes below zero, and a call made with the count already at zero still
        /// runs DoUnSubscribe.
        /// </summary>
        public void UnSubscribe()
        {
            if (iSubscribers > 0)
            {
                iSubscribers--;
            }
            if (iSubscribers == 0)
            {
                DoUnSubscribe();
            }
        }

        /// <summary>
        /// The flag is set before the timer is stopped and the control point is told, so a poll or
        /// callback already in progress sees it and skips its work instead of re-arming the timer.
        /// </summary>
        private void DoUnSubscribe()
        {
            this.iTearDownMutex.WaitOne();
            iTearDown = true;
            this.iTearDownMutex.ReleaseMutex();

            iUpdateTimer.Stop();

            iControlPoint.Unsubscribe(this);

            if (iEventUnSubscribed != null)
            {
                iEventUnSubscribed(this);
            }
        }
        
        /// <summary>
        /// Timer handler: reads the status directly through iControl, updates health and track
        /// times, then re-arms the timer so polling continues every 500 ms until tear-down.
        /// </summary>
        public void Notify(object aSender, EventArgs aArgs)
        {
            this.iTearDownMutex.WaitOne();
            // The flag is copied to a local so the mutex is not held during the network call
            // below.
            bool tearDown = iTearDown;
            this.iTearDownMutex.ReleaseMutex();

            if (!tearDown)
            {
                try
                {
                    string transportState = "";
                    int currentTrackIndex = -1;
                    uint currentTrackSeconds = 0;
                    uint currentTrackDuration = 0;
                    uint currentTrackBitDepth = 0;
                    uint currentTrackSampleRate = 0;

                    // If Status blocks for more than six seconds the watchdog marks the device
                    // offline while the call is still pending; a later successful return sets it
                    // online again.
                    iStatusOkTimer.Start();
                    iControl.Status(out transportState, out currentTrackIndex, out currentTrackSeconds, out currentTrackDuration, out currentTrackBitDepth, out currentTrackSampleRate);
                    iStatusOkTimer.Stop();

                    // Logs only the offline-to-online transition, not every successful poll.
                    if (!StatusOk)
                    {
                        Console.WriteLine("ModelServiceMedia.Notify(" + iDevice.FriendlyName + "): online");
                    }
                    StatusOk = true;

                    // The elapsed-time and position update below runs only on success; a failed
                    // poll leaves the previous values in place.
                    iUpdateTimer.Start();

                    SetTrackTimes(currentTrackSeconds, currentTrackDuration, transportState);

                }
                catch (ControlRequest.InvokeFailed e)
                {
                    // Stopping the watchdog here keeps it from firing later and flipping StatusOk
                    // again after this handler has already set it.
                    iStatusOkTimer.Stop();

                    // Logs the exception only on the first failure after being online, so a device
                    // that stays unreachable does not repeat the log on every poll.
                    if (StatusOk)
                    {
                        Console.WriteLine("ModelServiceMedia.Notify(" + iDevice.FriendlyName + "):\n" + e);
                    }
                    StatusOk = false;
                }
                catch (ControlRequest.InvokeError e)
                {
                    // Error 805 is skipped silently; any other invoke error is logged but does not
                    // change StatusOk.
                    if(e.Error != 805)
                    {
                        Console.WriteLine("ModelServiceMedia.Notify:\n" + e);
                    }
                    iStatusOkTimer.Stop();
                }
                catch (Exception e)
                {
                    iStatusOkTimer.Stop();

                    Console.WriteLine("ModelServiceMedia.Notify:\n" + e);
                }

                // Runs after success and after any caught failure, so polling keeps going while
                // the device is offline and can detect its return.
                iUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Watchdog handler: the status call took too long, so the device is treated as offline.
        /// </summary>
        private void NotifyStatusOk(object aSender, EventArgs aArgs)
        {
            StatusOk = false;
        }

        /// <summary>
        /// Steps back one track with a relative track seek. Like every action below, error codes
        /// 806 and 401 are swallowed, other invoke errors are rethrown, and a failed request marks
        /// the device offline.
        /// </summary>
        public void Previous()
        {
            try
            {
                if (StatusOk)
                {
                    iControl.SeekTracks(-1,"Relative");
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 &&
                    e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Previous:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Relative track seek of +1; same gating and error handling as Previous.
        /// </summary>
        public void Next()
        {
            try
            {
                if (StatusOk)
                {
                    iControl.SeekTracks(1, "Relative");
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Next:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Same StatusOk gate and error handling as Previous.
        /// </summary>
        public void Play()
        {
            try
            {
                if (StatusOk)
                {
                    iControl.Play();
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Play:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Same StatusOk gate and error handling as Previous.
        /// </summary>
        public void Pause()
        {
            try
            {
                if (StatusOk)
                {
                    iControl.Pause();
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Pause:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Same StatusOk gate and error handling as Previous.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (StatusOk)
                {
                    iControl.Stop();
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Stop:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// aPosition is a fraction of the track: with a 240-second duration, 0.25 seeks to
        /// (int)(0.25 × 240) = 60 seconds from the start.
        /// </summary>
        public void Seek(float aPosition)
        {
            try
            {
                if (StatusOk)
                {
                    iControl.SeekSeconds((int)(aPosition * iTrackDuration), "Absolute");
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Seek:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// aRelativity is passed through unchanged; Previous and Next call the same control method
        /// with "Relative" and -1 or +1.
        /// </summary>
        public void SeekTracks(int aTrack, string aRelativity)
        {
            try
            {
                if (StatusOk)
                {
                    iControl.SeekTracks(aTrack, aRelativity);
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeError e)
            {
                if (e.Error != 806 && e.Error != 401)
                {
                    throw e;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.SeekTracks:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Duration is always refreshed; elapsed time, position and the elapsed-time event change
        /// only when the reported second differs from the stored one.
        /// </summary>
        private void SetTrackTimes(uint aCurrentTrackSeconds, uint aCurrentTrackDuration, String aTransportState)
        {
            iTrackDuration = aCurrentTrackDuration;
            
            if (iTrackElapsedTime.SecondsTotal != aCurrentTrackSeconds)
            {
                iTrackElapsedTime = new Time((int)aCurrentTrackSeconds);

                // Example: 30 seconds into a 120-second track while playing gives a position of 30
                // / 120 = 0.25.
                if (aCurrentTrackSeconds > 0 && 
                    aCurrentTrackDuration > 0 &&
                    aTransportState != "Eop")
                {
                    if (aCurrentTrackDuration > 0)
                    {
                        iTrackPosition = (float)aCurrentTrackSeconds / aCurrentTrackDuration;
                    }
                }
                else
                {
                    // At "Eop" the elapsed time is reset to 0 even though the device reported a
                    // non-zero second; in every other branch of this else the stored elapsed time
                    // is the reported one.
                    if (aTransportState == "Eop")
                    {
                        iTrackElapsedTime = new Time(0);
                    }
                    iTrackPosition = 0.0f;
                }

                if (iEventTrackElapsedTime != null)
                {
                    iEventTrackElapsedTime();
                }
            }
        }

        /// <summary>
        /// Stores and announces every transport state value; only the initial value (sequence 0)
        /// counts toward subscription completion.
        /// </summary>
        public override void EventTransportState(String aValue, uint aSeq)
        {
            this.iTearDownMutex.WaitOne();
            bool tearDown = iTearDown;
            this.iTearDownMutex.ReleaseMutex();

            if (!tearDown)
            {
                iTransportState = aValue;

                if (iEventTransportState != null)
                {
                    iEventTransportState();
                }
                
                if (aSeq == 0)
                {
                    iReceivedEvents++;
                    this.CheckForSubscribedEvent();
                }
            }
        }

        /// <summary>
        /// Public status read used by CheckForSubscribedEvent: a failed request marks the device
        /// offline and is rethrown; invoke errors pass through without changing StatusOk.
        /// </summary>
        public void Status(out String aTransportState, out int aCurrentTrackIndex, out uint aCurrentTrackSeconds, out uint aCurrentTrackDuration, out uint aCurrentTrackBitDepth, out uint aCurrentTrackSampleRate)
        {
            try
            {
                iControl.Status(out aTransportState, out aCurrentTrackIndex, out aCurrentTrackSeconds, out aCurrentTrackDuration, out aCurrentTrackBitDepth, out aCurrentTrackSampleRate);
                StatusOk = true;
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.Status:\n" + e);
                StatusOk = false;
                throw e;
            }
        }

        /// <summary>
        /// Not gated on StatusOk and without any catch; failures propagate to the caller.
        /// </summary>
        public uint PlaylistTrackCount(uint aSequence)
        {
            uint lCount = 0;
            iControl.PlaylistTrackCount(aSequence, out lCount);
            StatusOk = true;
            return lCount;
        }

        /// <summary>
        /// Only request failures are caught here; an invoke error reaches the caller.
        /// </summary>
        public void PlaylistInsert(uint aSequence, uint aIndex, String aXml)
        {
            try
            {
                if (StatusOk)
                {
                    iControl.PlaylistInsert(aSequence, aIndex, aXml);
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.PlaylistInsert:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Same handling as PlaylistInsert: offline skips the call, request failures are logged and
        /// mark the device offline.
        /// </summary>
        public void PlaylistDelete(uint aSequence, uint aStartIndex, uint aCount)
        {
            try
            {
                if (StatusOk)
                {
                    iControl.PlaylistDelete(aSequence, aStartIndex, aCount);
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.PlaylistDelete:\n" + e);
                StatusOk = false;
            }
        }

        /// <summary>
        /// Returns an empty list if the request fails; if the reply cannot be parsed as XML,
        /// returns aCount placeholder tracks instead, so the caller still gets one entry per
        /// requested slot.
        /// </summary>
        public List<TrackUpnp> PlaylistRead(uint aSequence, uint aStartIndex, uint aCount)
        {

            List<TrackUpnp> lTracks = new List<TrackUpnp>();

            string lXml = "";
            try
            {
                if (StatusOk)
                {
                    iControl.PlaylistRead(aSequence, aStartIndex, aCount, out lXml);
                    StatusOk = true;
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ModelServiceMedia.PlaylistRead:\n" + e);
                StatusOk = false;
                return lTracks;
            }

            XmlDocument didl = new XmlDocument();
            try
            {
                didl.LoadXml(lXml);
            }
            catch (XmlException)
            {
                for (int i = 0; i < aCount; i++)
                {
                    lTracks.Add(new TrackUpnp(UpnpObjectFactory.CreateItemFromNull()));
                }
                return lTracks;
            }
            XmlNamespaceManager xmlNs = new XmlNamespaceManager(didl.NameTable);
            // The namespace manager has no namespaces added, so these paths match only unprefixed
            // PlaylistData, Track, Uri and MetaData elements.
            XmlNodeList tracks = didl.DocumentElement.SelectNodes("/PlaylistData/Track", xmlNs);


            foreach (XmlNode track in tracks)
            {
                XmlNodeList uri = track.SelectNodes("Uri", xmlNs);
                string lUri = "";
                // A missing or repeated Uri leaves the URI empty but does not drop the track.
                if (uri.Count == 1)
                {
                    lUri = uri[0].InnerText;
                }

                XmlNodeList metaData = track.SelectNodes("MetaData", xmlNs);
                // A track without exactly one MetaData element is skipped, so the list can hold
                // fewer than aCount tracks.
                if (metaData.Count == 1)
                {
                    List<UpnpObject> metaDataList = new List<UpnpObject>();
                    try
                    {
                        // A class error leaves the list empty, which falls through to building the
                        // item from the URI alone.
                        metaDataList = UpnpObjectFactory.Create(metaData[0].InnerText);
                    }
                    catch(UpnpClassError)
                    {
                    }

                    Item item;
                    if (metaDataList.Count > 0)
                    {
                        // If the first object is not an Item, the cast gives null and the track is
                        // skipped below.
                        item = metaDataList[0] as Item;
                    }
                    else
                    {
                        item = UpnpObjectFactory.CreateItemFromUri(lUri);
                    }

                    if (item != null)
                    {
                        lTracks.Add(new TrackUpnp(item));
                    }
                }
            }

            return lTracks;
        }

        /// <summary>
        /// The track index event is raised for every successfully parsed value, including the
        /// initial one; unparsable XML returns before anything is counted.
        /// </summary>
        public override void EventCurrentTrackIndex(String aValue, uint aSeq)
        {
            this.iTearDownMutex.WaitOne();
            bool tearDown = iTearDown;
            this.iTearDownMutex.ReleaseMutex();

            if (!tearDown)
            {
                try
                {
                    iMessageCurrentTrackIndex = new MessageCurrentTrackIndex(aValue);
                }
                catch (XmlException)
                {
                    return;
                }

                if (iEventCurrentTrackIndex != null)
                {
                    iEventCurrentTrackIndex();
                }

                if (aSeq == 0)
                {
                    iReceivedEvents++;
                    this.CheckForSubscribedEvent();
                }
            }
        }

        public override void EventPlaylistInsert(String aValue, uint aSeq)
        {
            this.iTearDownMutex.WaitOne();
            bool tearDown = iTearDown;
            this.iTearDownMutex.ReleaseMutex();

            if (!tearDown)
            {
                try
                {
                    iMessagePlaylistInsert = new MessagePlaylistInsert(aValue);
                }
                catch (XmlException)
                {
                    return;
                }

                // Initial playlist contents (sequence 0) are stored but not announced; listeners
                // hear only later changes.
                if (aSeq > 0)
                {
                    if (iEventPlaylistInsert != null)
                    {
                        iEventPlaylistInsert();
                    }
                }

                if (aSeq == 0)
                {
                    iReceivedEvents++;
                    this.CheckForSubscribedEvent();
                }
            }
        }

        /// <summary>
        /// Mirrors EventPlaylistInsert for deletions, including the early return on unparsable XML.
        /// </summary>
        public override void EventPlaylistDelete(String aValue, uint aSeq)
        {
            this.iTearDownMutex.WaitOne();
            bool tearDown = iTearDown;
            this.iTearDownMutex.ReleaseMutex();

            if (!tearDown)
            {

                try
                {
                    iMessagePlaylistDelete = new MessagePlaylistDelete(aValue);
                }
                catch (XmlException)
                {
                    return;
                }

                if (aSeq > 0)
                {
                    if (iEventPlaylistDelete != null)
                    {
                        iEventPlaylistDelete();
                    }
                }

                if (aSeq == 0)
                {
                    iReceivedEvents++;
                    this.CheckForSubscribedEvent();
                }
            }
        }

        /// <summary>
        /// Does nothing, so move events are neither stored nor counted toward the four initial
        /// events.
        /// </summary>
        public override void EventPlaylistMove(String aValue, uint aSeq)
        {
            // no meaningful useage of playlist move
        }

        /// <summary>
        /// Called after each counted initial event; it acts only when the fourth arrives, starting
        /// the poll timer, loading the current track times and announcing the subscription.
        /// </summary>
        private void CheckForSubscribedEvent()
        {
            if (this.IsSubscribed())
            {
                iUpdateTimer.Start();

                string transportState = "";
                int currentTrackIndex = -1;
                uint currentTrackSeconds = 0;
                uint currentTrackDuration = 0;
                uint currentTrackBitDepth = 0;
                uint currentTrackSampleRate = 0;
                try
                {
                    // Error 805 is tolerated and the default zero times are used; other invoke
                    // errors, and request failures rethrown by Status, leave this method before
                    // the subscribed event is raised.
                    Status(out transportState, out currentTrackIndex, out currentTrackSeconds, out currentTrackDuration, out currentTrackBitDepth, out currentTrackSampleRate);
                }
                catch (ControlRequest.InvokeError e)
                {
                    if (e.Error != 805)
                    {
                        throw e;
                    }
                }

                SetTrackTimes(currentTrackSeconds, currentTrackDuration, transportState);

                if (iEventSubscribed != null)
                {
                    iEventSubscribed(this);
                }
            }
        }

        /// <summary>
        /// Needs exactly four counted initial events and at least one subscriber; a fifth
        /// sequence-0 event would make this false again.
        /// </summary>
        private bool IsSubscribed()
        {
            return (iReceivedEvents == 4) && iSubscribers != 0;
        }

        /// <summary>
        /// Backing delegates for the public events above; their add and remove accessors forward to
        /// these, and the class raises them directly.
        /// </summary>
        private event DEventSender iEventSubscribed;
        private event DEventSender iEventUnSubscribed;
        private event DEvent iEventStatusOk;
        private event DEvent iEventTransportState;
        private event DEvent iEventCurrentTrackIndex;
        private event DEvent iEventPlaylistInsert;
        private event DEvent iEventPlaylistDelete;
        private event DEvent iEventPlaylistMove;
        private event DEvent iEventTrackElapsedTime;
    }
}
