/*
 * Adds a reference id to the shared UpnpObject data, taken from the element's refID attribute once
 * the base constructor has handled the node.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class Item : UpnpObject
    {
        #region Constructor
        public Item(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            // The match is exact and case-sensitive on the qualified name, so a prefixed or
            // differently cased attribute is ignored and RefId stays empty.
            foreach (XmlAttribute attr in aXmlNode.Attributes)
            {
                if (attr.Name == "refID")
                {
                    iRefId = attr.Value;
                }
            }
        }
        #endregion

        #region Fields
        private string iRefId = "";
        #endregion

        #region Properties
        public string RefId
        {
            get { return iRefId; }
            set { iRefId = value;}
        }
        #endregion
    }
}
