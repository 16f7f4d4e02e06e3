/*
 * Extends an image item with the name of its album, read after the Item and ImageItem constructors
 * have parsed the same element.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class Photo : ImageItem
    {
        #region Constructor
        public Photo(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // The last upnp:album child with a first child wins. An empty or missing element
            // leaves Album as "".
            XmlNodeList returnedAlbum = aXmlNode.SelectNodes("upnp:album", aXmlNsMan);
            if (returnedAlbum != null)
            {
                foreach (XmlNode n in returnedAlbum)
                {
                    if (n.FirstChild != null)
                        iAlbum = n.FirstChild.Value;
                }
            }
        }
        #endregion

        #region Fields
        private string iAlbum = "";
        #endregion

        #region Properties
        public string Album
        {
            get { return iAlbum; }
            set { iAlbum = value; }
        }
        #endregion
    }
}
