/*
 * Reads a text item's metadata from an XML element after the base Item constructor has processed
 * the same node. It takes author, protection, long description, storage medium and rating from
 * upnp elements, and description, publisher, contributor, date, relation, language and rights from
 * dc elements. Each field is filled in turn from the text of its matching child element, found
 * through the upnp and dc prefixes in the supplied namespace manager. The properties simply return
 * or replace the stored strings, and nothing is parsed or validated.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class TextItem : Item
    {
        // parameters
        private string iAuthor = "";
        private string iProtection = "";
        private string iLongDescription = "";
        private string iStorageMedium = "";
        private string iRating = "";
        private string iDescription = "";
        private string iPublisher = "";
        private string iContributor = "";
        private string iDate = "";
        private string iRelation = "";
        private string iLanguage = "";
        private string iRights = "";

        /// <summary>
        /// Both prefixes must be declared in aXmlNsMan, and each relative path looks only at direct
        /// children of aXmlNode. The lookups run in field order, with none depending on another.
        /// </summary>
        public TextItem(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList authors = aXmlNode.SelectNodes("upnp:author", aXmlNsMan);

            if (authors != null)
            {
                foreach (XmlNode n in authors)
                {
                    // If more than one author element carries text, each overwrites the last, so
                    // the final author in document order is kept; an element with no child node
                    // leaves the earlier value.
                    if (n.FirstChild != null)
                    {
                        // FirstChild.Value is the text of a text child, but it is null when the
                        // first child is an element, and the field then ends up null.
                        iAuthor = n.FirstChild.Value;
                    }
                }
            }

            XmlNodeList protections = aXmlNode.SelectNodes("upnp:protection", aXmlNsMan);

            if (protections != null)
            {
                foreach (XmlNode n in protections)
                {
                    if (n.FirstChild != null)
                    {
                        iProtection = n.FirstChild.Value;
                    }
                }
            }

            XmlNodeList longDescs = aXmlNode.SelectNodes("upnp:longDescription", aXmlNsMan);

            if (longDescs != null)
                foreach (XmlNode n in longDescs)
                {
                    if (n.FirstChild != null)
                    {
                        iLongDescription = n.FirstChild.Value;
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

            // The rating is stored verbatim, so "4" stays the string "4".
            XmlNodeList ratings = aXmlNode.SelectNodes("upnp:rating", aXmlNsMan);
            if (ratings != null)
                foreach (XmlNode n in ratings)
                {
                    if (n.FirstChild != null)
                    {
                        iRating = n.FirstChild.Value;
                    }
                }

            XmlNodeList descriptions = aXmlNode.SelectNodes("dc:description", aXmlNsMan);

            if (descriptions != null)
                foreach (XmlNode n in descriptions)
                {
                    if (n.FirstChild != null)
                    {
                        iDescription = n.FirstChild.Value;
                    }
                }

            XmlNodeList publishers = aXmlNode.SelectNodes("dc:publisher", aXmlNsMan);

            if (publishers != null)
                foreach (XmlNode n in publishers)
                {
                    if (n.FirstChild != null)
                    {
                        iPublisher = n.FirstChild.Value;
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

            // Several dc:relation elements collapse to the last one with content, even though the
            // property reading it is named Relations.
            XmlNodeList relations = aXmlNode.SelectNodes("dc:relation", aXmlNsMan);
            if (relations != null)
                foreach (XmlNode n in relations)
                {
                    if (n.FirstChild != null)
                    {
                        iRelation = n.FirstChild.Value;
                    }
                }

            // Language is kept as the raw element text, with no change to its case or format.
            XmlNodeList languages = aXmlNode.SelectNodes("dc:language", aXmlNsMan);

            if (languages != null)
                foreach (XmlNode n in languages)
                {
                    if (n.FirstChild != null)
                    {
                        iLanguage = n.FirstChild.Value;
                    }
                }

            XmlNodeList rights = aXmlNode.SelectNodes("dc:rights", aXmlNsMan);
            if (rights != null)
                foreach (XmlNode n in rights)
                {
                    if (n.FirstChild != null)
                    {
                        iRights = n.FirstChild.Value;
                    }
                }
        }

        public string Author
        {
            get { return iAuthor; }
            set { iAuthor = value; }
        }

        public string Protection
        {
            get { return iProtection; }
            set { iProtection = value; }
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

        public string Rating
        {
            get { return iRating; }
            set { iRating = value; }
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
        /// Returns the single stored relation string, not a list.
        /// </summary>
        public string Relations
        {
            get { return iRelation; }
            set { iRelation = value; }
        }

        public string Language
        {
            get { return iLanguage; }
            set { iLanguage = value; }
        }

        /// <summary>
        /// The setters replace the parsed value with any string, including null, without checks.
        /// </summary>
        public string Rights
        {
            get { return iRights; }
            set { iRights = value; }
        }
    }
}
