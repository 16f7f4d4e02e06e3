/*
 * Reads a DIDL-Lite container or item node: its id attribute, its dc:title and each res element,
 * found through the prefixes the caller's namespace manager maps. The node is also copied under a
 * new DIDL-Lite root, so Xml holds a complete document describing just this one object.
 */
using System.Collections.Generic;
using System.Xml;

namespace Peldevio.Topology
{
    /// <summary>
    /// Base of every DIDL-Lite object: its id, title and resources, and the object as a DIDL-Lite
    /// document of its own.
    /// </summary>
    public class UpnpObject
    {
        public const string kNsDidl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        public const string kNsUpnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
        public const string kNsDc = "http://purl.org/dc/elements/1.1/";

        /// <summary>
        /// One res element: the URI it holds and its protocolInfo attribute.
        /// </summary>
        public class Resource
        {
            public Resource(string aUri, string aProtocolInfo)
            {
                iUri = aUri;
                iProtocolInfo = aProtocolInfo;
            }

            public string Uri
            {
                get { return iUri; }
            }

            public string ProtocolInfo
            {
                get { return iProtocolInfo; }
            }

            private string iUri;
            private string iProtocolInfo;
        }

        public UpnpObject(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
        {
            // A missing id attribute or dc:title leaves the empty-string default.
            XmlAttribute id = aXmlNode.Attributes["id"];
            if (id != null)
            {
                iId = id.Value;
            }
            XmlNode title = aXmlNode.SelectSingleNode("dc:title", aXmlNsMan);
            if (title != null)
            {
                iTitle = title.InnerText;
            }
            // The ns and dc prefixes must be mapped by the caller, as UpnpObjectFactory's
            // NamespaceManager does. Resources are kept in document order.
            foreach (XmlNode res in aXmlNode.SelectNodes("ns:res", aXmlNsMan))
            {
                XmlAttribute protocolInfo = res.Attributes["protocolInfo"];
                // A res element without a protocolInfo attribute gets an empty string.
                iRes.Add(new Resource(res.InnerText, protocolInfo != null ? protocolInfo.Value : ""));
            }

            XmlDocument doc = new XmlDocument();
            XmlElement didl = doc.CreateElement("DIDL-Lite", kNsDidl);
            didl.SetAttribute("xmlns:dc", kNsDc);
            didl.SetAttribute("xmlns:upnp", kNsUpnp);
            // The node belongs to another document, so it is deep-imported first, bringing its
            // attributes, children and text along.
            didl.AppendChild(doc.ImportNode(aXmlNode, true));
            doc.AppendChild(didl);
            iXml = doc.OuterXml;
        }

        public string Id
        {
            get { return iId; }
        }

        public string Title
        {
            get { return iTitle; }
            // Setting Title does not change Xml, which keeps the title read at construction.
            set { iTitle = value; }
        }

        public List<Resource> Res
        {
            get { return iRes; }
        }

        public string Xml
        {
            get { return iXml; }
        }

        private string iId = "";
        private string iTitle = "";
        private List<Resource> iRes = new List<Resource>();
        private string iXml;
    }
}
