/*
 * A photo album that reads nothing beyond what the Album base constructor parses.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class PhotoAlbum : Album
    {
        #region Constructor
        public PhotoAlbum(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
        #endregion
    }
}
