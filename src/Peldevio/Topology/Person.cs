/*
 * Adds nothing to Container; the factory builds it for object.container.person.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class Person : Container
    {
        public Person(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
    }
}
