/*
 * Tests the AV transport and connection manager models of a renderer device from StandIn.Renderer,
 * which accepts the formats in Helpers.kProtocolInfo. Each test waits for EEventSubscribed before
 * it reads evented state. It then takes the device offline to check that a model created meanwhile
 * fails to subscribe, and subscribes when asked again after the device returns.
 */
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Topology;
using Xunit;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public class RendererTests
    {
        [Fact]
        public void ARendererPlaysPausesSeeksAndTellsOfATrackThatEnds()
        {
            ControlPoint controlPoint = new ControlPoint();
            Device device = StandIn.Renderer("Renderer", Helpers.kProtocolInfo);
            ModelServiceAvTransport renderer = new ModelServiceAvTransport(controlPoint, device);
            bool subscribed = false;
            int trackEnds = 0;
            renderer.EEventSubscribed += delegate { subscribed = true; };
            renderer.EEventCurrentTrackIndex += delegate { trackEnds++; };
            Assert.True(renderer.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            // Before it has a track, the renderer reports NO_MEDIA_PRESENT, one of the upper-case
            // state names of UPnP AVTransport.
            Assert.Equal("NO_MEDIA_PRESENT", renderer.TransportState);

            Item track = (Item)UpnpObjectFactory.Create(Helpers.Didl(Helpers.Track("t", "0", "Song", "audio/mpeg", "0:00:02")))[0];
            // SeekTracks with a single item both sets and starts it: the state becomes PLAYING and
            // Metadata carries the item's title.
            renderer.SeekTracks(track);
            Helpers.WaitFor(delegate { return renderer.TransportState == "PLAYING"; });
            Assert.Equal("Song", renderer.Metadata.Title);
            // At 1 second into the 2-second Song, the position is at least 0.5.
            Helpers.WaitFor(delegate { return renderer.TrackElapsedTime == "0:00:01" && renderer.TrackPosition >= 0.5f; });
            renderer.Pause();
            Helpers.WaitFor(delegate { return renderer.TransportState == "PAUSED_PLAYBACK"; });
            // Seek(0) while paused sets elapsed back to 0:00:00.
            renderer.Seek(0);
            Helpers.WaitFor(delegate { return renderer.TrackElapsedTime == "0:00:00"; });
            // A single track has no next or previous one: the renderer's refusal is not passed on.
            renderer.Next();
            renderer.Previous();

            // Played from the start, the 2-second track runs out and the state becomes STOPPED;
            // that end raises EEventCurrentTrackIndex once.
            renderer.Play();
            Helpers.WaitFor(delegate { return renderer.TransportState == "STOPPED"; });
            Assert.Equal(1, trackEnds);
            // A stop of our own is no track that ended.
            renderer.SeekTracks(track);
            Helpers.WaitFor(delegate { return renderer.TransportState == "PLAYING"; });
            renderer.Stop();
            Helpers.WaitFor(delegate { return renderer.TransportState == "STOPPED"; });
            Assert.Equal(1, trackEnds);

            device.Online = false;
            Helpers.WaitFor(delegate { return !renderer.StatusOk; });
            // A model created while the device is offline fails to subscribe, and the first
            // model's StatusOk recovers when the device returns.
            ModelServiceAvTransport later = new ModelServiceAvTransport(controlPoint, device);
            bool laterSubscribed = false;
            later.EEventSubscribed += delegate { laterSubscribed = true; };
            Assert.False(later.Subscribe());
            device.Online = true;
            Helpers.WaitFor(delegate { return renderer.StatusOk; });
            renderer.Dispose();
            // A renderer that could not be subscribed to is subscribed to when asked again.
            Assert.True(later.Subscribe());
            Helpers.WaitFor(delegate { return laterSubscribed; });
            later.Dispose();
        }

        [Fact]
        public void TheConnectionManagerGivesTheFormatsARendererPlays()
        {
            ControlPoint controlPoint = new ControlPoint();
            Device device = StandIn.Renderer("Renderer", Helpers.kProtocolInfo);
            ModelServiceConnectionManager connectionManager = new ModelServiceConnectionManager(controlPoint, device);
            bool subscribed = false;
            connectionManager.EEventSubscribed += delegate { subscribed = true; };

            Assert.True(connectionManager.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            Assert.Equal(Helpers.kProtocolInfo, connectionManager.SinkProtocolInfo);
            bool late = false;
            // A listener added after the subscription is called at once, so late is true without a
            // wait.
            connectionManager.EEventSubscribed += delegate { late = true; };
            Assert.True(late);
            connectionManager.Dispose();

            device.Online = false;
            ModelServiceConnectionManager later = new ModelServiceConnectionManager(controlPoint, device);
            subscribed = false;
            later.EEventSubscribed += delegate { subscribed = true; };
            // Offline, Subscribe returns false; once the device is online, the same model
            // subscribes and raises its event.
            Assert.False(later.Subscribe());
            device.Online = true;
            Assert.True(later.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            later.Dispose();
        }
    }
}
