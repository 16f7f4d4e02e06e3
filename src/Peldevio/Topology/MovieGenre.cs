/*
 * A movie genre that reads nothing beyond what the Genre base constructor parses.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class MovieGenre : Genre
    {
        #region Constructor
        public MovieGenre(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
        #endregion
    }
}
