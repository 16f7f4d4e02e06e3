/*
 * Tests the product models that stand for a source in a room: a product service model following a
 * device from StandIn.PeldevioDevice, phantom products built from a device or from plain strings,
 * and a room source that chooses between a main and an auxiliary source. Device names are split
 * into room and name at the colon, or at a dot when there is no colon.
 */
using Peldevio;
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Topology;
using Xunit;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public class ProductTests
    {
        [Fact]
        public void AProductFollowsItsDevice()
        {
            ControlPoint controlPoint = new ControlPoint();
            Device device = StandIn.PeldevioDevice("Lounge:DS");
            ModelServiceProduct product = new ModelServiceProduct(controlPoint, device);
            bool subscribed = false;
            int standbys = 0;
            int sources = 0;
            product.EEventSubscribed += delegate { subscribed = true; };
            product.EEventStandby += delegate { standbys++; };
            product.EEventSourceIndex += delegate { sources++; };
            Assert.True(product.Subscribe());
            Helpers.WaitFor(delegate { return subscribed; });
            // The device name Lounge:DS splits at the colon into room Lounge and name DS.
            Assert.Equal("Lounge", product.Room);
            Assert.Equal("DS", product.Name);
            Assert.False(product.Standby);
            Assert.Equal(0u, product.SourceIndex);
            Assert.Equal(2u, product.SourceCount);
            Assert.Equal("Disc", product.SourceType(1));
            Assert.Equal("Media", product.Type);
            // With 2 sources, only indices 0 and 1 are valid; the device's refusal of 2 comes back
            // as InvokeError.
            Assert.Throws<ControlRequest.InvokeError>(delegate { product.SourceType(2); });

            // Each setter sends a request; the resulting single events and the new values are
            // polled together.
            product.Standby = true;
            product.SourceIndex = 1;
            Helpers.WaitFor(delegate { return product.Standby && standbys == 1 && product.SourceIndex == 1 && sources == 1; });
            product.Dispose();

            // The model is asked of the device again until it answers.
            device.Online = false;
            // While the device is offline Model reads as an empty string; the same object reads
            // the device's model once the device is back.
            ModelServiceProduct offline = new ModelServiceProduct(controlPoint, device);
            Assert.Equal("", offline.Model);
            device.Online = true;
            Assert.Equal("Stand-in", offline.Model);
        }

        [Fact]
        public void APhantomTakesRoomAndNameFromTheDeviceAndRelaysStandby()
        {
            // Room is taken up to the colon, so the dot in Lounge.Sub is kept.
            Assert.Equal("Lounge.Sub", new ModelServiceProductPhantom(new Device("Lounge.Sub:DS")).Room);
            // Without a colon, Kitchen.Radio gives room Kitchen and name Radio.
            ModelServiceProductPhantom dotted = new ModelServiceProductPhantom(new Device("Kitchen.Radio"), "Radio");
            Assert.Equal("Kitchen", dotted.Room);
            Assert.Equal("Radio", dotted.Name);
            // A name with neither separator becomes the name as a whole.
            Assert.Equal("Study", new ModelServiceProductPhantom(new Device("Study")).Name);
            // SelectName is the second argument up to its colon.
            Assert.Equal("Main", new ModelServiceProductPhantom("Hall", "Main:Left", "Tuner").SelectName);

            ModelServiceProductPhantom phantom = new ModelServiceProductPhantom("Hall", "Tuner", "Radio");
            bool subscribed = false;
            int standbys = 0;
            // A listener that puts the room in standby once subscribed is told of that too.
            phantom.EEventSubscribed += delegate { subscribed = true; phantom.Standby = true; };
            phantom.EEventStandby += delegate { standbys++; };
            Assert.True(phantom.Subscribe());
            Helpers.WaitFor(delegate { return subscribed && standbys == 1; });
            // The value already true is set again and then set to false; the wait expects the
            // count to reach 2 in all.
            phantom.Standby = true;
            phantom.Standby = false;
            Helpers.WaitFor(delegate { return standbys == 2; });
            Assert.Equal("Radio", phantom.SourceType(0));
            // A phantom has one source, index 0, whose type is the third constructor argument; any
            // other index fails an assertion instead of a device call.
            Assert.Throws<AssertionError>(delegate { phantom.SourceType(1); });
            phantom.Dispose();
        }

        [Fact]
        public void ARoomSourceFallsBackToItsAuxiliaryAndMakesEachModelOnce()
        {
            ModelRoomSource room = new ModelRoomSource();
            ModelDeviceSourceAuxiliary auxiliary = new ModelDeviceSourceAuxiliary("Lounge", "Aux");
            // With only the auxiliary set, the room takes its room and name from it and hands it
            // out as the device source.
            room.ModelAuxiliarySource = auxiliary;
            Assert.Equal("Lounge", room.Room);
            Assert.Equal("Aux", room.Name);
            Assert.Same(auxiliary, room.ModelDeviceSource);

            // CreateModel gives the auxiliary a phantom of type Auxiliary named after it; a second
            // call keeps the same instance.
            room.CreateModel();
            ModelServiceProductPhantom model = Assert.IsType<ModelServiceProductPhantom>(auxiliary.ModelSource);
            Assert.Equal("Auxiliary", model.SourceType(0));
            Assert.Equal("Aux", model.Name);
            room.CreateModel();
            Assert.Same(model, auxiliary.ModelSource);

            ModelDeviceSourceAuxiliary main = new ModelDeviceSourceAuxiliary("Lounge", "DS");
            // Setting ModelSource makes the main source take over the name and the device source
            // from the auxiliary.
            room.ModelSource = main;
            Assert.Equal("DS", room.Name);
            Assert.Same(main, room.ModelDeviceSource);
            room.CreateModel();
            Assert.NotNull(main.ModelSource);
            room.Dispose();
        }
    }
}
