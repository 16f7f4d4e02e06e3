/*
 * Keeps the discovered media servers as a name-sorted list for the GUI. AddMediaServer wraps a
 * device in a ModelMediaServer, inserts it in ServerByName order and announces it through
 * EEventMediaServerAdded. RemoveMediaServer finds the entry by device, deletes it, announces the
 * removal and then disposes the server. One mutex serializes adding, removing and disposal, and
 * once Dispose has run, AddMediaServer and RemoveMediaServer do nothing.
 */
namespace Peldevio.Topology
{
    using System;
    using System.Threading;
    using System.Runtime.CompilerServices;
    using Peldevio.Gui.Scenegraph;
    using Peldevio.Control.Upnp.ControlPoint;

    public sealed class ModelLibrary : IDisposable
    {
        public ModelLibrary(ControlPoint aControlPoint)
        {
            iControlPoint = aControlPoint;
            iListSorted = new ListSorted();
            iMutex = new Mutex(false);
        }

        // IDisposable
        public void Dispose()
        {
            // Taking the mutex and setting iDisposing before tearing down means an add or remove
            // that is waiting on the mutex finds the flag set and leaves the disposed list alone.
            // Each entry is disposed before the list itself.
            iMutex.WaitOne();
            iDisposing = true;
            if (iListSorted != null)
            {
                for (uint i = 0; i < iListSorted.Count; i++)
                {
                    iListSorted.Entry(i).Dispose();
                }
                iListSorted.Dispose();
            }
            iMutex.ReleaseMutex();
        }

        public IListEntryProvider ListEntryProvider
        {
            get
            {
                return iListSorted;
            }
        }

        public event DMediaServerEvent EEventMediaServerAdded
        {
            add
            {
                iEventMediaServerAdded += value;
            }
            remove
            {
                iEventMediaServerAdded -= value;
            }
        }

        public event DMediaServerEvent EEventMediaServerDeleted
        {
            add
            {
                iEventMediaServerDeleted += value;
            }
            remove
            {
                iEventMediaServerDeleted -= value;
            }
        }

        public void AddMediaServer(Device aDevice)
        {
            iMutex.WaitOne();
            try
            {
                if (!iDisposing)
                {
                    try
                    {
                        // Building the ModelMediaServer also builds its
                        // ModelServiceContentDirectory, which can throw ServiceNotFound; in that
                        // case nothing has been added yet, so the list is unchanged.
                        ModelMediaServer modelMediaServer = new ModelMediaServer(iControlPoint, aDevice);
                        iListSorted.Add(modelMediaServer, ServerByName);
                        // Added handlers run while the mutex is held, so another thread calling
                        // AddMediaServer or RemoveMediaServer waits until they return.
                        if (iEventMediaServerAdded != null)
                        {
                            iEventMediaServerAdded(modelMediaServer);
                        }
                    }
                    catch (ServiceNotFound)
                    {
                        // not a valid media server
                    }
                }
            }
            finally
            {
                iMutex.ReleaseMutex();
            }
        }

        public void RemoveMediaServer(Device aDevice)
        {
            iMutex.WaitOne();
            try
            {
                if (!iDisposing)
                {
                    // The finder matches on the device; the assert below expects the found entry
                    // to be a ModelMediaServer. A device skipped when it was added has no entry,
                    // and its removal changes nothing.
                    IListable listable = iListSorted.Find(new DeviceMediaServerFinder(aDevice));
                    if (listable != null)
                    {
                        // The entry leaves the list first, then handlers are told, and only then
                        // is the server disposed. Handlers therefore still get a live object.
                        iListSorted.Delete(listable);
                        ModelMediaServer modelMediaServer = listable as ModelMediaServer;
                        Assert.Check(modelMediaServer != null);
                        if (iEventMediaServerDeleted != null)
                        {
                            iEventMediaServerDeleted(modelMediaServer);
                        }
                        modelMediaServer.Dispose();
                    }
                }
            }
            finally
            {
                iMutex.ReleaseMutex();
            }
        }

        public void Discover()
        {
            iControlPoint.Discover(false);
        }

        // IListable/IComparison used to sort list based on Name

        private int ServerByName(IListable aListable1, IListable aListable2)
        {
            // Entries that are not ModelMediaServer sort before servers and tie with each other.
            // Servers compare by Name, which is the device's friendly name.
            ModelMediaServer modelMediaServer1 = aListable1 as ModelMediaServer;
            ModelMediaServer modelMediaServer2 = aListable2 as ModelMediaServer;
            if (modelMediaServer1 == null)
            {
                if (modelMediaServer2 == null)
                {
                    return (0);
                }
                else
                {
                    return (-1);
                }
            }
            if (modelMediaServer2 == null)
            {
                return (+1);
            }
            // Uses string.CompareTo, which is culture-sensitive; for example "Alpha" against
            // "Beta" gives a negative value, so "Alpha" sorts first.
            return (modelMediaServer1.Name.CompareTo(modelMediaServer2.Name));
        }

        // eventing

        private event DMediaServerEvent iEventMediaServerAdded;
        private event DMediaServerEvent iEventMediaServerDeleted;

        // members

        private bool iDisposing;
        /// <summary>
        /// Passed to every ModelMediaServer this library creates, and used by Discover.
        /// </summary>
        private ControlPoint iControlPoint;
        private ListSorted iListSorted;
        private Mutex iMutex;
    }

}
