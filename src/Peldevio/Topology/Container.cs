/*
 * An UpnpObject subtype whose XML node and namespaces go to the base.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class Container : UpnpObject
    {
        public Container(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
    }
}
