/*
 * Runs a console walk-through of the library. It puts two devices from StandIn on a control point
 * and lets ModelLibrary find the media server. It then browses one folder down and back up,
 * gathers playable items and plays them on the "Lounge:DS" device. Each step that waits on device
 * events polls through WaitFor, which gives up with TimeoutException after about five seconds.
 * Models are disposed in reverse order of creation before Main returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Topology;

namespace Example
{
    /// <summary>
    /// Finds a stand-in media server, browses it, and plays what it holds on a stand-in Peldevio
    /// device. The content file is the first argument, else library.xml beside the program.
    /// </summary>
    internal static class Program
    {
        private delegate bool DCondition();

        private static int Main(string[] aArgs)
        {
            // With no argument the content file is library.xml in the program's base directory,
            // not the working directory.
            string content = aArgs.Length > 0 ? aArgs[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library.xml");
            ControlPoint controlPoint = new ControlPoint();
            controlPoint.Add(StandIn.MediaServer("Stand-in Media Server", content));
            Device lounge = StandIn.PeldevioDevice("Lounge:DS");
            controlPoint.Add(lounge);

            ModelLibrary library = new ModelLibrary(controlPoint);
            // The handler is attached before Discover so that announcements raised during
            // discovery reach the library.
            controlPoint.EventDeviceAnnounced += new DDeviceAnnounced(library.AddMediaServer);
            library.Discover();
            // The wait ends as soon as the library's list holds one server.
            WaitFor(delegate { return library.ListEntryProvider.Count > 0; });
            for (uint i = 0; i < library.ListEntryProvider.Count; i++)
            {
                Console.WriteLine("Media server found: " + ((ModelMediaServer)library.ListEntryProvider.Entry(i)).Name);
            }

            ModelMediaServer server = (ModelMediaServer)library.ListEntryProvider.Entry(0);
            bool subscribed = false;
            // The handler is attached before Select so that a subscription event raised at once is
            // not missed.
            server.EEventSubscribed += delegate { subscribed = true; };
            server.Select();
            WaitFor(delegate { return subscribed; });
            PrintFolder(server);
            // Row 0 of the root is opened, and 0 is kept as the row index to go back to.
            server.DownDirectory(0, (ListableUpnpObject)server.ListEntryProviderL2.Entry(0));
            PrintFolder(server);
            server.UpDirectory();
            Console.WriteLine("Back up in: " + server.DirInfo.Name);

            ModelServiceMedia media = new ModelServiceMedia(controlPoint, lounge);
            ModelPlaylistMedia playlist = new ModelPlaylistMedia(media);
            // A root container with id "0" is parsed from DIDL-Lite, so RetrieveItems browses from
            // the top of the directory.
            UpnpObject root = UpnpObjectFactory.Create("<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">" +
                "<container id=\"0\"><upnp:class>object.container</upnp:class></container></DIDL-Lite>")[0];
            // At most 100 items are collected, keeping only those with a resource whose format
            // appears in the device's ProtocolInfo.
            List<Item> items = server.RetrieveItems(root, 100, media.ProtocolInfo);
            Console.WriteLine("Playable items: " + items.Count);

            // Reset, because the server's subscription already set it to true.
            subscribed = false;
            playlist.EEventSubscribed += delegate { subscribed = true; };
            media.Subscribe();
            WaitFor(delegate { return subscribed; });
            playlist.Insert(0, items);
            // The new tracks only show in TrackCount once the device events them, so the count is
            // polled.
            WaitFor(delegate { return playlist.TrackCount == items.Count; });
            Console.WriteLine("Playlist tracks: " + playlist.TrackCount);
            playlist.CurrentTrackIndex = 0;
            WaitFor(delegate { return playlist.CurrentTrackIndex == 0; });
            media.Play();
            // A fixed pause, since no condition is checked for playback starting.
            Thread.Sleep(1500);
            Console.WriteLine("Transport state: " + media.TransportState);
            Console.WriteLine("Elapsed: " + media.TrackElapsedTime);
            Console.WriteLine("Playing: " + playlist.CurrentTrackMetadata.Title);

            playlist.Dispose();
            media.Dispose();
            library.Dispose();
            return 0;
        }

        private static void PrintFolder(ModelMediaServer aServer)
        {
            Console.WriteLine("Folder: " + aServer.DirInfo.Name);
            for (uint i = 0; i < aServer.ListEntryProviderL2.Count; i++)
            {
                UpnpObject row = ((ListableUpnpObject)aServer.ListEntryProviderL2.Entry(i)).Object;
                Console.WriteLine("  " + row.Title + (row is Container ? "/" : ""));
            }
        }

        /// <summary>
        /// Waits, at most five seconds, for what the devices' events bring about.
        /// </summary>
        private static void WaitFor(DCondition aCondition)
        {
            // Polls up to 100 times at 50 ms apart, about five seconds in all.
            for (int i = 0; i < 100 && !aCondition(); i++)
            {
                Thread.Sleep(50);
            }
            // Checked once more, because the loop also ends when the attempts run out.
            if (!aCondition())
            {
                throw new TimeoutException("The stand-in devices did not answer");
            }
        }
    }
}
