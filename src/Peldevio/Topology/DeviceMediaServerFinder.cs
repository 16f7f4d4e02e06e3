/*
 * Lets ListSorted.Find pick out the ModelMediaServer that was built for a given Device.
 */
using Peldevio.Control.Upnp.ControlPoint;
using Peldevio.Gui.Scenegraph;

namespace Peldevio.Topology
{
    /// <summary>
    /// Finds the media server model of one device.
    /// </summary>
    public class DeviceMediaServerFinder : IListableFinder
    {
        public DeviceMediaServerFinder(Device aDevice)
        {
            iDevice = aDevice;
        }

        public bool Matches(IListable aListable)
        {
            ModelMediaServer modelMediaServer = aListable as ModelMediaServer;
            // Rows that are not a ModelMediaServer never match; otherwise the server's Device must
            // equal the one given.
            return (modelMediaServer != null && modelMediaServer.Device == iDevice);
        }

        private Device iDevice;
    }
}
