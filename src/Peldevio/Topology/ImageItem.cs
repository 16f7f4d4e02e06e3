/*
 * Builds an image item from one XML element by reading seven text fields from its upnp and dc
 * child elements, after Item and UpnpObject have parsed the same node. The constructor runs one
 * child query per field, and each query stores text in a backing field that a read-write property
 * exposes. The namespace manager must map the upnp and dc prefixes. Photo derives from this class
 * and adds its own field.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class ImageItem : Item
    {
        #region Constructor
        /// <summary>
        /// Queries see only direct children of aXmlNode. Fields whose elements are missing keep
        /// their empty-string defaults.
        /// </summary>
        public ImageItem(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // When the same element repeats, each occurrence with a child overwrites the field, so
            // the last one wins.
            XmlNodeList returnedLongDescription = aXmlNode.SelectNodes("upnp:longDescription", aXmlNsMan);
            if (returnedLongDescription != null)
            {
                foreach (XmlNode n in returnedLongDescription)
                {
                    // A self-closing element has no first child and is skipped, leaving any
                    // earlier value in place.
                    if (n.FirstChild != null)
                        iLongDescription = n.FirstChild.Value;
                }
            }

            XmlNodeList returnedStorageMedium = aXmlNode.SelectNodes("upnp:storageMedium", aXmlNsMan);
            if (returnedStorageMedium != null)
            {
                foreach (XmlNode n in returnedStorageMedium)
                {
                    if (n.FirstChild != null)
                        iStorageMedium = n.FirstChild.Value;
                }
            }

            // Rating is kept as the raw text and is not parsed into a number, so any content
            // passes through unchanged.
            XmlNodeList returnedRating = aXmlNode.SelectNodes("upnp:rating", aXmlNsMan);
            if (returnedRating != null)
            {
                foreach (XmlNode n in returnedRating)
                {
                    if (n.FirstChild != null)
                        iRating = n.FirstChild.Value;
                }
            }
            
            XmlNodeList returnedPublisher = aXmlNode.SelectNodes("dc:publisher", aXmlNsMan);
            if (returnedPublisher != null)
            {
                foreach (XmlNode n in returnedPublisher)
                {
                    if (n.FirstChild != null)
                        iPublisher = n.FirstChild.Value;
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

            // Date is stored as the raw dc:date string with no date parsing, so its format is
            // whatever the source XML used.
            XmlNodeList returnedDate = aXmlNode.SelectNodes("dc:date", aXmlNsMan);
            if (returnedDate != null)
            {
                foreach (XmlNode n in returnedDate)
                {
                    if (n.FirstChild != null)
                        iDate = n.FirstChild.Value;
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
        /// Defaults are assigned before the base constructor call and before the queries run, so a
        /// missing element yields "" rather than null.
        /// </summary>
        private string iLongDescription = "";
        private string iStorageMedium = "";
        private string iRating = "";
        private string iPublisher = "";
        private string iDescription = "";
        private string iDate = "";
        private string iRights = "";
        #endregion

        #region Properties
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
        public string Publisher
        {
            get { return iPublisher; }
            set { iPublisher = value; }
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
        public string Rights
        {
            get { return iRights; }
            set { iRights = value; }
        }
        #endregion
    }
}
