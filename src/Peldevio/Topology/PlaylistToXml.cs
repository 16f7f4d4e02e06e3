/*
 * Serialises tracks into a PlaylistData document with one Track element per item, holding the URI
 * of its first resource and its metadata XML. The metadata goes in as inner text, so it is escaped
 * rather than nested. An empty list gives an empty PlaylistData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Peldevio.Upnp;

namespace Peldevio.Topology
{
    internal sealed class PlaylistToXml
    {
        public PlaylistToXml()
        {
        }

        public static string Convert(List<Item> aTracks)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement playlistDataNode = doc.CreateElement("PlaylistData");

            foreach (Item item in aTracks)
            {
                XmlElement trackNode = doc.CreateElement("Track");

                XmlElement uriNode = doc.CreateElement("Uri");
                // Each item needs at least one resource; only the first URI is used.
                uriNode.InnerText = item.Res[0].Uri;
                XmlElement metadataNode = doc.CreateElement("MetaData");
                metadataNode.InnerText = item.Xml;

                trackNode.AppendChild(uriNode);
                trackNode.AppendChild(metadataNode);

                playlistDataNode.AppendChild(trackNode);
            }

            doc.AppendChild(playlistDataNode);

            return (doc.OuterXml);
        }
    }
}
