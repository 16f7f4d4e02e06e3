/*
 * Extends a container with a storageUsed count parsed as a long from its upnp:storageUsed child,
 * after the Container constructor has handled the shared fields.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class StorageFolder : Container
    {
        #region Constructor
        public StorageFolder(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList returned = aXmlNode.SelectNodes("upnp:storageUsed", aXmlNsMan);
            if (returned != null)
            {
                foreach (XmlNode n in returned)
                {
                    // long.Parse uses the current culture. It throws FormatException for
                    // non-numeric text and OverflowException beyond long's range, which aborts
                    // construction. For example, "1024" becomes 1024. The last match wins, and a
                    // missing element leaves 0.
                    if (n.FirstChild != null)
                        iStorageUsed = long.Parse(n.FirstChild.Value);
                }
            }               
        }
        #endregion
        #region Fields
        private long iStorageUsed = 0;
        #endregion
        #region Properties
        public long StorageUsed
        {
            get { return iStorageUsed; }
            set { iStorageUsed = value; }
        }
        #endregion
    }
}
