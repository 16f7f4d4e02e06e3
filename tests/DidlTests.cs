/*
 * Checks how UpnpObjectFactory turns DIDL-Lite into typed objects and how PlaylistToXml writes
 * them out. Create takes whole DIDL-Lite text, picks a class for each item or container from its
 * upnp:class, and fills the fields that class has. ItemCreate and ContainerCreate work on one
 * node, with a namespace manager the caller sets up. Every failure to find a class, including text
 * that is not DIDL-Lite at all, is expected as UpnpClassError. A track's own Xml and the metadata
 * written into a playlist are both read back through Create, so reading and writing are checked
 * against each other.
 */
using System.Collections.Generic;
using System.Xml;
using Peldevio.Topology;
using Xunit;

namespace PeldevioTests
{
    public class DidlTests
    {
        [Fact]
        public void CreateGivesEachClassWithItsFields()
        {
            // Each element has a different class and a field that only that class carries, so a
            // wrong class choice shows up as a wrong type or a missing value.
            List<UpnpObject> objects = UpnpObjectFactory.Create(Helpers.Didl(
                "<item id=\"t\" parentID=\"0\"><dc:title>Song</dc:title><upnp:class>object.item.audioItem.musicTrack</upnp:class>" +
                "<upnp:artist>Band</upnp:artist><upnp:album>Record</upnp:album><upnp:genre>Rock</upnp:genre>" +
                "<res protocolInfo=\"http-get:*:audio/mpeg:*\">http://s/t.mp3</res></item>" +
                "<item id=\"r\"><dc:title>Radio</dc:title><upnp:class>object.item.audioItem.audioBroadcast</upnp:class><upnp:radioCallSign>KXYZ</upnp:radioCallSign></item>" +
                "<item id=\"b\"><dc:title>Book</dc:title><upnp:class>object.item.audioItem.audioBook</upnp:class><upnp:producer>Reader</upnp:producer></item>" +
                "<item id=\"v\"><dc:title>Film</dc:title><upnp:class>object.item.videoItem</upnp:class><upnp:director>Someone</upnp:director></item>" +
                "<item id=\"p\"><dc:title>Photo</dc:title><upnp:class>object.item.imageItem.photo</upnp:class><upnp:album>Holiday</upnp:album></item>" +
                "<item id=\"x\"><dc:title>Text</dc:title><upnp:class>object.item.textItem</upnp:class><upnp:author>Writer</upnp:author></item>" +
                "<item id=\"l\"><dc:title>List</dc:title><upnp:class>object.item.playlistItem</upnp:class><upnp:artist>Various</upnp:artist></item>" +
                "<container id=\"m\"><dc:title>Album</dc:title><upnp:class>object.container.album.musicAlbum</upnp:class><upnp:albumArtURI>http://s/art.jpg</upnp:albumArtURI></container>" +
                "<container id=\"a\"><dc:title>Artist</dc:title><upnp:class>object.container.person.musicArtist</upnp:class><upnp:genre>Jazz</upnp:genre></container>" +
                "<container id=\"g\"><dc:title>Genre</dc:title><upnp:class>object.container.genre.musicGenre</upnp:class></container>" +
                "<container id=\"s\"><dc:title>Disk</dc:title><upnp:class>object.container.storageVolume</upnp:class><upnp:storageTotal>100</upnp:storageTotal></container>"));

            // Eleven elements go in and eleven objects come out, in document order; the indexes
            // below rely on that order.
            Assert.Equal(11, objects.Count);
            MusicTrack track = Assert.IsType<MusicTrack>(objects[0]);
            Assert.Equal("t", track.Id);
            Assert.Equal("Song", track.Title);
            Assert.Equal("Band", track.Artist);
            Assert.Equal("Record", track.Album);
            Assert.Equal("Rock", track.Genre);
            // The res element gives the URI from its text and the protocolInfo from its attribute.
            Assert.Equal("http://s/t.mp3", track.Res[0].Uri);
            Assert.Equal("http-get:*:audio/mpeg:*", track.Res[0].ProtocolInfo);
            Assert.Equal("KXYZ", Assert.IsType<AudioBroadcast>(objects[1]).RadioCallSign);
            Assert.Equal("Reader", Assert.IsType<AudioBook>(objects[2]).Producer);
            Assert.Equal("Someone", Assert.IsType<VideoItem>(objects[3]).Director);
            Assert.Equal("Holiday", Assert.IsType<Photo>(objects[4]).Album);
            Assert.Equal("Writer", Assert.IsType<TextItem>(objects[5]).Author);
            Assert.Equal("Various", Assert.IsType<PlaylistItem>(objects[6]).Artist);
            Assert.Equal("http://s/art.jpg", Assert.IsType<MusicAlbum>(objects[7]).AlbumArtUri);
            Assert.Equal("Jazz", Assert.IsType<MusicArtist>(objects[8]).Genre);
            Assert.IsType<MusicGenre>(objects[9]);
            // storageTotal comes back as the number 100, not as text.
            Assert.Equal(100, Assert.IsType<StorageVolume>(objects[10]).StorageTotal);

            // An object's Xml reads back as the same object.
            MusicTrack again = Assert.IsType<MusicTrack>(UpnpObjectFactory.Create(track.Xml)[0]);
            Assert.Equal("Song", again.Title);
            Assert.Equal("Band", again.Artist);
            Assert.Equal("http://s/t.mp3", again.Res[0].Uri);
        }

        [Fact]
        public void AnUnknownClassOrTextThatIsNoDidlIsAClassError()
        {
            // Unlike the subclasses in a later test, object.thing has no item or container class
            // above it to fall back to.
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.Create(Helpers.Didl("<item id=\"q\"><upnp:class>object.thing</upnp:class></item>")); });
            // Empty text, plain text, and well-formed XML with some other root all give
            // UpnpClassError rather than an XML exception.
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.Create(""); });
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.Create("NOT_IMPLEMENTED"); });
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.Create("<Other/>"); });
        }

        [Fact]
        public void ASubclassGetsItsNearestKnownClass()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Helpers.Didl("<item id=\"1\"><upnp:class>object.item.videoItem.movie</upnp:class></item>" +
                "<container id=\"2\"><upnp:class>object.container.playlistContainer</upnp:class></container>"));
            // ItemCreate and ContainerCreate take one node and a namespace manager from the
            // caller. For that reason the test parses the document itself and binds the DIDL-Lite,
            // upnp and Dublin Core namespaces.
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ns", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
            ns.AddNamespace("upnp", "urn:schemas-upnp-org:metadata-1-0/upnp/");
            ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
            // The item is the document's first child and the container is its last.
            XmlNode item = doc.DocumentElement.FirstChild;
            XmlNode container = doc.DocumentElement.LastChild;

            // Assert.IsType wants the exact type. A movie therefore becomes exactly a VideoItem,
            // and a playlistContainer becomes a plain Container with no subclass.
            Assert.IsType<VideoItem>(UpnpObjectFactory.ItemCreate(item, ns));
            Assert.IsType<Container>(UpnpObjectFactory.ContainerCreate(container, ns));
            // An item class is no container, and the other way round.
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.ContainerCreate(item, ns); });
            Assert.Throws<UpnpClassError>(delegate { UpnpObjectFactory.ItemCreate(container, ns); });
        }

        [Fact]
        public void PlaylistToXmlWritesEachTracksFirstUriAndItsMetadata()
        {
            List<Item> items = new List<Item>();
            // The title is written escaped as A &amp; B, so the parsed title is A & B.
            foreach (UpnpObject upnpObject in UpnpObjectFactory.Create(Helpers.Didl(Helpers.Track("a", "0", "A &amp; B", "audio/mpeg", "0:01:00"))))
            {
                items.Add((Item)upnpObject);
            }
            XmlDocument doc = new XmlDocument();
            // Convert must give well-formed XML, or LoadXml throws here.
            doc.LoadXml(PlaylistToXml.Convert(items));

            Assert.Equal("http://server/a", doc.SelectSingleNode("/PlaylistData/Track/Uri").InnerText);
            // InnerText undoes the XML escaping of the MetaData element, and the result parses
            // again as DIDL-Lite. This shows that the metadata sits in the playlist as text.
            Item back = (Item)UpnpObjectFactory.Create(doc.SelectSingleNode("/PlaylistData/Track/MetaData").InnerText)[0];
            // The title comes through the playlist with its ampersand intact.
            Assert.Equal("A & B", back.Title);
        }
    }
}
