/*
 * Models one media server whose content can be browsed one container at a time. Subscribe builds a
 * three-layer list for the root container: a ListNasDirectory, a ListCache over it, and a threaded
 * cache on top. DownDirectory and UpDirectory swap those layers for the chosen container while a
 * stack of DirInfo records the path back up. Container-update events from the ContentDirectory
 * service refresh the top cache when the updated container is the one being shown. A mutex guards
 * the lists and the navigation state; directory events are raised after it is released.
 */
namespace Peldevio.Topology
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Peldevio.Control.Upnp.ControlPoint;
    using Peldevio.Gui.Scenegraph;

    public sealed class ModelMediaServer : IListable, IDisposable, IModelSubscribeable
    {
        public ModelMediaServer(ControlPoint aControlPoint, Device aDevice)
        {
            iDevice = aDevice;
            // The ContentDirectory model for this device; subscriptions, status and container
            // updates all come from it.
            iModelServiceContentDirectory = new ModelServiceContentDirectory(aControlPoint, aDevice);
            iDirInfo = new Stack<DirInfo>();
            iMutex = new Mutex(false);
        }

        public bool StatusOk
        {
            get
            {
                return (iModelServiceContentDirectory.StatusOk);
            }
        }

        public Device Device
        {
            get
            {
                return (iDevice);
            }
        }

        // IListable

        public string Name
        {
            get
            {
                return (iDevice.FriendlyName);
            }
        }

        // IDisposable

        public void Dispose()
        {
            UnSubscribe();
        }

        // IModelSelectable

        public void Highlight()
        {
        }

        public void UnHighlight()
        {
        }

        public void Select()
        {
            // Selecting a server subscribes it and so starts browsing at the root; unselecting
            // unsubscribes and drops all navigation state.
            Subscribe();
        }

        public void UnSelect()
        {
            UnSubscribe();
        }

        // IModelSubscribeable

        public event DEventSender EEventSubscribed
        {
            add
            {
                // These events are forwarded straight to the ContentDirectory model, so handlers
                // are attached there rather than to this object.
                iModelServiceContentDirectory.EEventSubscribed += value;
            }
            remove
            {
                iModelServiceContentDirectory.EEventSubscribed -= value;
            }
        }

        public event DEventSender EEventUnSubscribed
        {
            add
            {
                iModelServiceContentDirectory.EEventUnSubscribed += value;
            }
            remove
            {
                iModelServiceContentDirectory.EEventUnSubscribed -= value;
            }
        }

        public event DEvent EEventStatusOk
        {
            add
            {
                iModelServiceContentDirectory.EEventStatusOk += value;
            }
            remove
            {
                iModelServiceContentDirectory.EEventStatusOk -= value;
            }
        }

        /// <summary>
        /// Returns false, rather than throwing, when the service subscription fails. The mutex is
        /// released in the failure path only if it was taken, because the failure can happen before
        /// locking. It expects a clean state, with an empty stack and no current DirInfo, which
        /// UnSubscribe leaves behind.
        /// </summary>
        public bool Subscribe()
        {
            bool locked = false;
            try
            {
                iModelServiceContentDirectory.Subscribe();

                // The update handler is attached before the lists exist, but
                // EventContainerUpdatedIDs takes the same mutex, so it cannot run between the list
                // rebuild and the new iCurrDirInfo.
                iModelServiceContentDirectory.EEventContainerUpdateIDs += new DEvent(EventContainerUpdatedIDs);

                iMutex.WaitOne();
                locked = true;
                if (iListCache != null)
                {
                    iListCache.Dispose();
                }
                if (iListCacheL2 != null)
                {
                    iListCacheL2.Dispose();
                }
                if (iListNasDirectory != null)
                {
                    iListNasDirectory.Dispose();
                }
                // Root container id "0"; the L2 cache is sized to the directory's Count, and the
                // threaded cache reads through it.
                iListNasDirectory = new ListNasDirectory(iModelServiceContentDirectory, "0");
                iListCacheL2 = new ListCache(iListNasDirectory, iListNasDirectory.Count);
                iListCache = new ListCacheThreadedNasDirectory(iListCacheL2);
                Assert.Check(iDirInfo.Count == 0);
                Assert.Check(iCurrDirInfo == null);
                // The root entry has no object, so its Id is "0" and its Name is the server's
                // friendly name.
                iCurrDirInfo = new DirInfo(-1, Name, null);
                iMutex.ReleaseMutex();
            }
            catch (EventSubscriber.SubscriptionFailed)
            {
                if (locked)
                {
                    iMutex.ReleaseMutex();
                }
                return (false);
            }
            return (true);
        }

        public void UnSubscribe()
        {
            // Detaching the update handler before tearing down means container-update events are
            // no longer delivered to this server while the lists are being disposed.
            iModelServiceContentDirectory.EEventContainerUpdateIDs -= new DEvent(EventContainerUpdatedIDs);

            iModelServiceContentDirectory.UnSubscribe();
            iMutex.WaitOne();
            // Clearing the stack and the current entry meets the preconditions that Subscribe
            // asserts, and makes DirInfo return null until the next Subscribe.
            iDirInfo.Clear();
            iCurrDirInfo = null;
            if (iListCache != null)
            {
                iListCache.Dispose();
            }
            if (iListCacheL2 != null)
            {
                iListCacheL2.Dispose();
            }
            if (iListNasDirectory != null)
            {
                iListNasDirectory.Dispose();
            }
            iMutex.ReleaseMutex();
        }

        public DirInfo DirInfo
        {
            get
            {
                // Reads the reference under the mutex so callers never see a DirInfo halfway
                // through a directory change; null means not subscribed or moved above the root.
                iMutex.WaitOne();
                DirInfo dirInfo = iCurrDirInfo;
                iMutex.ReleaseMutex();
                return (dirInfo);
            }
        }

        public IListEntryProvider ListEntryProvider
        {
            get
            {
                iMutex.WaitOne();
                // Only valid after Subscribe has built the lists.
                Assert.Check(iListCache != null);
                IListEntryProvider listEntryProvider = iListCache;
                iMutex.ReleaseMutex();
                return (listEntryProvider);
            }
        }

        public IListEntryProvider ListEntryProviderL2
        {
            get
            {
                iMutex.WaitOne();
                Assert.Check(iListCacheL2 != null);
                IListEntryProvider listEntryProvider = iListCacheL2;
                iMutex.ReleaseMutex();
                return (listEntryProvider);
            }
        }

        public ModelSourceMediaRenderer MediaRenderer
        {
            set
            {
                iModelSourceMediaRenderer = value;
            }
        }

        /// <summary>
        /// Collects up to aNumItems playable items under aObject. An item is kept if, for any
        /// resource, the protocol info up to its last ':' appears in aProtocolInfo. For example,
        /// "http-get:*:audio/mpeg:*" is matched on "http-get:*:audio/mpeg". A single item passed in
        /// is checked and returned on its own.
        /// </summary>
        public List<Item> RetrieveItems(UpnpObject aObject, uint aNumItems, string aProtocolInfo)
        {
            List<Item> items = new List<Item>();
            if (aObject as Item != null)
            {
                Item item = aObject as Item;
                foreach (UpnpObject.Resource resource in item.Res)
                {
                    int index = resource.ProtocolInfo.LastIndexOf(":");
                    if (index != -1)
                    {
                        if (aProtocolInfo.IndexOf(resource.ProtocolInfo.Substring(0, index)) != -1)
                        {
                            items.Add(item);
                            break;
                        }
                    }
                }
                return (items);
            }
            // For a container, reads the first aNumItems children into a temporary list that is
            // not cached.
            ListNasDirectory listNasDirectory = new ListNasDirectory(iModelServiceContentDirectory, aObject.Id);
            List<IListable> listables = listNasDirectory.Entries(0, aNumItems);
            // No list reads this one, so its retry timer is stopped here.
            listNasDirectory.Dispose();
            // Direct child items are taken first, in list order.
            for (uint i = 0; i < listables.Count && items.Count < aNumItems; i++)
            {
                ListableUpnpObject listableUpnpObject = listables[(int)i] as ListableUpnpObject;
                Assert.Check(listableUpnpObject != null);
                Item item = listableUpnpObject.Object as Item;
                if (item != null)
                {
                    foreach (UpnpObject.Resource resource in item.Res)
                    {
                        int index = resource.ProtocolInfo.LastIndexOf(":");
                        if (index != -1)
                        {
                            if (aProtocolInfo.IndexOf(resource.ProtocolInfo.Substring(0, index)) != -1)
                            {
                                items.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            // Then child containers are searched depth-first, each with only the remaining budget.
            // For example, with aNumItems 10 and 4 direct items, the first sub-container gets 6.
            // Anything that is neither item nor container is only logged.
            for (int i = 0; i < listables.Count && items.Count < aNumItems; i++)
            {
                ListableUpnpObject listableUpnpObject = listables[i] as ListableUpnpObject;
                Assert.Check(listableUpnpObject != null);
                if (listableUpnpObject.Object as Container != null)
                {
                    // exclude Content Director 3 specific containefrs
                    if (listableUpnpObject.Object.Title != "- ALL -")
                    {
                        items.AddRange(RetrieveItems(listableUpnpObject.Object, aNumItems - (uint)items.Count, aProtocolInfo));
                    }
                }
                else if (listableUpnpObject.Object as Item == null)
                {
                    Console.WriteLine("ModelMediaServer.RetrieveItems: Not adding " + listableUpnpObject.Object.Title + " - " + listableUpnpObject.Object + " unsupported");
                }
            }
            // Every append is bounded by the remaining budget, so the total never exceeds
            // aNumItems.
            Assert.Check(items.Count <= aNumItems);
            return (items);
        }

        // Directory Browsing

        public void UpDirectory()
        {
            // Pops back to the parent. Its Index is the position of the entry that was opened from
            // it in DownDirectory. With an empty stack the current entry becomes null and the
            // lists are left showing the current directory, after which DownDirectory's assert
            // fails until Subscribe runs again.
            iMutex.WaitOne();
            if (iDirInfo.Count > 0)
            {
                iCurrDirInfo = iDirInfo.Pop();
                // cache model / provider
                iListCache.Dispose();
                iListCacheL2.Dispose();
                iListNasDirectory.Dispose();
                iListNasDirectory = new ListNasDirectory(iModelServiceContentDirectory, iCurrDirInfo.Id);
                iListCacheL2 = new ListCache(iListNasDirectory, iListNasDirectory.Count);
                iListCache = new ListCacheThreadedNasDirectory(iListCacheL2);
            }
            else
            {
                iCurrDirInfo = null;
            }
            iMutex.ReleaseMutex();
            // Raised after the mutex is released, so handlers on other threads can read DirInfo
            // without waiting.
            if (iEventDirectory != null)
            {
                iEventDirectory();
            }
        }

        /// <summary>
        /// aIndex is the position of the opened entry in the current list. It is stored with a copy
        /// of the current entry on the stack so UpDirectory can return to it; the new current entry
        /// gets -1 and the child's title.
        /// </summary>
        public void DownDirectory(int aIndex, ListableUpnpObject aObject)
        {
            iMutex.WaitOne();
            Assert.Check(iCurrDirInfo != null);
            iDirInfo.Push(new DirInfo(aIndex, iCurrDirInfo.Name, iCurrDirInfo.Object));
            iCurrDirInfo = new DirInfo(-1, aObject.Object.Title, aObject);
            // cache model / provider
            iListCache.Dispose();
            iListCacheL2.Dispose();
            iListNasDirectory.Dispose();
            // The new list reads the chosen container's own id.
            iListNasDirectory = new ListNasDirectory(iModelServiceContentDirectory, aObject.Object.Id);
            iListCacheL2 = new ListCache(iListNasDirectory, iListNasDirectory.Count);
            iListCache = new ListCacheThreadedNasDirectory(iListCacheL2);
            iMutex.ReleaseMutex();
            if (iEventDirectory != null)
            {
                iEventDirectory();
            }
        }

        public event DEvent EEventDirectory
        {
            add
            {
                iEventDirectory += value;
            }
            remove
            {
                iEventDirectory -= value;
            }
        }

        // Refreshed containers

        private void EventContainerUpdatedIDs()
        {
            // ContainerUpdateIDs is a comma-separated list of id and update-value pairs, so only
            // even positions are ids. For example, "12,5,0,9" yields ids "12" and "0"; at the root
            // (Id "0") the cache is refreshed and handlers are raised while the mutex is held.
            iMutex.WaitOne();
            string containerUpdateIDs = iModelServiceContentDirectory.ContainerUpdateIDs;
            string[] containerUpdates = containerUpdateIDs.Split(new Char[] { ',' });

            // run through the container updates , we are only intersted in refreshing the ones which are
            // currently selected
            for (int i = 0; i < containerUpdates.Length; i += 2)
            {
                if ((iCurrDirInfo != null) && (iCurrDirInfo.Id == containerUpdates[i]))
                {
                    // clear out all the caches - list will be refreshed by the prpvider on next query by DataProvider
                    iListCache.Refresh();
                    if (iEventContainerUpdateIDs != null)
                    {
                        iEventContainerUpdateIDs();
                    }
                }
            }
            iMutex.ReleaseMutex();
        }

        public event DEvent EEventContainerUpdateIDs
        {
            add
            {
                iEventContainerUpdateIDs += value;
            }
            remove
            {
                iEventContainerUpdateIDs -= value;
            }
        }

        // eventing

        private event DEvent iEventDirectory;
        private event DEvent iEventContainerUpdateIDs;

        // members

        private Device iDevice;
        private ListCache iListCache;
        private ListCache iListCacheL2;
        private ListNasDirectory iListNasDirectory;
        private ModelServiceContentDirectory iModelServiceContentDirectory;
        private Stack<DirInfo> iDirInfo;
        private DirInfo iCurrDirInfo;
        private ModelSourceMediaRenderer iModelSourceMediaRenderer;
        private Mutex iMutex;
    }
}
