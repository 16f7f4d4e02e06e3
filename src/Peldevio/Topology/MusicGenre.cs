/*
 * A music genre that reads nothing beyond what the Genre base constructor parses.
 */
using System.Xml;

namespace Peldevio.Topology
{
    public class MusicGenre : Genre
    {
        #region Constructor
        public MusicGenre(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
        }
        #endregion
    }
}
