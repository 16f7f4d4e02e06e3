/*
 * A Container subtype that adds nothing and hands its node to the base.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class Album : Container
    {
        public Album(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
    }
}
