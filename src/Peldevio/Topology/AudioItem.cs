/*
 * Builds an audio item from one XML element by reading seven text fields from its namespaced child
 * elements. These fields sit on top of whatever the Item and UpnpObject base constructors read
 * from the same element. The constructor runs one child query per field, and each query copies
 * element text into a backing field. The public properties expose those fields for reading and
 * replacing. The namespace manager passed in must map the upnp and dc prefixes that the queries
 * use.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class AudioItem : Item
    {
        #region Constructor
        /// <summary>
        /// The base constructors run first, so RefId and the UpnpObject data are already set before
        /// these queries. Each query matches only direct children of aXmlNode, not deeper
        /// descendants.
        /// </summary>
        public AudioItem(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // If several genre elements are present, each one with a child overwrites the field,
            // so the last one wins. For example, genres Rock then Jazz leave Genre as Jazz. Only
            // the Value of the first child node is taken, which is the text when that child is a
            // text node.
            XmlNodeList returnedGenre = aXmlNode.SelectNodes("upnp:genre", aXmlNsMan);
            if (returnedGenre != null)
            {
                foreach (XmlNode n in returnedGenre)
                {
                    // An empty element such as <upnp:genre/> has no first child and is skipped, so
                    // the field keeps its earlier value.
                    if (n.FirstChild != null)
                        iGenre = n.FirstChild.Value;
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

            XmlNodeList returnedLongDescription = aXmlNode.SelectNodes("upnp:longDescription", aXmlNsMan);
            if (returnedLongDescription != null)
            {
                foreach (XmlNode n in returnedLongDescription)
                {
                    if (n.FirstChild != null)
                        iLongDescription = n.FirstChild.Value;
                }
            }

            // Publisher, language, relation and rights follow the same last-match-wins rule as
            // genre, each into its own field.
            XmlNodeList returnedPublisher = aXmlNode.SelectNodes("dc:publisher", aXmlNsMan);
            if (returnedPublisher != null)
            {
                foreach (XmlNode n in returnedPublisher)
                {
                    if (n.FirstChild != null)
                        iPublisher = n.FirstChild.Value;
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

            XmlNodeList returnedRelation = aXmlNode.SelectNodes("dc:relation", aXmlNsMan);
            if (returnedRelation != null)
            {
                foreach (XmlNode n in returnedRelation)
                {
                    if (n.FirstChild != null)
                        iRelation = n.FirstChild.Value;
                }
            }

            XmlNodeList returnedRights = aXmlNode.SelectNodes("dc:rights", aXmlNsMan);
            if (returnedRights != null)
            {
                foreach (XmlNode n in returnedRights)
                {
                    if (n.FirstChild != null)
                        iRights = n.FirstChild.Value;
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Field initialisers run before the base constructor call, so these empty defaults are in
        /// place during parsing. They remain for any element the XML lacks.
        /// </summary>
        private string iGenre = "";
        private string iDescription = "";
        private string iLongDescription = "";
        private string iPublisher = "";
        private string iLanguage = "";
        private string iRelation = "";
        private string iRights = "";
        #endregion

        #region Properties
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
        public string Description
        {
            get { return iDescription; }
            set { iDescription = value; }
        }
        public string Publisher
        {
            get { return iPublisher; }
            set { iPublisher = value; }
        }
        public string Language
        {
            get { return iLanguage; }
            set { iLanguage = value; }
        }
        /// <summary>
        /// Relations reads and writes the single iRelation string. Repeated dc:relation elements
        /// are not collected; only the last one with content is kept.
        /// </summary>
        public string Relations
        {
            get { return iRelation; }
            set { iRelation = value; }
        }
        public string Rights
        {
            get { return iRights; }
            set { iRights = value; }
        }
        #endregion
    }
}
