/*
 * Reads an audio book's storage medium, producer, contributor and date from an XML metadata
 * element after the base AudioItem constructor has handled the same node. Each field takes the
 * text of its matching upnp- or dc-prefixed child element. Plain properties then read or overwrite
 * those strings.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class AudioBook : AudioItem
    {
        // parameters
        private string iStorageMedium = "";
        private string iProducer = "";
        private string iContributor = "";
        private string iDate = "";


        /// <summary>
        /// aXmlNsMan must map both the upnp and dc prefixes, and the relative paths match only
        /// direct children of aXmlNode.
        /// </summary>
        public AudioBook(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList storageMedia = aXmlNode.SelectNodes("upnp:storageMedium", aXmlNsMan);

            if (storageMedia != null)
                foreach (XmlNode n in storageMedia)
                {
                    if (n.FirstChild != null)
                    {
                        // If the first child is an element rather than text, its Value is null and
                        // the field becomes null.
                        iStorageMedium = n.FirstChild.Value;
                    }
                }

            XmlNodeList producers = aXmlNode.SelectNodes("upnp:producer", aXmlNsMan);

            if (producers != null)
                foreach (XmlNode n in producers)
                {
                    if (n.FirstChild != null)
                    {
                        iProducer = n.FirstChild.Value;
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
        }

        public string StorageMedium
        {
            get { return iStorageMedium; }
            set { iStorageMedium = value; }
        }

        public string Producer
        {
            get { return iProducer; }
            set { iProducer = value; }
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
    }
}
