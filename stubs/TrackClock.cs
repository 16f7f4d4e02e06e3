// Part of the stand-in devices: the clock that plays a track of known length, and the reading of
// the times and res attributes that the devices are given in DIDL-Lite metadata.
using System;
using System.Threading;
using System.Xml;

namespace Peldevio.Control.Upnp.ControlPoint
{
    internal delegate void DTrackEnded();

    internal sealed class TrackClock
    {
        public TrackClock(DTrackEnded aEnded)
        {
            iEnded = aEnded;
            iTimer = new System.Threading.Timer(new TimerCallback(TimerElapsed), null, Timeout.Infinite, Timeout.Infinite);
        }

        public double Duration
        {
            get { return iDuration; }
        }

        public bool Running
        {
            get { return iRunning; }
        }

        public double Elapsed
        {
            get { return iRunning ? iElapsed + (DateTime.Now - iStarted).TotalSeconds : iElapsed; }
        }

        /// <summary>
        /// True once a running track has reached its end.
        /// </summary>
        public bool Ended
        {
            get { return iRunning && iDuration > 0 && Elapsed >= iDuration - 0.05; }
        }

        public void Load(double aDuration)
        {
            Stop();
            iDuration = aDuration;
        }

        public void Start()
        {
            if (!iRunning)
            {
                iStarted = DateTime.Now;
                iRunning = true;
                if (iDuration > 0)
                {
                    iTimer.Change((long)(Math.Max(0, iDuration - iElapsed) * 1000), Timeout.Infinite);
                }
            }
        }

        public void Pause()
        {
            iElapsed = Elapsed;
            iRunning = false;
            iTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Stop()
        {
            Pause();
            iElapsed = 0;
        }

        public void Seek(double aSeconds)
        {
            bool running = iRunning;
            Pause();
            iElapsed = aSeconds;
            if (running)
            {
                Start();
            }
        }

        /// <summary>
        /// Seconds in UPnP's "H+:MM:SS[.F+]" form; other text throws FormatException.
        /// </summary>
        public static double Seconds(string aTime)
        {
            string[] parts = aTime.Split(':');
            if (parts.Length != 3)
            {
                throw new FormatException("Not a UPnP time: " + aTime);
            }
            return (uint.Parse(parts[0]) * 3600 + uint.Parse(parts[1]) * 60 + double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture));
        }

        public static string Format(double aSeconds)
        {
            int seconds = (int)aSeconds;
            return (string.Format("{0}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60));
        }

        /// <summary>
        /// An attribute of the first res element of DIDL-Lite metadata, or "" when there is none.
        /// </summary>
        public static string ResAttribute(string aMetadata, string aName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(aMetadata);
                XmlNodeList res = doc.GetElementsByTagName("res", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
                return (res.Count > 0 ? ((XmlElement)res[0]).GetAttribute(aName) : "");
            }
            catch (XmlException)
            {
                return ("");
            }
        }

        /// <summary>
        /// The res@duration of DIDL-Lite metadata in seconds, 0 when it has none.
        /// </summary>
        public static double MetadataDuration(string aMetadata)
        {
            string duration = ResAttribute(aMetadata, "duration");
            return (duration == "" ? 0 : Seconds(duration));
        }

        private void TimerElapsed(object aState)
        {
            iEnded();
        }

        private DTrackEnded iEnded;
        private System.Threading.Timer iTimer;
        private double iDuration;
        private double iElapsed;
        private DateTime iStarted;
        private bool iRunning;
    }
}
