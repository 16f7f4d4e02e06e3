// Stand-in for a media server's ContentDirectory service (the server is hardware or another
// program): its objects come from a DIDL-Lite document in which each object names its parentID,
// the root being "0".
using System.Collections.Generic;
using System.Xml;
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.Upnp.Control.Av
{
    public class ServiceContentDirectory : Service
    {
        public ServiceContentDirectory(string aDidlLite)
            : base("urn:upnp-org:serviceId:ContentDirectory", "urn:schemas-upnp-org:service:ContentDirectory", 1)
        {
            iDocument = new XmlDocument();
            iDocument.XmlResolver = null;
            iDocument.LoadXml(aDidlLite);
            iUpdateIds["0"] = 0;
            foreach (XmlElement element in iDocument.DocumentElement.SelectNodes("*"))
            {
                iUpdateIds[element.GetAttribute("id")] = 0;
            }
            Set("SystemUpdateID", iSystemUpdateId);
            Set("ContainerUpdateIDs", "");
        }

        public void Browse(string aObjectId, string aBrowseFlag, string aFilter, uint aStartingIndex, uint aRequestedCount, string aSortCriteria, out string aResult, out uint aNumberReturned, out uint aTotalMatches, out uint aUpdateId)
        {
            Invoke();
            lock (this)
            {
                // Only BrowseDirectChildren is served, so the standard's BrowseMetadata, which
                // returns the named object itself, fails with error 402 here.
                if (aBrowseFlag != "BrowseDirectChildren")
                {
                    throw new ControlRequest.InvokeError(402, "Only BrowseDirectChildren is offered");
                }
                if (!iUpdateIds.ContainsKey(aObjectId))
                {
                    throw new ControlRequest.InvokeError(701, "No such object " + aObjectId);
                }
                XmlDocument result = new XmlDocument();
                result.AppendChild(result.ImportNode(iDocument.DocumentElement, false));
                uint index = 0;
                // The filter and sort criteria are ignored, so children come whole and in document
                // order, whereas the standard lets a caller limit the properties returned and ask
                // for a sort order.
                foreach (XmlElement element in iDocument.DocumentElement.SelectNodes("*"))
                {
                    if (element.GetAttribute("parentID") == aObjectId)
                    {
                        if (index >= aStartingIndex && (aRequestedCount == 0 || index < aStartingIndex + aRequestedCount))
                        {
                            result.DocumentElement.AppendChild(result.ImportNode(element, true));
                        }
                        index++;
                    }
                }
                aResult = result.OuterXml;
                aNumberReturned = (uint)result.DocumentElement.ChildNodes.Count;
                aTotalMatches = index;
                aUpdateId = iUpdateIds[aObjectId];
            }
        }

        /// <summary>
        /// Adds the objects of a DIDL-Lite document, as a server does when it finds new media; each
        /// container they go into gets a new update id, and so does the system.
        /// </summary>
        public void Add(string aDidlLite)
        {
            lock (this)
            {
                XmlDocument added = new XmlDocument();
                added.XmlResolver = null;
                added.LoadXml(aDidlLite);
                List<string> parents = new List<string>();
                foreach (XmlElement element in added.DocumentElement.SelectNodes("*"))
                {
                    iDocument.DocumentElement.AppendChild(iDocument.ImportNode(element, true));
                    iUpdateIds[element.GetAttribute("id")] = 0;
                    string parent = element.GetAttribute("parentID");
                    if (!parents.Contains(parent))
                    {
                        parents.Add(parent);
                    }
                }
                string containerUpdateIds = "";
                foreach (string parent in parents)
                {
                    iUpdateIds[parent]++;
                    containerUpdateIds += (containerUpdateIds == "" ? "" : ",") + parent + "," + iUpdateIds[parent];
                }
                Set("ContainerUpdateIDs", containerUpdateIds);
                Set("SystemUpdateID", ++iSystemUpdateId);
            }
        }

        private XmlDocument iDocument;
        private Dictionary<string, uint> iUpdateIds = new Dictionary<string, uint>();
        private uint iSystemUpdateId;
    }

    public class ServiceContentDirectoryControl
    {
        public ServiceContentDirectoryControl(Service aService, int aTimeoutMs)
        {
            iService = (ServiceContentDirectory)aService;
        }

        public void Browse(string aObjectId, string aBrowseFlag, string aFilter, uint aStartingIndex, uint aRequestedCount, string aSortCriteria, out string aResult, out uint aNumberReturned, out uint aTotalMatches, out uint aUpdateId)
        {
            iService.Browse(aObjectId, aBrowseFlag, aFilter, aStartingIndex, aRequestedCount, aSortCriteria, out aResult, out aNumberReturned, out aTotalMatches, out aUpdateId);
        }

        private ServiceContentDirectory iService;
    }

    public abstract class ServiceContentDirectoryEventHandler
    {
        public abstract void EventSystemUpdateID(uint aValue, uint aSeq);
        public abstract void EventContainerUpdateIDs(string aValue, uint aSeq);
    }
}
