/*
 * Tests the playlist media service model, the playlist model built on it and the disc service
 * models against a device from StandIn.PeldevioDevice named Lounge:DS. Commands go through the
 * models, and their effects are awaited as evented state with Helpers.WaitFor rather than taken
 * from return values. Each playlist call takes the playlist sequence as its first argument, read
 * just before the call.
 */
using System.Collections.Generic;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Gui.Scenegraph;
using Peldevio.Media;
using Peldevio.Topology;
using Xunit;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public class MediaTests
    {
        /// <summary>
        /// Tracks "T0", "T1", ... with the durations given.
        /// </summary>
        private static List<Item> Tracks(params string[] aDurations)
        {
            // The fragments are joined and parsed as one document, so the list keeps the order of
            // aDurations. The cast to Item holds because each fragment is an item element.
            string tracks = "";
            for (int i = 0; i < aDurations.Length; i++)
            {
                tracks += Helpers.Track("t" + i, "0", "T" + i, "audio/x-flac", aDurations[i]);
            }
            List<Item> items = new List<Item>();
            foreach (UpnpObject upnpObject in UpnpObjectFactory.Create(Helpers.Didl(tracks)))
            {
                items.Add((Item)upnpObject);
            }
            return items;
        }

        private static ModelServiceMedia Subscribed(ControlPoint aControlPoint, Device aDevice)
        {
            // The model is returned only after EEventSubscribed has fired, so its evented state is
            // filled; the flag is set by the event and polled here.
            ModelServiceMedia media = new ModelServiceMedia(aControlPoint, aDevice);
            bool subscribed = false;
            media.EEventSubscribed += delegate { subscribed = true; };
            Assert.True(media.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            return media;
        }

        [Fact]
        public void ThePlaylistPlaysTrackAfterTrackToItsEnd()
        {
            Device device = StandIn.PeldevioDevice("Lounge:DS");
            ModelServiceMedia media = Subscribed(new ControlPoint(), device);
            Assert.Equal("Stopped", media.TransportState);
            // Both tracks are inserted at index 0: T0 lasts 1 second and T1 lasts 4. Reading 2
            // rows from 0 then returns them in that order.
            media.PlaylistInsert(media.PlaylistSequence, 0, PlaylistToXml.Convert(Tracks("0:00:01", "0:00:04")));
            Assert.Equal(2u, media.PlaylistTrackCount(media.PlaylistSequence));
            List<TrackUpnp> read = media.PlaylistRead(media.PlaylistSequence, 0, 2);
            Assert.Equal("T1", read[1].Track.Title);

            media.Play();
            Helpers.WaitFor(delegate { return media.TransportState == "Playing"; });
            // The 1-second T0 ends and play moves on to index 1, whose elapsed time is caught at
            // 0:00:01.
            Helpers.WaitFor(delegate { return media.MessageCurrentTrackIndex.Index == 1 && media.TrackElapsedTime == "0:00:01"; });
            // 0.75 of T1's 4 seconds is 3 seconds, so elapsed reads 0:00:03 and position reads
            // 0.75.
            media.Seek(0.75f);
            Helpers.WaitFor(delegate { return media.TrackElapsedTime == "0:00:03" && media.TrackPosition == 0.75f; });
            // After T1 the playlist ends: the state becomes Eop and elapsed goes back to 0:00:00.
            Helpers.WaitFor(delegate { return media.TransportState == "Eop"; });
            Helpers.WaitFor(delegate { return media.TrackElapsedTime == "0:00:00"; });

            // An absolute seek to 0 selects T0 without playing it, so the state is Stopped.
            media.SeekTracks(0, "Absolute");
            Helpers.WaitFor(delegate { return media.MessageCurrentTrackIndex.Index == 0 && media.TransportState == "Stopped"; });
            media.Next();
            Helpers.WaitFor(delegate { return media.MessageCurrentTrackIndex.Index == 1; });
            // Past the last track the device refuses, and that refusal is not passed on.
            media.Next();
            // An absolute seek to 5, beyond the two tracks, also raises no exception; Previous
            // then moves the index from 1 to 0.
            media.SeekTracks(5, "Absolute");
            media.Previous();
            Helpers.WaitFor(delegate { return media.MessageCurrentTrackIndex.Index == 0; });
            // Play followed at once by Pause ends in Paused.
            media.Play();
            media.Pause();
            Helpers.WaitFor(delegate { return media.TransportState == "Paused"; });
            media.Stop();
            Helpers.WaitFor(delegate { return media.TransportState == "Stopped"; });

            // Going offline shows as StatusOk false and coming back shows as true, on the same
            // subscribed model.
            device.Online = false;
            Helpers.WaitFor(delegate { return !media.StatusOk; });
            device.Online = true;
            Helpers.WaitFor(delegate { return media.StatusOk; });
            media.Dispose();
        }

        [Fact]
        public void EditingThePlaylistKeepsTheCurrentTrack()
        {
            ModelServiceMedia media = new ModelServiceMedia(new ControlPoint(), StandIn.PeldevioDevice("Lounge:DS"));
            ModelPlaylistMedia playlist = new ModelPlaylistMedia(media);
            int counts = 0;
            // Subscribing raises the first track-count event, so a count of 1 means the initial
            // count has arrived.
            playlist.EEventTrackCount += delegate { counts++; };
            Assert.True(media.Subscribe());
            Helpers.WaitFor(delegate { return counts == 1; });

            playlist.Insert(0, Tracks("0:01:00", "0:01:00", "0:01:00", "0:01:00", "0:01:00", "0:01:00"));
            Helpers.WaitFor(delegate { return playlist.TrackCount == 6; });
            View view = new View();
            playlist.ListEntryProvider.SetList(view);
            // Rows are filled lazily, as in browsing: the title is empty until the view has been
            // refreshed.
            Assert.Equal("", ((TrackUpnp)playlist.ListEntryProvider.Entry(2)).Track.Title);
            Helpers.WaitFor(delegate { return view.Refreshes > 0; });
            Assert.Equal("T2", ((TrackUpnp)playlist.ListEntryProvider.Entry(2)).Track.Title);
            // Setting the index takes effect later, so it is polled before the current metadata is
            // read.
            playlist.CurrentTrackIndex = 4;
            Helpers.WaitFor(delegate { return playlist.CurrentTrackIndex == 4; });
            Assert.Equal("T4", playlist.CurrentTrackMetadata.Title);

            // Tracks before the current one: it moves down by as many.
            playlist.PlaylistDelete(0, 2);
            // 4 - 2 = 2, checked without a wait, so the model moves the index as it sends the
            // delete; the track count reaches 4 only later.
            Assert.Equal(2, playlist.CurrentTrackIndex);
            Helpers.WaitFor(delegate { return playlist.TrackCount == 4; });
            // A range that holds it: the track after the range becomes current.
            playlist.PlaylistDelete(1, 2);
            // T2 to T5 remain, with T4 current at 2. Deleting indices 1 and 2, which hold T3 and
            // T4, leaves T2 and T5, and index 1 then names T5.
            Assert.Equal(1, playlist.CurrentTrackIndex);
            Helpers.WaitFor(delegate { return playlist.TrackCount == 2; });
            Assert.Equal("T5", playlist.CurrentTrackMetadata.Title);
            // Every track: none is current.
            playlist.PlaylistDelete(0, 2);
            // Deleting both remaining tracks leaves -1.
            Assert.Equal(-1, playlist.CurrentTrackIndex);
            Helpers.WaitFor(delegate { return playlist.TrackCount == 0; });

            playlist.Insert(0, Tracks("0:00:01", "0:00:01"));
            Helpers.WaitFor(delegate { return playlist.TrackCount == 2; });
            playlist.CurrentTrackIndex = 1;
            media.Play();
            // Past the last track no track is current, though the device still names the last.
            Helpers.WaitFor(delegate { return media.TransportState == "Eop"; });
            Assert.Equal(-1, playlist.CurrentTrackIndex);
            Assert.Equal(1, media.MessageCurrentTrackIndex.Index);

            playlist.PlaylistDeleteAll();
            Helpers.WaitFor(delegate { return playlist.TrackCount == 0; });
            int before = counts;
            // SetPlaylistTrackCount raises EEventTrackCount before it returns, even though the
            // count stays 0.
            playlist.SetPlaylistTrackCount();
            Assert.Equal(before + 1, counts);
            playlist.Dispose();
            media.Dispose();
        }

        [Fact]
        public void ADiscShowsItsTracksOrADvdItsChapters()
        {
            Device device = StandIn.PeldevioDevice("Lounge:DS");
            ModelServiceSdp sdp = new ModelServiceSdp(new ControlPoint(), device);
            ModelPlaylistSdp disc = new ModelPlaylistSdp(sdp);
            bool subscribed = false;
            int totals = 0;
            int tracks = 0;
            disc.EEventSubscribed += delegate { subscribed = true; };
            disc.EEventTotalTracks += delegate { totals++; };
            disc.EEventTrack += delegate { tracks++; };
            Assert.True(sdp.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            // Before a disc is loaded the type is None and the list is empty.
            Assert.Equal("None", disc.DiscType);
            Assert.Equal(0u, disc.ListEntryProvider.Count);

            ServiceSdp drive = (ServiceSdp)device.FindServiceById("urn:peldevio-co-uk:serviceId:Sdp");
            // Loading a 3-track CD through the device's Sdp service is awaited as one total-tracks
            // event and one track event.
            drive.LoadDisc("CD", 3);
            Helpers.WaitFor(delegate { return totals == 1 && tracks == 1; });
            Assert.Equal("CD", disc.DiscType);
            Assert.Equal(3u, disc.TotalTracks);
            // Rows are named by 1-based number, so entry 2 reads Track 3.
            Assert.Equal("Track 3", ((TrackBasic)disc.ListEntryProvider.Entry(2)).Track);
            disc.Track = 2;
            Helpers.WaitFor(delegate { return disc.Track == 2; });
            // Index 3 is past the last of 3 tracks, 0 to 2, and the device's refusal comes back as
            // InvokeError.
            Assert.Throws<ControlRequest.InvokeError>(delegate { disc.Track = 3; });

            // A DVD lists chapters instead: 2 rows, with entry 1 named Chapter 2.
            drive.LoadDisc("DVD", 2);
            Helpers.WaitFor(delegate { return totals == 2; });
            Assert.Equal(2u, disc.ListEntryProvider.Count);
            Assert.Equal("Chapter 2", ((TrackBasic)disc.ListEntryProvider.Entry(1)).Track);
            disc.Dispose();
            sdp.Dispose();
        }
    }
}
