/*
 * Reads a music track's fields from an XML metadata element after the base AudioItem constructor
 * has handled that node: artist, album, track number, playlist, storage medium, contributor, date
 * and album art URI. Each field is looked up by a upnp- or dc-prefixed child name through the
 * given namespace manager, and the text of the matching element is stored. Plain get/set
 * properties then expose the strings. Values stay as text, so numbers and URIs are neither parsed
 * nor checked.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class MusicTrack : AudioItem
    {
        // parameter variables
        private string iArtist = "";
        private string iAlbum = "";
        private string iOriginalTrackNumber = "";
        private string iPlaylist = "";
        private string iStorageMedium = "";
        private string iContributor = "";
        private string iDate = "";
        private string iAlbumArtUri = "";

        /// <summary>
        /// aXmlNsMan must map both the upnp and dc prefixes, and the relative paths select only
        /// direct children of aXmlNode, not deeper descendants.
        /// </summary>
        public MusicTrack(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList artists = aXmlNode.SelectNodes("upnp:artist", aXmlNsMan);

            if (artists != null)
            {
                foreach (XmlNode n in artists)
                {
                    // With several upnp:artist elements, each one with content overwrites iArtist,
                    // so only the last artist's text survives; an element with no child node is
                    // skipped.
                    if (n.FirstChild != null)
                    {
                        iArtist = n.FirstChild.Value;
                    }
                }
            }

            XmlNodeList albums = aXmlNode.SelectNodes("upnp:album", aXmlNsMan);
            if (albums != null)
            {
                foreach (XmlNode n in albums)
                {
                    if (n.FirstChild != null)
                    {
                        iAlbum = n.FirstChild.Value;
                    }
                }
            }

            // The track number is kept as text: an element holding "3" yields the string "3", and
            // a non-numeric value is stored unchanged.
            XmlNodeList trackNumbers = aXmlNode.SelectNodes("upnp:originalTrackNumber", aXmlNsMan);
            if (trackNumbers != null)
            {
                foreach (XmlNode n in trackNumbers)
                {
                    if (n.FirstChild != null)
                    {
                        iOriginalTrackNumber = n.FirstChild.Value;
                    }
                }
            }

            XmlNodeList playlists = aXmlNode.SelectNodes("upnp:playlist", aXmlNsMan);
            if (playlists != null)
            {
                foreach (XmlNode n in playlists)
                {
                    if (n.FirstChild != null)
                    {
                        iPlaylist = n.FirstChild.Value;
                    }
                }
            }

            XmlNodeList storageMedia = aXmlNode.SelectNodes("upnp:storageMedium", aXmlNsMan);

            if (storageMedia != null)
                foreach (XmlNode n in storageMedia)
                {
                    if (n.FirstChild != null)
                    {
                        iStorageMedium = n.FirstChild.Value;
                    }
                }

            XmlNodeList contributors = aXmlNode.SelectNodes("dc:contributor", aXmlNsMan);
            if (contributors != null)
                foreach (XmlNode n in contributors)
                {
                    if (n.FirstChild != null)
                    {
                        iContributor = n.FirstChild.Value;
                    }
                }

            XmlNodeList dates = aXmlNode.SelectNodes("dc:date", aXmlNsMan);
            if (dates != null)
                foreach (XmlNode n in dates)
                {
                    if (n.FirstChild != null)
                    {
                        iDate = n.FirstChild.Value;
                    }
                }

            // Only the last albumArtURI with content is kept, so when several are listed, only the
            // final one is reachable through AlbumArtUri.
            XmlNodeList albumArtUris = aXmlNode.SelectNodes("upnp:albumArtURI", aXmlNsMan);
            if (albumArtUris != null)
                foreach (XmlNode n in albumArtUris)
                {
                    if (n.FirstChild != null)
                    {
                        iAlbumArtUri = n.FirstChild.Value;
                    }
                }
        }

        public string Artist
        {
            get { return iArtist; }
            set { iArtist = value; }
        }

        public string Album
        {
            get { return iAlbum; }
            set { iAlbum = value; }
        }

        public string OriginalTrackNumber
        {
            get { return iOriginalTrackNumber; }
            set { iOriginalTrackNumber = value; }
        }

        public string Playlist
        {
            get { return iPlaylist; }
            set { iPlaylist = value; }
        }

        public string StorageMedium
        {
            get { return iStorageMedium; }
            set { iStorageMedium = value; }
        }

        public string Contributor
        {
            get { return iContributor; }
            set { iContributor = value; }
        }

        public string Date
        {
            get { return iDate; }
            set { iDate = value; }
        }

        /// <summary>
        /// The setter accepts any string, including null, without checking that it is a URI.
        /// </summary>
        public string AlbumArtUri
        {
            get { return iAlbumArtUri; }
            set { iAlbumArtUri = value; }
        }
    }
}
