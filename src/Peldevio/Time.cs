/*
 * Parses UPnP durations of hours, two-digit minutes and two-digit seconds with an optional
 * fraction, and keeps a whole-second total that ToString writes back without the fraction.
 */
using System;
using System.Text.RegularExpressions;

namespace Peldevio
{
    /// <summary>
    /// A duration in whole seconds, read from UPnP's "H+:MM:SS[.F+]" form and written as "H:MM:SS".
    /// </summary>
    public class Time
    {
        public Time(int aSeconds)
        {
            iSecondsTotal = aSeconds;
        }

        public Time(string aTime)
        {
            Match match = kUpnpTime.Match(aTime);
            if (!match.Success)
            {
                throw new FormatException("Not a UPnP time: " + aTime);
            }
            // "1:02:03.5" gives 3600 + 120 + 3 = 3723, dropping the fraction; an hours field too
            // long for int makes int.Parse throw.
            iSecondsTotal = int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60 + int.Parse(match.Groups[3].Value);
        }

        public int SecondsTotal
        {
            get { return iSecondsTotal; }
        }

        public override string ToString()
        {
            // 3723 seconds is written as "1:02:03", with hours unpadded.
            return string.Format("{0}:{1:00}:{2:00}", iSecondsTotal / 3600, (iSecondsTotal / 60) % 60, iSecondsTotal % 60);
        }

        private static readonly Regex kUpnpTime = new Regex(@"^(\d+):([0-5]\d):([0-5]\d)(\.\d+)?$");

        private int iSecondsTotal;
    }
}
