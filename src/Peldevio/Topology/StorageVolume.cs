/*
 * Builds a storage volume from an XML element by parsing total, used and free counts as longs and
 * keeping the storage medium as text. The constructor runs one query per field over direct upnp
 * children, after the Container constructor has parsed the same node. The namespace manager must
 * map the upnp prefix.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class StorageVolume : Container
    {
        #region Constructor
        public StorageVolume(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // long.Parse throws FormatException for non-numeric text and OverflowException past
            // long's range, so bad input stops construction. The last matching element wins.
            XmlNodeList returnedTotal = aXmlNode.SelectNodes("upnp:storageTotal", aXmlNsMan);
            if (returnedTotal != null)
            {
                foreach (XmlNode n in returnedTotal)
                {
                    if (n.FirstChild != null)
                        iStorageTotal = long.Parse(n.FirstChild.Value);
                }
            }
            // The three counts are parsed independently, and nothing checks that they agree. For
            // example, total 100, used 30 and free 80 are all stored as given.
            XmlNodeList returnedUsed = aXmlNode.SelectNodes("upnp:storageUsed", aXmlNsMan);
            if (returnedUsed != null)
            {
                foreach (XmlNode n in returnedUsed)
                {
                    if (n.FirstChild != null)
                        iStorageUsed= long.Parse(n.FirstChild.Value);
                }
            }

            XmlNodeList returnedFree = aXmlNode.SelectNodes("upnp:storageFree", aXmlNsMan);
            if (returnedFree != null)
            {
                foreach (XmlNode n in returnedFree)
                {
                    if (n.FirstChild != null)
                        iStorageFree = long.Parse(n.FirstChild.Value);
                }
            }

            // The medium is stored as raw text. An empty element is skipped.
            XmlNodeList returnedMedium = aXmlNode.SelectNodes("upnp:storageMedium", aXmlNsMan);
            if (returnedMedium != null)
            {
                foreach (XmlNode n in returnedMedium)
                {
                    if (n.FirstChild != null)
                        iStorageMedium = n.FirstChild.Value;
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// A count whose element is absent stays 0, so a zero cannot be told apart from a missing
        /// value.
        /// </summary>
        private long iStorageTotal = 0;
        private long iStorageUsed = 0;
        private long iStorageFree = 0;
        private string iStorageMedium = "";
        #endregion

        #region Properties
        public long StorageTotal
        {
            get { return iStorageTotal; }
            set { iStorageTotal = value; }
        }
        public long StorageUsed
        {
            get { return iStorageUsed; }
            set { iStorageUsed = value; }
        }
        public long StorageFree
        {
            get { return iStorageFree; }
            set { iStorageFree = value; }
        }
        public string StorageMedium
        {
            get { return iStorageMedium; }
            set { iStorageMedium = value; }
        }
        #endregion
    }
}
