using System;

namespace Peldevio.Topology
{
    /// <summary>
    /// Metadata whose upnp:class is not known, or text that is no DIDL-Lite document.
    /// </summary>
    public class UpnpClassError : Exception
    {
        public UpnpClassError(string aMessage) : base(aMessage)
        {
        }
    }
}
