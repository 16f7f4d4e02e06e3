// Stand-in for a UPnP renderer's AVTransport and ConnectionManager services (the device is
// hardware): one instance, 0, playing one URI by the clock, its state evented as LastChange.
using System;
using System.Xml;
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.UpnpAv.ControlPoint
{
    public class ServiceAVTransport : Service
    {
        public ServiceAVTransport()
            : base("urn:upnp-org:serviceId:AVTransport", "urn:schemas-upnp-org:service:AVTransport", 1)
        {
            iClock = new TrackClock(new DTrackEnded(TrackEnded));
            Publish();
        }

        public void SetAVTransportURI(uint aInstanceId, string aUri, string aMetadata)
        {
            lock (this)
            {
                Check(aInstanceId);
                iUri = aUri;
                iMetadata = aMetadata;
                iClock.Load(TrackClock.MetadataDuration(aMetadata));
                iState = "STOPPED";
                Publish();
            }
        }

        /// <summary>
        /// The speed argument is ignored and the clock always runs at normal speed, whereas an
        /// AVTransport renderer answers a speed it does not support with error 717.
        /// </summary>
        public void Play(uint aInstanceId, string aSpeed)
        {
            Transport(aInstanceId, "PLAYING");
        }

        public void Pause(uint aInstanceId)
        {
            Transport(aInstanceId, "PAUSED_PLAYBACK");
        }

        public void Stop(uint aInstanceId)
        {
            Transport(aInstanceId, "STOPPED");
        }

        public void Seek(uint aInstanceId, string aUnit, string aTarget)
        {
            lock (this)
            {
                CheckTrack(aInstanceId);
                // Only the two time units are accepted here, so a seek by track number, which the
                // AVTransport standard also defines, fails with error 710.
                if (aUnit != "REL_TIME" && aUnit != "ABS_TIME")
                {
                    throw new ControlRequest.InvokeError(710, "Seek mode not supported");
                }
                iClock.Seek(TrackClock.Seconds(aTarget));
            }
        }

        /// <summary>
        /// A single URI has no next or previous track.
        /// </summary>
        public void Next(uint aInstanceId)
        {
            CheckTrack(aInstanceId);
            throw new ControlRequest.InvokeError(701, "Transition not available");
        }

        public void Previous(uint aInstanceId)
        {
            Next(aInstanceId);
        }

        public void GetPositionInfo(uint aInstanceId, out uint aTrack, out string aTrackDuration, out string aTrackMetaData, out string aTrackUri, out string aRelTime, out string aAbsTime, out int aRelCount, out uint aAbsCount)
        {
            lock (this)
            {
                Check(aInstanceId);
                bool track = (iUri != "");
                double elapsed = iClock.Elapsed;
                aTrack = track ? 1u : 0u;
                aTrackDuration = track ? TrackClock.Format(iClock.Duration) : "";
                aTrackMetaData = iMetadata;
                aTrackUri = iUri;
                aRelTime = track ? TrackClock.Format(elapsed) : "";
                aAbsTime = aRelTime;
                aRelCount = (int)elapsed;
                aAbsCount = (uint)elapsed;
            }
        }

        private void Transport(uint aInstanceId, string aState)
        {
            lock (this)
            {
                CheckTrack(aInstanceId);
                if (aState == "PLAYING")
                {
                    iClock.Start();
                }
                else if (aState == "STOPPED")
                {
                    iClock.Stop();
                }
                else
                {
                    iClock.Pause();
                }
                iState = aState;
                Publish();
            }
        }

        private void TrackEnded()
        {
            lock (this)
            {
                if (iClock.Ended)
                {
                    iClock.Stop();
                    iState = "STOPPED";
                    Publish();
                }
            }
        }

        private void Check(uint aInstanceId)
        {
            Invoke();
            if (aInstanceId != 0)
            {
                throw new ControlRequest.InvokeError(718, "Invalid InstanceID");
            }
        }

        private void CheckTrack(uint aInstanceId)
        {
            Check(aInstanceId);
            if (iUri == "")
            {
                throw new ControlRequest.InvokeError(701, "No URI set");
            }
        }

        /// <summary>
        /// Each event carries the same three variables of instance 0 whether or not they changed,
        /// whereas the standard's LastChange holds only the variables that changed and can name
        /// more of them.
        /// </summary>
        private void Publish()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement instance = doc.CreateElement("InstanceID", kNsAvt);
            instance.SetAttribute("val", "0");
            string[] values = { "TransportState", iState, "CurrentTrackURI", iUri, "CurrentTrackMetaData", iMetadata };
            for (int i = 0; i < values.Length; i += 2)
            {
                XmlElement variable = doc.CreateElement(values[i], kNsAvt);
                variable.SetAttribute("val", values[i + 1]);
                instance.AppendChild(variable);
            }
            doc.AppendChild(doc.CreateElement("Event", kNsAvt)).AppendChild(instance);
            Set("LastChange", doc.OuterXml);
        }

        private const string kNsAvt = "urn:schemas-upnp-org:metadata-1-0/AVT/";

        private TrackClock iClock;
        private string iUri = "";
        private string iMetadata = "";
        private string iState = "NO_MEDIA_PRESENT";
    }

    public class ServiceAVTransportControl
    {
        public ServiceAVTransportControl(Service aService, int aTimeoutMs)
        {
            iService = (ServiceAVTransport)aService;
        }

        public void SetAVTransportURI(uint aInstanceId, string aUri, string aMetadata)
        {
            iService.SetAVTransportURI(aInstanceId, aUri, aMetadata);
        }

        public void Play(uint aInstanceId, string aSpeed)
        {
            iService.Play(aInstanceId, aSpeed);
        }

        public void Pause(uint aInstanceId)
        {
            iService.Pause(aInstanceId);
        }

        public void Stop(uint aInstanceId)
        {
            iService.Stop(aInstanceId);
        }

        public void Seek(uint aInstanceId, string aUnit, string aTarget)
        {
            iService.Seek(aInstanceId, aUnit, aTarget);
        }

        public void Next(uint aInstanceId)
        {
            iService.Next(aInstanceId);
        }

        public void Previous(uint aInstanceId)
        {
            iService.Previous(aInstanceId);
        }

        public void GetPositionInfo(uint aInstanceId, out uint aTrack, out string aTrackDuration, out string aTrackMetaData, out string aTrackUri, out string aRelTime, out string aAbsTime, out int aRelCount, out uint aAbsCount)
        {
            iService.GetPositionInfo(aInstanceId, out aTrack, out aTrackDuration, out aTrackMetaData, out aTrackUri, out aRelTime, out aAbsTime, out aRelCount, out aAbsCount);
        }

        private ServiceAVTransport iService;
    }

    public abstract class ServiceAVTransportEventHandler
    {
        public abstract void EventLastChange(string aValue, uint aSeq);
        public abstract void EventDRMState(string aValue, uint aSeq);
    }

    /// <summary>
    /// The renderer's formats, given when the device is made.
    /// </summary>
    public class ServiceConnectionManager : Service
    {
        /// <summary>
        /// This stub offers no actions, so the formats reach a control point only as evented
        /// values, whereas the ConnectionManager standard requires a GetProtocolInfo action that
        /// returns them.
        /// </summary>
        public ServiceConnectionManager(string aSourceProtocolInfo, string aSinkProtocolInfo)
            : base("urn:upnp-org:serviceId:ConnectionManager", "urn:schemas-upnp-org:service:ConnectionManager", 1)
        {
            Set("SourceProtocolInfo", aSourceProtocolInfo);
            Set("SinkProtocolInfo", aSinkProtocolInfo);
            Set("CurrentConnectionIDs", "0");
        }
    }

    public abstract class ServiceConnectionManagerEventHandler
    {
        public abstract void EventSourceProtocolInfo(string aValue, uint aSeq);
        public abstract void EventSinkProtocolInfo(string aValue, uint aSeq);
        public abstract void EventCurrentConnectionIDs(string aValue, uint aSeq);
    }
}
