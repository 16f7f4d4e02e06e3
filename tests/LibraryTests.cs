/*
 * Tests the media library and media server models against server devices whose content is the
 * DIDL-Lite library from Helpers, written to a temporary file and passed to StandIn.MediaServer.
 * The first test feeds announced devices into the library and checks its sorted server list. The
 * others drive one server model through browsing, failures and recovery, and the collection of
 * playable items. Results that come through events are polled with Helpers.WaitFor, so each check
 * after a wait assumes the condition came true within ten seconds, that is 200 polls of 50 ms.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Gui.Scenegraph;
using Peldevio.Topology;
using Peldevio.Upnp.Control.Av;
using Xunit;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public class LibraryTests
    {
        /// <summary>
        /// The cast throws InvalidCastException, and so fails the test, if a row is not a
        /// ListableUpnpObject.
        /// </summary>
        private static string Title(IListable aListable)
        {
            return ((ListableUpnpObject)aListable).Object.Title;
        }

        /// <summary>
        /// Rows of the library's server list are ModelMediaServer instances, so this cast holds for
        /// them.
        /// </summary>
        private static string Name(IListable aListable)
        {
            return ((ModelMediaServer)aListable).Name;
        }

        [Fact]
        public void TheLibraryKeepsTheServersFoundSortedByNameAndSkipsOtherDevices()
        {
            ControlPoint controlPoint = new ControlPoint();
            ModelLibrary library = new ModelLibrary(controlPoint);
            // The test relies on Discover announcing the devices held by the control point through
            // this event; without the handler the waits below time out.
            controlPoint.EventDeviceAnnounced += new DDeviceAnnounced(library.AddMediaServer);
            List<string> added = new List<string>();
            List<string> deleted = new List<string>();
            // The added list is locked because discovery adds servers while the test polls the
            // count. Deleted needs no lock, since RemoveMediaServer is called on this thread and
            // deleted is read right after it.
            library.EEventMediaServerAdded += delegate (ModelMediaServer aServer) { lock (added) { added.Add(aServer.Name); } };
            library.EEventMediaServerDeleted += delegate (ModelMediaServer aServer) { deleted.Add(aServer.Name); };
            // Bedroom is kept so that the same Device can be passed to RemoveMediaServer later.
            // The devices are added as Kitchen, renderer, Bedroom, Attic, so the sorted order
            // differs from the order of adding.
            Device bedroom = Helpers.MediaServer("Bedroom", Helpers.Library());
            controlPoint.Add(Helpers.MediaServer("Kitchen", Helpers.Library()));
            Device renderer = StandIn.Renderer("Renderer", Helpers.kProtocolInfo);
            controlPoint.Add(renderer);
            controlPoint.Add(bedroom);
            controlPoint.Add(Helpers.MediaServer("Attic", Helpers.Library()));

            library.Discover();
            // The wait is for three, not four, because the renderer must not raise
            // EEventMediaServerAdded.
            Helpers.WaitFor(delegate { lock (added) { return added.Count == 3; } });
            IListEntryProvider servers = library.ListEntryProvider;
            Assert.Equal(3u, servers.Count);
            // Attic, Bedroom, Kitchen is sorted by name, although Kitchen was added first.
            Assert.Equal(new string[] { "Attic", "Bedroom", "Kitchen" }, new string[] { Name(servers.Entry(0)), Name(servers.Entry(1)), Name(servers.Entry(2)) });

            // Removal raises the deleted event before returning and closes the gap: Attic stays at
            // 0 and Kitchen moves from index 2 to 1.
            library.RemoveMediaServer(bedroom);
            Assert.Equal(new string[] { "Bedroom" }, deleted.ToArray());
            Assert.Equal(new string[] { "Attic", "Kitchen" }, new string[] { Name(servers.Entry(0)), Name(servers.Entry(1)) });
            // The renderer was skipped, so its removal changes nothing.
            library.RemoveMediaServer(renderer);
            Assert.Equal(2u, servers.Count);

            // A listener that throws leaves the library free for the next server found.
            DMediaServerEvent fails = delegate { throw new System.InvalidOperationException(); };
            library.EEventMediaServerAdded += fails;
            // Cellar is passed straight to AddMediaServer, so the exception reaches this thread.
            // Multicast listeners run in the order they were added, so the first listener has
            // already recorded Cellar and added holds 4.
            Assert.Throws<System.InvalidOperationException>(delegate { library.AddMediaServer(Helpers.MediaServer("Cellar", Helpers.Library())); });
            library.EEventMediaServerAdded -= fails;
            controlPoint.Add(Helpers.MediaServer("Garage", Helpers.Library()));
            // Garage is the fifth name, so the wait for 5 shows the library still takes new
            // servers after a listener threw.
            library.Discover();
            Helpers.WaitFor(delegate { lock (added) { return added.Count == 5; } });
            library.Dispose();
        }

        [Fact]
        public void BrowsingGoesDownAndUpAndFollowsUpdatesOfTheFolderShown()
        {
            ControlPoint controlPoint = new ControlPoint();
            Device device = Helpers.MediaServer("Server", Helpers.Library());
            // The server model is built without a library, for a device whose root holds two
            // folders and two tracks.
            ModelMediaServer server = new ModelMediaServer(controlPoint, device);
            bool subscribed = false;
            int directories = 0;
            int updates = 0;
            server.EEventSubscribed += delegate { subscribed = true; };
            server.EEventDirectory += delegate { directories++; };
            server.EEventContainerUpdateIDs += delegate { updates++; };

            // Select subscribes without blocking, so DirInfo is read only after EEventSubscribed
            // has fired.
            server.Select();
            Helpers.WaitFor(delegate { return subscribed; });
            Assert.Equal("Server", server.DirInfo.Name);
            // Id 0 is the root, the parentID given to the root objects in Helpers.Library.
            Assert.Equal("0", server.DirInfo.Id);
            IListEntryProvider rows = server.ListEntryProvider;
            View view = new View();
            // Rows are filled lazily: right after SetList the count of 4 is known but entry 0 has
            // an empty title, and the real titles appear only after the view is told to refresh.
            rows.SetList(view);
            Assert.Equal(4u, rows.Count);
            Assert.Equal("", Title(rows.Entry(0)));
            Helpers.WaitFor(delegate { return view.Refreshes > 0; });
            Assert.Equal(new string[] { "Albums", "- ALL -", "Root mp3", "Root wav" }, new string[] { Title(rows.Entry(0)), Title(rows.Entry(1)), Title(rows.Entry(2)), Title(rows.Entry(3)) });

            // Going down into entry 0, Albums with id 10, raises EEventDirectory once and fills
            // ListEntryProviderL2 before returning, so its rows are asserted without a wait.
            server.DownDirectory(0, (ListableUpnpObject)rows.Entry(0));
            Assert.Equal(1, directories);
            Assert.Equal("Albums", server.DirInfo.Name);
            Assert.Equal("10", server.DirInfo.Id);
            IListEntryProvider albums = server.ListEntryProviderL2;
            // Folder 10 holds Blue and tracks a1 and a2, listed in document order.
            Assert.Equal(new string[] { "Blue", "Album one", "Album two" }, new string[] { Title(albums.Entry(0)), Title(albums.Entry(1)), Title(albums.Entry(2)) });

            // The server finds new media in the root, then in the folder shown: only the second is
            // followed, and the folder is read again.
            ServiceContentDirectory content = (ServiceContentDirectory)device.FindServiceById("urn:upnp-org:serviceId:ContentDirectory");
            content.Add(Helpers.Didl(Helpers.Track("r3", "0", "Root three", "audio/mpeg", "0:00:01")));
            content.Add(Helpers.Didl(Helpers.Track("a3", "10", "Album three", "audio/mpeg", "0:00:01")));
            // Of the two additions, only the one in folder 10 raises EEventContainerUpdateIDs, so
            // updates stays 1. The folder read again then has 4 rows, with Album three last at
            // index 3.
            Helpers.WaitFor(delegate { return updates > 0; });
            Assert.Equal(1, updates);
            Assert.Equal("Album three", Title(server.ListEntryProviderL2.Entry(3)));
            Assert.Equal(4u, server.ListEntryProviderL2.Count);

            // Going up raises EEventDirectory a second time and returns to index 0 of the root.
            // ListEntryProviderL2 now shows the root, where Root three follows the four earlier
            // rows at index 4.
            server.UpDirectory();
            Assert.Equal(2, directories);
            Assert.Equal("Server", server.DirInfo.Name);
            Assert.Equal(0, server.DirInfo.Index);
            Assert.Equal("Root three", Title(server.ListEntryProviderL2.Entry(4)));
            server.UnSelect();
            Assert.Null(server.DirInfo);
        }

        [Fact]
        public void AnUnknownFolderAndAServerOffTheNetworkGiveRowsThatSaySo()
        {
            ControlPoint controlPoint = new ControlPoint();
            Device device = Helpers.MediaServer("Server", Helpers.Library());
            ModelMediaServer server = new ModelMediaServer(controlPoint, device);
            // While the device is online, Subscribe reports success as its return value.
            Assert.True(server.Subscribe());

            // An item made from a bare URI names no object in the library, so browsing into it
            // gives one row titled No such object. The server did answer, so StatusOk stays true.
            server.DownDirectory(0, new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("gone")));
            Assert.Equal("No such object", Title(server.ListEntryProviderL2.Entry(0)));
            Assert.True(server.StatusOk);
            server.UpDirectory();

            device.Online = false;
            ModelMediaServer later = new ModelMediaServer(controlPoint, device);
            bool subscribed = false;
            later.EEventSubscribed += delegate { subscribed = true; };
            // With the device offline, Subscribe fails at once and EEventSubscribed does not fire.
            Assert.False(later.Subscribe());
            ListableUpnpObject albums = new ListableUpnpObject(UpnpObjectFactory.Create(Helpers.Didl(Helpers.Container("10", "0", "Albums")))[0]);
            // Browsing Albums while offline gives one row titled Server error and turns StatusOk
            // false.
            server.DownDirectory(0, albums);
            View view = new View();
            // The view is attached before the device comes back, so the retry has a list to
            // refresh.
            server.ListEntryProvider.SetList(view);
            Assert.Equal("Server error", Title(server.ListEntryProviderL2.Entry(0)));
            Assert.False(server.StatusOk);

            // Back on the network, the retry reads the count again and tells the list to read
            // again, and the rows are real.
            device.Online = true;
            Helpers.WaitFor(delegate { return view.Refreshes > 0; });
            // Albums holds Blue, Album one and Album two, hence 3.
            Assert.Equal(3u, server.ListEntryProvider.Count);
            Assert.Equal("Blue", Title(server.ListEntryProviderL2.Entry(0)));
            Assert.True(server.StatusOk);
            server.UnSubscribe();
            // A server that could not be subscribed to is subscribed to when asked again.
            Assert.True(later.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            later.UnSubscribe();
        }

        [Fact]
        public void RetrieveItemsTakesPlayableItemsHereFirstThenInSubfoldersUpToTheCount()
        {
            ControlPoint controlPoint = new ControlPoint();
            ModelMediaServer server = new ModelMediaServer(controlPoint, Helpers.MediaServer("Server", Helpers.Library()));
            // The start is a container built locally with id 0, the id that the library's root
            // objects name as their parent.
            UpnpObject root = UpnpObjectFactory.Create(Helpers.Didl(Helpers.Container("0", "-1", "Root")))[0];

            List<string> titles = new List<string>();
            // With room for 10 and flac and mpeg accepted, Root mp3 comes first and Root wav is
            // skipped for its format. Albums then gives Album one and Album two, and its Blue
            // folder gives Blue one and Blue two. All one, in the - ALL - folder, is not taken.
            foreach (Item item in server.RetrieveItems(root, 10, Helpers.kProtocolInfo))
            {
                titles.Add(item.Title);
            }
            Assert.Equal(new string[] { "Root mp3", "Album one", "Album two", "Blue one", "Blue two" }, titles.ToArray());
            // A limit of 3 stops the walk at 3 of the 5 items above.
            Assert.Equal(3, server.RetrieveItems(root, 3, Helpers.kProtocolInfo).Count);
            // An item is taken alone, when its format is accepted.
            Item wav = (Item)UpnpObjectFactory.Create(Helpers.Didl(Helpers.Track("r2", "0", "Root wav", "audio/x-ms-wma", "0:00:01")))[0];
            // The wav track's type, audio/x-ms-wma, is not in kProtocolInfo, so the list is empty.
            Assert.Empty(server.RetrieveItems(wav, 5, Helpers.kProtocolInfo));
        }
    }
}
