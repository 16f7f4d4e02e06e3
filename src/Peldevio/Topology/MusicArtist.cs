/*
 * Builds a music artist from an XML element, adding a genre and a discography URI to what the
 * Person base reads. Unlike the sibling classes, each field is taken only when exactly one
 * matching child exists.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class MusicArtist : Person
    {
        #region Constructor
        public MusicArtist(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList returnedGenre = aXmlNode.SelectNodes("upnp:genre", aXmlNsMan);
            if (returnedGenre != null)
            {
                // With zero, two or more upnp:genre children, Genre stays empty. InnerText joins
                // the text of all descendants, so any nested markup is flattened into one string.
                if (returnedGenre.Count == 1)
                    iGenre = returnedGenre[0].InnerText;
            }

            XmlNodeList returnedArtistDiscographyUri = aXmlNode.SelectNodes("upnp:artistDiscographyURI", aXmlNsMan);
            if (returnedArtistDiscographyUri != null)
            {
                // The same rule holds for the discography URI. It is kept as text and is not
                // parsed as a Uri.
                if (returnedArtistDiscographyUri.Count == 1)
                    iArtistDiscographyUri = returnedArtistDiscographyUri[0].InnerText;
            }
        }
        #endregion
        #region Fields
        private string iGenre = "";
        private string iArtistDiscographyUri = "";
        #endregion
        #region Properties
        public string Genre
        {
            get { return iGenre; }
            set { iGenre = value; }
        }
        public string ArtistDiscographyUri
        {
            get { return iArtistDiscographyUri; }
            set { iArtistDiscographyUri = value; }
        }
        #endregion
    }
}
