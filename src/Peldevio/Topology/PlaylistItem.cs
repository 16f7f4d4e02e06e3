/*
 * Builds a playlist item from one XML element by reading artist, genre, long description, storage
 * medium, description, date and language. These are added to the RefId and UpnpObject data that
 * the base constructors have already set. Each field comes from its own query over direct children
 * and is exposed through a read-write property. The namespace manager must map both the upnp and
 * dc prefixes.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class PlaylistItem : Item
    {
        #region Constructor
        public PlaylistItem(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // Repeated elements overwrite one another, so the last one with content wins. For
            // example, artists A then B leave Artist as B.
            XmlNodeList returnedArtist = aXmlNode.SelectNodes("upnp:artist", aXmlNsMan);
            if (returnedArtist != null)
            {
                foreach (XmlNode n in returnedArtist)
                {
                    // A self-closing element has no first child and is skipped, so the field keeps
                    // its earlier value or its "" default.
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

            XmlNodeList returnedLongDescription = aXmlNode.SelectNodes("upnp:longDescription", aXmlNsMan);
            if (returnedLongDescription != null)
            {
                foreach (XmlNode n in returnedLongDescription)
                {
                    if (n.FirstChild != null)
                        iLongDescription = n.FirstChild.Value;
                }
            }

            // The storage medium is kept as raw text, not mapped to any enumeration.
            XmlNodeList returnedStorageMedium = aXmlNode.SelectNodes("upnp:storageMedium", aXmlNsMan);
            if (returnedStorageMedium != null)
            {
                foreach (XmlNode n in returnedStorageMedium)
                {
                    if (n.FirstChild != null)
                        iStorageMedium = n.FirstChild.Value;
                }
            }

            XmlNodeList returnedDescription = aXmlNode.SelectNodes("dc:description", aXmlNsMan);
            if (returnedDescription != null)
            {
                foreach (XmlNode n in returnedDescription)
                {
                    if (n.FirstChild != null)
                        iDescription = n.FirstChild.Value;
                }
            }

            // The date is stored as the raw dc:date string. Nothing parses or validates it.
            XmlNodeList returnedDate = aXmlNode.SelectNodes("dc:date", aXmlNsMan);
            if (returnedDate != null)
            {
                foreach (XmlNode n in returnedDate)
                {
                    if (n.FirstChild != null)
                        iDate = n.FirstChild.Value;
                }
            }


            XmlNodeList returnedLanguage = aXmlNode.SelectNodes("dc:language", aXmlNsMan);
            if (returnedLanguage != null)
            {
                foreach (XmlNode n in returnedLanguage)
                {
                    if (n.FirstChild != null)
                        iLanguage = n.FirstChild.Value;
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// These initialisers run before the base constructor, so any element missing from the XML
        /// leaves "" rather than null.
        /// </summary>
        private string iArtist = "";
        private string iGenre = "";
        private string iLongDescription = "";
        private string iStorageMedium = "";
        private string iDescription = "";
        private string iDate = "";
        private string iLanguage = "";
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
        public string LongDescription
        {
            get { return iLongDescription; }
            set { iLongDescription = value; }
        }
        public string StorageMedium
        {
            get { return iStorageMedium; }
            set { iStorageMedium = value; }
        }
        public string Description
        {
            get { return iDescription; }
            set { iDescription = value; }
        }
        public string Date
        {
            get { return iDate; }
            set { iDate = value; }
        }
        public string Language
        {
            get { return iLanguage; }
            set { iLanguage = value; }
        }
        #endregion
    }
}
