// Stand-in for a Peldevio device's Media and Sdp services (the device is hardware): a playlist of
// Uri and MetaData pairs in PlaylistData form, played by the clock from each track's
// res@duration, and a disc drive.
using System.Collections.Generic;
using System.Xml;
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.Media
{
    public class ServiceMedia : Service
    {
        public ServiceMedia()
            : base("urn:peldevio-co-uk:serviceId:Media", "urn:peldevio-co-uk:service:Media", 1)
        {
            iClock = new TrackClock(new DTrackEnded(TrackEnded));
            Set("TransportState", iState);
            Set("CurrentTrackIndex", "<CurrentTrackIndex><Index>-1</Index></CurrentTrackIndex>");
            Set("PlaylistInsert", Range("PlaylistInsert", 0, 0));
            Set("PlaylistDelete", Range("PlaylistDelete", 0, 0));
            Set("PlaylistMove", "");
        }

        public void PlaylistSequence(out uint aSequence)
        {
            Invoke();
            aSequence = iSequence;
        }

        public void PlaylistTrackCount(uint aSequence, out uint aCount)
        {
            Invoke();
            aCount = (uint)iTracks.Count;
        }

        public void PlaylistInsert(uint aSequence, uint aIndex, string aXml)
        {
            Invoke();
            lock (this)
            {
                CheckIndex((int)aIndex, iTracks.Count + 1);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(aXml);
                List<KeyValuePair<string, string>> tracks = new List<KeyValuePair<string, string>>();
                foreach (XmlNode track in doc.SelectNodes("/PlaylistData/Track"))
                {
                    tracks.Add(new KeyValuePair<string, string>(track.SelectSingleNode("Uri").InnerText, track.SelectSingleNode("MetaData").InnerText));
                }
                if (tracks.Count > 0)
                {
                    iTracks.InsertRange((int)aIndex, tracks);
                    iSequence++;
                    Set("PlaylistInsert", Range("PlaylistInsert", aIndex, tracks.Count));
                    if (iCurrent >= aIndex)
                    {
                        SetCurrent(iCurrent + tracks.Count);
                    }
                }
            }
        }

        public void PlaylistDelete(uint aSequence, uint aStartIndex, uint aCount)
        {
            Invoke();
            lock (this)
            {
                if (aCount == 0)
                {
                    return;
                }
                CheckIndex((int)(aStartIndex + aCount) - 1, iTracks.Count);
                iTracks.RemoveRange((int)aStartIndex, (int)aCount);
                iSequence++;
                if (iCurrent >= aStartIndex + aCount)
                {
                    SetCurrent(iCurrent - (int)aCount);
                }
                else if (iCurrent >= aStartIndex)
                {
                    // The track after those deleted becomes current, stopped.
                    iClock.Stop();
                    SetState("Stopped");
                    if (aStartIndex < iTracks.Count)
                    {
                        Select((int)aStartIndex);
                    }
                    else
                    {
                        SetCurrent(-1);
                    }
                }
                Set("PlaylistDelete", Range("PlaylistDelete", aStartIndex, (int)aCount));
            }
        }

        public void PlaylistRead(uint aSequence, uint aStartIndex, uint aCount, out string aXml)
        {
            Invoke();
            lock (this)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement playlist = doc.CreateElement("PlaylistData");
                for (int i = (int)aStartIndex; i < iTracks.Count && i < aStartIndex + aCount; i++)
                {
                    XmlElement track = doc.CreateElement("Track");
                    track.AppendChild(doc.CreateElement("Uri")).InnerText = iTracks[i].Key;
                    track.AppendChild(doc.CreateElement("MetaData")).InnerText = iTracks[i].Value;
                    playlist.AppendChild(track);
                }
                doc.AppendChild(playlist);
                aXml = doc.OuterXml;
            }
        }

        public void Play()
        {
            Invoke();
            lock (this)
            {
                CheckIndex(0, iTracks.Count);
                if (iCurrent < 0 || iState == "Eop")
                {
                    Select(0);
                }
                iClock.Start();
                SetState("Playing");
            }
        }

        public void Pause()
        {
            Invoke();
            lock (this)
            {
                if (iState == "Playing")
                {
                    iClock.Pause();
                    SetState("Paused");
                }
            }
        }

        public void Stop()
        {
            Invoke();
            lock (this)
            {
                iClock.Stop();
                SetState("Stopped");
            }
        }

        public void SeekTracks(int aTrack, string aRelativity)
        {
            Invoke();
            lock (this)
            {
                int track = Target(aTrack, aRelativity, iCurrent);
                CheckIndex(track, iTracks.Count);
                Select(track);
                if (iState == "Eop")
                {
                    SetState("Stopped");
                }
            }
        }

        public void SeekSeconds(int aSeconds, string aRelativity)
        {
            Invoke();
            lock (this)
            {
                CheckIndex(iCurrent, iTracks.Count);
                iClock.Seek(Target(aSeconds, aRelativity, (int)iClock.Elapsed));
            }
        }

        public void Status(out string aTransportState, out int aCurrentTrackIndex, out uint aCurrentTrackSeconds, out uint aCurrentTrackDuration, out uint aCurrentTrackBitDepth, out uint aCurrentTrackSampleRate)
        {
            Invoke();
            lock (this)
            {
                string metadata = (iCurrent >= 0) ? iTracks[iCurrent].Value : "";
                aTransportState = iState;
                aCurrentTrackIndex = iCurrent;
                aCurrentTrackSeconds = (uint)iClock.Elapsed;
                aCurrentTrackDuration = (uint)iClock.Duration;
                uint.TryParse(TrackClock.ResAttribute(metadata, "bitsPerSample"), out aCurrentTrackBitDepth);
                uint.TryParse(TrackClock.ResAttribute(metadata, "sampleFrequency"), out aCurrentTrackSampleRate);
            }
        }

        /// <summary>
        /// At the end of a track the next one plays; past the last the state is "Eop".
        /// </summary>
        private void TrackEnded()
        {
            lock (this)
            {
                if (iClock.Ended)
                {
                    if (iCurrent + 1 < iTracks.Count)
                    {
                        Select(iCurrent + 1);
                    }
                    else
                    {
                        iClock.Stop();
                        SetState("Eop");
                    }
                }
            }
        }

        private void Select(int aIndex)
        {
            bool playing = iClock.Running;
            iClock.Load(TrackClock.MetadataDuration(iTracks[aIndex].Value));
            if (playing)
            {
                iClock.Start();
            }
            SetCurrent(aIndex);
        }

        private void SetCurrent(int aIndex)
        {
            iCurrent = aIndex;
            Set("CurrentTrackIndex", "<CurrentTrackIndex><Index>" + aIndex + "</Index></CurrentTrackIndex>");
        }

        private void SetState(string aState)
        {
            if (iState != aState)
            {
                iState = aState;
                Set("TransportState", aState);
            }
        }

        private static int Target(int aValue, string aRelativity, int aFrom)
        {
            if (aRelativity == "Absolute")
            {
                return (aValue);
            }
            if (aRelativity == "Relative")
            {
                return (aFrom + aValue);
            }
            throw new ControlRequest.InvokeError(402, "Relativity is Absolute or Relative");
        }

        private static void CheckIndex(int aIndex, int aCount)
        {
            if (aIndex < 0 || aIndex >= aCount)
            {
                throw new ControlRequest.InvokeError(806, "Track index out of range");
            }
        }

        private static string Range(string aName, uint aIndex, int aCount)
        {
            return ("<" + aName + "><Index>" + aIndex + "</Index><Count>" + aCount + "</Count></" + aName + ">");
        }

        private TrackClock iClock;
        private List<KeyValuePair<string, string>> iTracks = new List<KeyValuePair<string, string>>();
        private uint iSequence;
        private int iCurrent = -1;
        private string iState = "Stopped";
    }

    public class ServiceMediaControl
    {
        /// <summary>
        /// This stub ignores aTimeoutMs and calls the in-process ServiceMedia directly on the
        /// caller's thread, so an action cannot time out. A real control proxy instead sends each
        /// action to the device over the network and waits for its answer.
        /// </summary>
        public ServiceMediaControl(Service aService, int aTimeoutMs)
        {
            iService = (ServiceMedia)aService;
        }

        public void PlaylistSequence(out uint aSequence)
        {
            iService.PlaylistSequence(out aSequence);
        }

        public void PlaylistTrackCount(uint aSequence, out uint aCount)
        {
            iService.PlaylistTrackCount(aSequence, out aCount);
        }

        public void PlaylistInsert(uint aSequence, uint aIndex, string aXml)
        {
            iService.PlaylistInsert(aSequence, aIndex, aXml);
        }

        public void PlaylistDelete(uint aSequence, uint aStartIndex, uint aCount)
        {
            iService.PlaylistDelete(aSequence, aStartIndex, aCount);
        }

        public void PlaylistRead(uint aSequence, uint aStartIndex, uint aCount, out string aXml)
        {
            iService.PlaylistRead(aSequence, aStartIndex, aCount, out aXml);
        }

        public void Play()
        {
            iService.Play();
        }

        public void Pause()
        {
            iService.Pause();
        }

        public void Stop()
        {
            iService.Stop();
        }

        public void SeekTracks(int aTrack, string aRelativity)
        {
            iService.SeekTracks(aTrack, aRelativity);
        }

        public void SeekSeconds(int aSeconds, string aRelativity)
        {
            iService.SeekSeconds(aSeconds, aRelativity);
        }

        public void Status(out string aTransportState, out int aCurrentTrackIndex, out uint aCurrentTrackSeconds, out uint aCurrentTrackDuration, out uint aCurrentTrackBitDepth, out uint aCurrentTrackSampleRate)
        {
            iService.Status(out aTransportState, out aCurrentTrackIndex, out aCurrentTrackSeconds, out aCurrentTrackDuration, out aCurrentTrackBitDepth, out aCurrentTrackSampleRate);
        }

        private ServiceMedia iService;
    }

    public abstract class ServiceMediaEventHandler
    {
        public abstract void EventTransportState(string aValue, uint aSeq);
        public abstract void EventCurrentTrackIndex(string aValue, uint aSeq);
        public abstract void EventPlaylistInsert(string aValue, uint aSeq);
        public abstract void EventPlaylistDelete(string aValue, uint aSeq);
        public abstract void EventPlaylistMove(string aValue, uint aSeq);
    }

    /// <summary>
    /// The disc drive: loading a disc events its type, then its track count.
    /// </summary>
    public class ServiceSdp : Service
    {
        public ServiceSdp()
            : base("urn:peldevio-co-uk:serviceId:Sdp", "urn:peldevio-co-uk:service:Sdp", 1)
        {
            LoadDisc("None", 0);
        }

        /// <summary>
        /// A disc of type "CD" or "DVD" with that many tracks, or "None" with none.
        /// </summary>
        public void LoadDisc(string aDiscType, uint aTotalTracks)
        {
            lock (this)
            {
                iTotalTracks = aTotalTracks;
                Set("DiscType", aDiscType);
                Set("TotalTracks", aTotalTracks);
                Set("Track", aTotalTracks > 0 ? 0 : -1);
            }
        }

        public void SetTrack(int aTrack)
        {
            Invoke();
            lock (this)
            {
                if (aTrack < 0 || aTrack >= iTotalTracks)
                {
                    throw new ControlRequest.InvokeError(800, "No track " + aTrack + " on the disc");
                }
                Set("Track", aTrack);
            }
        }

        private uint iTotalTracks;
    }

    public class ServiceSdpControl
    {
        /// <summary>
        /// As with ServiceMediaControl, aTimeoutMs is ignored here and SetTrack runs at once on the
        /// in-process ServiceSdp, with no network round trip.
        /// </summary>
        public ServiceSdpControl(Service aService, int aTimeoutMs)
        {
            iService = (ServiceSdp)aService;
        }

        public void SetTrack(int aTrack)
        {
            iService.SetTrack(aTrack);
        }

        private ServiceSdp iService;
    }

    public abstract class ServiceSdpEventHandler
    {
        public abstract void EventDiscType(string aValue, uint aSeq);
        public abstract void EventTotalTracks(uint aValue, uint aSeq);
        public abstract void EventTrack(int aValue, uint aSeq);
    }
}
