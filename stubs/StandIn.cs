// Makes stand-in devices for the in-process UPnP network: a media server, a UPnP renderer and a
// Peldevio device. Each is a plain stand-in for hardware.
using System.IO;
using Peldevio.Common;
using Peldevio.Media;
using Peldevio.Upnp.Control.Av;
using Peldevio.UpnpAv.ControlPoint;

namespace Peldevio.Control.Upnp.ControlPoint
{
    public static class StandIn
    {
        /// <summary>
        /// A media server whose content is the DIDL-Lite file named.
        /// </summary>
        public static Device MediaServer(string aFriendlyName, string aDidlLiteFile)
        {
            return (new Device(aFriendlyName, new ServiceContentDirectory(File.ReadAllText(aDidlLiteFile))));
        }

        /// <summary>
        /// A UPnP renderer that plays the formats of aSinkProtocolInfo.
        /// </summary>
        public static Device Renderer(string aFriendlyName, string aSinkProtocolInfo)
        {
            return (new Device(aFriendlyName, new ServiceAVTransport(), new ServiceConnectionManager("", aSinkProtocolInfo)));
        }

        /// <summary>
        /// A Peldevio device named "Room:Name", with a playlist source and a disc source.
        /// </summary>
        public static Device PeldevioDevice(string aFriendlyName)
        {
            int colon = aFriendlyName.IndexOf(':');
            string room = colon < 0 ? aFriendlyName : aFriendlyName.Substring(0, colon);
            string name = aFriendlyName.Substring(colon + 1);
            ServiceProduct product = new ServiceProduct(room, name, "Stand-in", "Media", new string[] { "Playlist", "Disc" });
            return (new Device(aFriendlyName, product, new ServiceMedia(), new ServiceSdp()));
        }
    }
}
