/*
 * Reads a video item's metadata from an XML element after the base Item constructor has processed
 * the same node. It takes genre, long description, producer, rating, actor and director from upnp
 * elements, and description, publisher, language and relation from dc elements. Each value is the
 * text of the matching child element, resolved through the given namespace manager. Only one
 * string is kept per field, so repeated elements such as several actors reduce to a single value,
 * and the properties read or overwrite these strings.
 */
using System.Xml;

using Peldevio;

namespace Peldevio.Topology
{
    public class VideoItem : Item
    {
        // parameters
        private string iGenre = "";
        private string iLongDescription = "";
        private string iProducer = "";
        private string iRating = "";
        private string iActor = "";
        private string iDirector = "";
        private string iDescription = "";
        private string iPublisher = "";
        private string iLanguage = "";
        private string iRelation = "";

        /// <summary>
        /// aXmlNsMan must define the upnp and dc prefixes, and each relative path matches only
        /// direct child elements of aXmlNode.
        /// </summary>
        public VideoItem(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {

            XmlNodeList genres = aXmlNode.SelectNodes("upnp:genre", aXmlNsMan);

            if (genres != null)
            {
                foreach (XmlNode n in genres)
                {
                    // Each genre element with a child overwrites iGenre, so for genres Drama then
                    // Comedy the field ends as Comedy; empty elements are skipped.
                    if (n.FirstChild != null)
                    {
                        iGenre = n.FirstChild.Value;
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

            XmlNodeList producers = aXmlNode.SelectNodes("upnp:producer", aXmlNsMan);

            if (producers != null)
                foreach (XmlNode n in producers)
                {
                    if (n.FirstChild != null)
                    {
                        iProducer = n.FirstChild.Value;
                    }
                }

            XmlNodeList ratings = aXmlNode.SelectNodes("upnp:rating", aXmlNsMan);
            if (ratings != null)
                foreach (XmlNode n in ratings)
                {
                    if (n.FirstChild != null)
                    {
                        iRating = n.FirstChild.Value;
                    }
                }

            // With several actors listed, only the text of the last one with content is kept in
            // iActor.
            XmlNodeList actors = aXmlNode.SelectNodes("upnp:actor", aXmlNsMan);

            if (actors != null)
                foreach (XmlNode n in actors)
                {
                    if (n.FirstChild != null)
                    {
                        iActor = n.FirstChild.Value;
                    }
                }

            XmlNodeList directors = aXmlNode.SelectNodes("upnp:director", aXmlNsMan);

            if (directors != null)
                foreach (XmlNode n in directors)
                {
                    if (n.FirstChild != null)
                    {
                        iDirector = n.FirstChild.Value;
                    }
                }


            // dc:description is held apart from upnp:longDescription, so both can be set from the
            // same element.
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

            XmlNodeList languages = aXmlNode.SelectNodes("dc:language", aXmlNsMan);

            if (languages != null)
                foreach (XmlNode n in languages)
                {
                    if (n.FirstChild != null)
                    {
                        iLanguage = n.FirstChild.Value;
                    }
                }

            XmlNodeList relations = aXmlNode.SelectNodes("dc:relation", aXmlNsMan);
            if (relations != null)
                foreach (XmlNode n in relations)
                {
                    if (n.FirstChild != null)
                    {
                        iRelation = n.FirstChild.Value;
                    }
                }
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

        public string Producer
        {
            get { return iProducer; }
            set { iProducer = value; }
        }

        public string Rating
        {
            get { return iRating; }
            set { iRating = value; }
        }

        /// <summary>
        /// Returns one actor string, the last one parsed or set, not a list of actors.
        /// </summary>
        public string Actor
        {
            get { return iActor; }
            set { iActor = value; }
        }

        public string Director
        {
            get { return iDirector; }
            set { iDirector = value; }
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
        /// The setters take any string, including null, and replace the parsed value without
        /// checks.
        /// </summary>
        public string Relations
        {
            get { return iRelation; }
            set { iRelation = value; }
        }
    }
}
