/*
 * Turns DIDL-Lite text, or single nodes, into objects of the UpnpObject classes. Create parses a
 * document and hands each container or item element under the root to ContainerCreate or
 * ItemCreate. Those read upnp:class and shorten it one dotted part at a time until a class they
 * know matches. CreateItemFromUri and CreateItemFromNull build a one-item document in memory and
 * pass its root to ItemCreate. Every XPath here uses the ns, upnp and dc prefixes set up by
 * NamespaceManager.
 */
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace Peldevio.Topology
{
    /// <summary>
    /// Builds the class that an object's upnp:class names, or the nearest known class above it:
    /// object.item.videoItem.movie gives a VideoItem.
    /// </summary>
    public static class UpnpObjectFactory
    {
        public static Item ItemCreate(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
        {
            string upnpClass = UpnpClass(aXmlNode, aXmlNsMan);
            // For object.item.audioItem.custom the loop tries that name, which has no case, and
            // then object.item.audioItem, returning an AudioItem. An empty class skips the loop
            // entirely.
            for (string known = upnpClass; known.Length > 0; known = Parent(known))
            {
                switch (known)
                {
                    case "object.item": return new Item(aXmlNode, aXmlNsMan);
                    case "object.item.audioItem": return new AudioItem(aXmlNode, aXmlNsMan);
                    case "object.item.audioItem.musicTrack": return new MusicTrack(aXmlNode, aXmlNsMan);
                    case "object.item.audioItem.audioBroadcast": return new AudioBroadcast(aXmlNode, aXmlNsMan);
                    case "object.item.audioItem.audioBook": return new AudioBook(aXmlNode, aXmlNsMan);
                    case "object.item.videoItem": return new VideoItem(aXmlNode, aXmlNsMan);
                    case "object.item.imageItem": return new ImageItem(aXmlNode, aXmlNsMan);
                    case "object.item.imageItem.photo": return new Photo(aXmlNode, aXmlNsMan);
                    case "object.item.textItem": return new TextItem(aXmlNode, aXmlNsMan);
                    case "object.item.playlistItem": return new PlaylistItem(aXmlNode, aXmlNsMan);
                }
            }
            // Also reached for a container class: object.container.x shortens to object.container
            // and then object, and neither is an item case.
            throw new UpnpClassError("Not an item class: " + upnpClass);
        }

        public static Container ContainerCreate(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
        {
            string upnpClass = UpnpClass(aXmlNode, aXmlNsMan);
            for (string known = upnpClass; known.Length > 0; known = Parent(known))
            {
                switch (known)
                {
                    case "object.container": return new Container(aXmlNode, aXmlNsMan);
                    case "object.container.album": return new Album(aXmlNode, aXmlNsMan);
                    case "object.container.album.musicAlbum": return new MusicAlbum(aXmlNode, aXmlNsMan);
                    case "object.container.album.photoAlbum": return new PhotoAlbum(aXmlNode, aXmlNsMan);
                    case "object.container.genre": return new Genre(aXmlNode, aXmlNsMan);
                    case "object.container.genre.musicGenre": return new MusicGenre(aXmlNode, aXmlNsMan);
                    case "object.container.genre.movieGenre": return new MovieGenre(aXmlNode, aXmlNsMan);
                    case "object.container.person": return new Person(aXmlNode, aXmlNsMan);
                    case "object.container.person.musicArtist": return new MusicArtist(aXmlNode, aXmlNsMan);
                    case "object.container.storageFolder": return new StorageFolder(aXmlNode, aXmlNsMan);
                    case "object.container.storageVolume": return new StorageVolume(aXmlNode, aXmlNsMan);
                }
            }
            throw new UpnpClassError("Not a container class: " + upnpClass);
        }

        /// <summary>
        /// Each container and item of a DIDL-Lite document, in document order.
        /// </summary>
        public static List<UpnpObject> Create(string aXml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities named in the text are not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(aXml);
            }
            catch (XmlException e)
            {
                // Parse errors are reported as UpnpClassError, as are the wrong-root and
                // unknown-class cases.
                throw new UpnpClassError("Not a DIDL-Lite document: " + e.Message);
            }
            XmlNamespaceManager ns = NamespaceManager(doc);
            // The root must be DIDL-Lite in the DIDL-Lite namespace; a root named DIDL-Lite with
            // no namespace also fails here.
            if (doc.SelectSingleNode("/ns:DIDL-Lite", ns) == null)
            {
                throw new UpnpClassError("Not a DIDL-Lite document: " + doc.DocumentElement.Name);
            }
            List<UpnpObject> objects = new List<UpnpObject>();
            // Only direct children of the root are examined, and any element other than container
            // or item is skipped.
            foreach (XmlNode node in doc.SelectNodes("/ns:DIDL-Lite/*", ns))
            {
                if (node.LocalName == "container")
                {
                    objects.Add(ContainerCreate(node, ns));
                }
                else if (node.LocalName == "item")
                {
                    objects.Add(ItemCreate(node, ns));
                }
            }
            return (objects);
        }

        public static Item CreateItemFromUri(string aUri)
        {
            // Escaping keeps markup characters in the URI from breaking the fragment: a&b becomes
            // a&amp;b in the text and reads back as a&b.
            string uri = SecurityElement.Escape(aUri);
            // The same escaped URI serves as the title and as the one res, which has no
            // protocolInfo and so reads back with an empty protocol info.
            return (CreateItem("<dc:title>" + uri + "</dc:title><ns:res>" + uri + "</ns:res>"));
        }

        public static Item CreateItemFromNull()
        {
            // Gives an item with an empty title and no resources.
            return (CreateItem("<dc:title></dc:title>"));
        }

        private static Item CreateItem(string aFields)
        {
            XmlDocument doc = new XmlDocument();
            // The prefixes are declared on the element itself so the fragment's dc and ns names
            // resolve. The class is fixed as object.item, so ItemCreate returns a plain Item.
            doc.LoadXml("<ns:item id=\"\" parentID=\"\" xmlns:ns=\"" + UpnpObject.kNsDidl + "\" xmlns:dc=\"" + UpnpObject.kNsDc +
                "\" xmlns:upnp=\"" + UpnpObject.kNsUpnp + "\">" + aFields + "<upnp:class>object.item</upnp:class></ns:item>");
            return (ItemCreate(doc.DocumentElement, NamespaceManager(doc)));
        }

        private static XmlNamespaceManager NamespaceManager(XmlDocument aDocument)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(aDocument.NameTable);
            ns.AddNamespace("ns", UpnpObject.kNsDidl);
            ns.AddNamespace("upnp", UpnpObject.kNsUpnp);
            ns.AddNamespace("dc", UpnpObject.kNsDc);
            return (ns);
        }

        private static string UpnpClass(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
        {
            XmlNode upnpClass = aXmlNode.SelectSingleNode("upnp:class", aXmlNsMan);
            // Trimming lets whitespace around the class text still match. A missing class gives an
            // empty string, which both create methods reject.
            return (upnpClass != null ? upnpClass.InnerText.Trim() : "");
        }

        private static string Parent(string aUpnpClass)
        {
            int dot = aUpnpClass.LastIndexOf('.');
            // Parent of object.item.videoItem is object.item; a name with no dot gives an empty
            // string, which ends the loops above.
            return (dot < 0 ? "" : aUpnpClass.Substring(0, dot));
        }
    }
}
