/*
 * Supplies list rows for one content directory container by browsing it through
 * ModelServiceContentDirectory. Count comes from the totalMatches of each successful browse. Entry
 * and Entries fetch rows on demand and turn failures into placeholder rows whose URI is the error
 * text. Most failures restart a one-shot 5 s timer. Its handler, RefreshCache, reads the count
 * again and asks the list given to SetList to refresh, so rows left by a failure are fetched again
 * later.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Peldevio.Gui;
using Peldevio.Gui.Resources;
using Peldevio.Gui.Scenegraph;
using Peldevio.Upnp;
using Peldevio.Upnp.Control.Av;
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.Topology
{
    internal sealed class ListNasDirectory : IListEntryProvider, IDisposable
    {
        /// <summary>
        /// aID is the container whose direct children are listed; it is passed unchanged to every
        /// Browse.
        /// </summary>
        public ListNasDirectory(ModelServiceContentDirectory aModelServiceContentDirectory, string aID)
        {
            iID = aID;
            iModelServiceContentDirectory = aModelServiceContentDirectory;

            iRefreshTimer = new Timer();
            iRefreshTimer.Interval = 5000; // 5s
            iRefreshTimer.Elapsed += new EventHandler(RefreshCache);
            // One-shot: it fires once per start, so a further retry only happens when a later
            // failure starts it again.
            iRefreshTimer.AutoReset = false;

            // The constructor makes a network call. If it fails, Count stays 0 until a later
            // browse succeeds; the retry that a failure schedules reads the count again.
            GetCount();
        }

        /// <summary>
        /// As fresh as the last successful browse, or 1 after an access-denied reply.
        /// </summary>
        public uint Count
        {
            get
            {
                return (iCount);
            }
        }

        /// <summary>
        /// Only stops the retry timer; the content directory model is not released here.
        /// </summary>
        public void Dispose()
        {
            iRefreshTimer.Stop();
        }

        #region IListEntryProvider Members

        /// <summary>
        /// Must be called before the first retry fires, since RefreshCache calls Refresh on this
        /// list.
        /// </summary>
        public void SetList(IList aList)
        {
            iList = aList;
        }

        #endregion

        private void GetCount()
        {
            try
            {
                string result;
                uint numberReturned;
                uint totalMatches;
                uint updateId;
                // Asks for one child starting at 0 only to read totalMatches; the returned result
                // is not parsed.
                iModelServiceContentDirectory.Browse(iID, "BrowseDirectChildren", "*", 0, 1, "", out result, out numberReturned, out totalMatches, out updateId);
                iCount = totalMatches;
            }
            catch (ControlRequest.InvokeError e)
            {
                Console.WriteLine("ListNasDirectory.GetCount:\n" + e);
                // On access denied, Count becomes 1 so the list has a single row to show the
                // "Access denied" entry. Other InvokeError codes leave the count unchanged and
                // schedule a retry, as a server still scanning answers "no such object".
                if (e.Error == 801)
                {
                    // access denied
                    iCount = 1;
                }
                else
                {
                    // Stopping before starting restarts the one-shot retry timer rather than
                    // leaving an earlier countdown running.
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                // A request that fails outright, rather than returning an error code, is retried
                // the same way.
                Console.WriteLine("ListNasDirectory.GetCount:\n" + e);
                iRefreshTimer.Stop();
                iRefreshTimer.Start();
            }
        }

        public IListable Entry(uint aIndex)
        {
            try
            {
                string result;
                uint numberReturned;
                uint totalMatches;
                uint updateId;
                // Fetches only the child at aIndex; each successful call also refreshes Count from
                // totalMatches.
                iModelServiceContentDirectory.Browse(iID, "BrowseDirectChildren", "*", aIndex, 1, "", out result, out numberReturned, out totalMatches, out updateId);
                iCount = totalMatches;
                List<IListable> entries = ParseBrowseResult(result);
                Assert.Check(entries.Count == 1);
                return (entries[0]);
            }
            catch (ControlRequest.InvokeError e)
            {
                Console.WriteLine("ListNasDirectory.Entry:\n" + e);

                if (e.Error == 801)
                {
                    // access denied
                    iCount = 1;
                    // Access denied returns a row without restarting the timer, so no retry
                    // follows from this case.
                    return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Access denied")));
                }
                else if (e.Error == 701)
                {
                    // no such object - media server will be scanning
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    // The returned row is an item built from the message text, not a real child.
                    // The timer restart means the list is asked to read entries again about 5 s
                    // later.
                    return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("No such object")));
                }
                else if (e.Error == 720)
                {
                    // cannot process the request - media server probably shut down
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Cannot process the request")));
                }
                else
                {
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Server error")));
                }
            }
            catch (ControlRequest.InvokeFailed e)
            {
                Console.WriteLine("ListNasDirectory.Entry:\n" + e);
                iRefreshTimer.Stop();
                iRefreshTimer.Start();
                return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Server error")));
            }
            catch (Exception e)
            {
                // Any other failure, including a result that fails to load as XML in
                // ParseBrowseResult, also shows "Server error" and schedules a retry.
                Console.WriteLine("ListNasDirectory.Entry:\n" + e);
                iRefreshTimer.Stop();
                iRefreshTimer.Start();
                return (new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Server error")));
            }
        }

        public List<IListable> Entries(uint aStartIndex, uint aCount)
        {
            try
            {
                string result;
                uint numberReturned;
                uint totalMatches;
                uint updateId;
                // One browse covers the whole range. The returned list has as many entries as were
                // parsed, which can be fewer than aCount.
                iModelServiceContentDirectory.Browse(iID, "BrowseDirectChildren", "*", aStartIndex, aCount, "", out result, out numberReturned, out totalMatches, out updateId);
                iCount = totalMatches;

                return (ParseBrowseResult(result));
            }
            catch (ControlRequest.InvokeError e)
            {
                Console.WriteLine("ListNasDirectory.Entries:\n" + e);

                List<IListable> list = new List<IListable>();
                if (e.Error == 801)
                {
                    // access denied
                    iCount = 1;
                    // Access denied gives a single row whatever aCount is, matching the Count of 1
                    // set above; no retry is scheduled.
                    list.Add(new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Access denied")));
                    return (list);
                }
                else if (e.Error == 701)
                {
                    // no such object - media server will be scanning
                    for (uint i = 0; i < aCount; i++)
                    {
                        // Fills every requested slot, so the caller still gets aCount rows.
                        list.Add(new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("No such object")));
                    }
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    return (list);
                }
                else if (e.Error == 720)
                {
                    // cannot process the request - media server probably shut down
                    for (uint i = 0; i < aCount; i++)
                    {
                        list.Add(new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Cannot process the request")));
                    }
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    return (list);
                }
                else
                {
                    for (uint i = 0; i < aCount; i++)
                    {
                        list.Add(new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Server error")));
                    }
                    iRefreshTimer.Stop();
                    iRefreshTimer.Start();
                    return (list);
                }
            }
            catch (Exception e)
            {
                // This catch also takes InvokeFailed and XML load errors from ParseBrowseResult,
                // giving aCount "Server error" rows and a retry.
                Console.WriteLine("ListNasDirectory.Entries:\n" + e);

                List<IListable> list = new List<IListable>();
                for (uint i = 0; i < aCount; i++)
                {
                    list.Add(new ListableUpnpObject(UpnpObjectFactory.CreateItemFromUri("Server error")));
                }
                iRefreshTimer.Stop();
                iRefreshTimer.Start();
                return (list);
            }
        }

        private List<IListable> ParseBrowseResult(string aXml)
        {
            List<IListable> list = new List<IListable>();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // LoadXml throws on malformed XML, and the exception is left to the calling method's
            // handler.
            doc.LoadXml(aXml);

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // DIDL-Lite elements must be in this namespace. The upnp and dc prefixes are
            // registered for the factory methods, which receive this manager.
            ns.AddNamespace("ns", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
            ns.AddNamespace("upnp", "urn:schemas-upnp-org:metadata-1-0/upnp/");
            ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");

            // Containers are collected before items, so the returned order is all containers, then
            // all items, not the server's order. For example, a result listing item, container,
            // item gives [container, item, item].
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("/ns:DIDL-Lite/ns:container", ns);
            foreach (XmlNode node in nodeList)
            {
                UpnpObject up = UpnpObjectFactory.ContainerCreate(node, ns);
                list.Add(new ListableUpnpObject(up));
            }

            nodeList = doc.DocumentElement.SelectNodes("/ns:DIDL-Lite/ns:item", ns);
            foreach (XmlNode node in nodeList)
            {
                UpnpObject up = UpnpObjectFactory.ItemCreate(node, ns);
                list.Add(new ListableUpnpObject(up));
            }

            return (list);
        }

        /// <summary>
        /// Starts loading album art textures for the given rows. Every entry must be a
        /// ListableUpnpObject; only MusicAlbum objects with a non-empty AlbumArtUri are loaded.
        /// </summary>
        private void PreCacheAlbumArt(List<IListable> aListables)
        {
            foreach (IListable l in aListables)
            {
                ListableUpnpObject lu = l as ListableUpnpObject;
                MusicAlbum album = lu.Object as MusicAlbum;
                if (album != null)
                {
                    if (album.AlbumArtUri != "")
                    {
                        Console.WriteLine("Precaching " + album.AlbumArtUri);
                        TextureManager.Instance.TextureByNameOrLoad(album.AlbumArtUri);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the timer. It reads the count again, so a list left empty by a failed count
        /// gets its rows, then asks the list to read entries again.
        /// </summary>
        private void RefreshCache(object aSender, EventArgs aArgs)
        {
            Console.WriteLine("ListNasDirectory.RefreshCache");
            GetCount();
            iList.Refresh();
        }

        /// <summary>
        /// Container ID sent in every Browse; set once by the constructor.
        /// </summary>
        private string iID = "";
        /// <summary>
        /// Overwritten by each successful browse with totalMatches; 0 until the first one succeeds.
        /// </summary>
        private uint iCount = 0;

        private IList iList;

        private Timer iRefreshTimer;

        private ModelServiceContentDirectory iModelServiceContentDirectory;
    }
}
