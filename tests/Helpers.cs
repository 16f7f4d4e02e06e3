using System;
using System.IO;
using System.Threading;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Gui.Scenegraph;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public delegate bool DCondition();

    /// <summary>
    /// A view of a list: it counts the times it is told to read again.
    /// </summary>
    internal class View : IList
    {
        public void Refresh()
        {
            Refreshes++;
        }

        public volatile int Refreshes;
    }

    internal static class Helpers
    {
        public const string kProtocolInfo = "http-get:*:audio/x-flac:*,http-get:*:audio/mpeg:*";

        /// <summary>
        /// A DIDL-Lite document holding aObjects, each an item or container element.
        /// </summary>
        public static string Didl(string aObjects)
        {
            return "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" " +
                "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">" + aObjects + "</DIDL-Lite>";
        }

        public static string Container(string aId, string aParentId, string aTitle)
        {
            return "<container id=\"" + aId + "\" parentID=\"" + aParentId + "\"><dc:title>" + aTitle +
                "</dc:title><upnp:class>object.container.storageFolder</upnp:class></container>";
        }

        public static string Track(string aId, string aParentId, string aTitle, string aMimeType, string aDuration)
        {
            return "<item id=\"" + aId + "\" parentID=\"" + aParentId + "\"><dc:title>" + aTitle + "</dc:title>" +
                "<upnp:class>object.item.audioItem.musicTrack</upnp:class><res protocolInfo=\"http-get:*:" + aMimeType +
                ":*\" duration=\"" + aDuration + "\">http://server/" + aId + "</res></item>";
        }

        /// <summary>
        /// Root: folders "Albums" (a1, a2) and "- ALL -" (x1), a track in mp3 and one in wav.
        /// Albums: folder "Blue" (b1, b2). The tracks last one second.
        /// </summary>
        public static string Library()
        {
            return Didl(Container("10", "0", "Albums") + Container("20", "0", "- ALL -") +
                Track("r1", "0", "Root mp3", "audio/mpeg", "0:00:01") + Track("r2", "0", "Root wav", "audio/x-ms-wma", "0:00:01") +
                Container("11", "10", "Blue") + Track("a1", "10", "Album one", "audio/x-flac", "0:00:01") +
                Track("a2", "10", "Album two", "audio/x-flac", "0:00:01") + Track("b1", "11", "Blue one", "audio/mpeg", "0:00:01") +
                Track("b2", "11", "Blue two", "audio/mpeg", "0:00:01") + Track("x1", "20", "All one", "audio/mpeg", "0:00:01"));
        }

        public static Device MediaServer(string aFriendlyName, string aDidlLite)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, aDidlLite);
            return StandIn.MediaServer(aFriendlyName, file);
        }

        /// <summary>
        /// Waits, at most ten seconds, for what events from another thread bring about.
        /// </summary>
        public static void WaitFor(DCondition aCondition)
        {
            for (int i = 0; i < 200 && !aCondition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(aCondition());
        }
    }
}
