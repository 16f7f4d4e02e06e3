/*
 * Builds a music album from an XML element by reading artist, genre, producer, album-art URI and
 * table-of-contents text from its upnp children. These fields are added to whatever Album and its
 * bases have already parsed. Each field is filled by one query over direct children. The namespace
 * manager must map the upnp prefix.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class MusicAlbum : Album
    {
        #region Constructor
        public MusicAlbum(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // For repeated elements, the last one with a child wins. For example, artists A then B
            // leave Artist as B. An empty element is skipped, and missing elements leave "".
            XmlNodeList returnedArtist = aXmlNode.SelectNodes("upnp:artist", aXmlNsMan);
            if (returnedArtist != null)
            {
                foreach (XmlNode n in returnedArtist)
                {
                    if (n.FirstChild != null)
                        iArtist = n.FirstChild.Value;
                }
            }

            XmlNodeList returnedGenre = aXmlNode.SelectNodes("upnp:genre", aXmlNsMan);
            if (returnedGenre != null)
            {
                foreach (XmlNode n in returnedGenre)
                {
                    if (n.FirstChild != null)
                        iGenre = n.FirstChild.Value;
                }
            }

            XmlNodeList returnedProducer = aXmlNode.SelectNodes("upnp:producer", aXmlNsMan);
            if (returnedProducer != null)
            {
                foreach (XmlNode n in returnedProducer)
                {
                    if (n.FirstChild != null)
                        iProducer = n.FirstChild.Value;
                }
            }

            // The URI is stored as plain text, so no Uri parsing or format check takes place.
            XmlNodeList returnedAlbumArtUri = aXmlNode.SelectNodes("upnp:albumArtURI", aXmlNsMan);
            if (returnedAlbumArtUri != null)
            {
                foreach (XmlNode n in returnedAlbumArtUri)
                {
                    if (n.FirstChild != null)
                        iAlbumArtUri = n.FirstChild.Value;
                }
            }

            // The table of contents is kept as one raw string, exactly as the first child node
            // holds it.
            XmlNodeList returnedToc = aXmlNode.SelectNodes("upnp:toc", aXmlNsMan);
            if (returnedToc != null)
            {
                foreach (XmlNode n in returnedToc)
                {
                    if (n.FirstChild != null)
                        iToc = n.FirstChild.Value;
                }
            }
        }
        #endregion

        #region Fields
        private string iArtist = "";
        private string iGenre = "";
        private string iProducer = "";
        private string iAlbumArtUri = "";
        private string iToc = "";
        #endregion

        #region Properties
        public string Artist
        {
            get { return iArtist; }
            set { iArtist = value; }
        }
        public string Genre
        {
            get { return iGenre; }
            set { iGenre = value; }
        }
        public string Producer
        {
            get { return iProducer; }
            set { iProducer = value; }
        }
        public string AlbumArtUri
        {
            get { return iAlbumArtUri; }
            set { iAlbumArtUri = value; }
        }
        public string Toc
        {
            get { return iToc; }
            set { iToc = value; }
        }
        #endregion
    }
}
