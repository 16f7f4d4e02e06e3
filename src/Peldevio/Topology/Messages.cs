using System.Xml;

namespace Peldevio.Topology
{
    /// <summary>
    /// The current track index that the Media service events, as
    /// &lt;CurrentTrackIndex&gt;&lt;Index&gt;2&lt;/Index&gt;&lt;/CurrentTrackIndex&gt;; -1 is no track.
    /// </summary>
    public sealed class MessageCurrentTrackIndex
    {
        public MessageCurrentTrackIndex(string aXml)
        {
            iIndex = MessagePlaylistInsert.Read(MessagePlaylistInsert.Load(aXml), "/CurrentTrackIndex/Index");
        }

        public int Index
        {
            get { return iIndex; }
        }

        private int iIndex;
    }

    /// <summary>
    /// Where and how many tracks went into the playlist, as
    /// &lt;PlaylistInsert&gt;&lt;Index&gt;0&lt;/Index&gt;&lt;Count&gt;3&lt;/Count&gt;&lt;/PlaylistInsert&gt;.
    /// </summary>
    public sealed class MessagePlaylistInsert
    {
        public MessagePlaylistInsert(string aXml)
        {
            XmlDocument doc = Load(aXml);
            iIndex = Read(doc, "/PlaylistInsert/Index");
            iCount = Read(doc, "/PlaylistInsert/Count");
        }

        public int Index
        {
            get { return iIndex; }
        }

        public int Count
        {
            get { return iCount; }
        }

        /// <summary>
        /// Malformed text throws XmlException.
        /// </summary>
        internal static XmlDocument Load(string aXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(aXml);
            return (doc);
        }

        /// <summary>
        /// The whole number at aPath; anything else throws XmlException.
        /// </summary>
        internal static int Read(XmlDocument aDocument, string aPath)
        {
            XmlNode node = aDocument.SelectSingleNode(aPath);
            int value;
            if (node == null || !int.TryParse(node.InnerText, out value))
            {
                throw new XmlException("No whole number at " + aPath + " in " + aDocument.OuterXml);
            }
            return (value);
        }

        private int iIndex;
        private int iCount;
    }

    /// <summary>
    /// Where and how many tracks left the playlist, in the form of MessagePlaylistInsert.
    /// </summary>
    public sealed class MessagePlaylistDelete
    {
        public MessagePlaylistDelete(string aXml)
        {
            XmlDocument doc = MessagePlaylistInsert.Load(aXml);
            iIndex = MessagePlaylistInsert.Read(doc, "/PlaylistDelete/Index");
            iCount = MessagePlaylistInsert.Read(doc, "/PlaylistDelete/Count");
        }

        public int Index
        {
            get { return iIndex; }
        }

        public int Count
        {
            get { return iCount; }
        }

        private int iIndex;
        private int iCount;
    }
}
