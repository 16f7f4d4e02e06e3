/*
 * Serves list entries from a cache and, on a miss, hands the index to one background thread that
 * fills the cache and then refreshes the list. Entry and the worker share iEntryToCache and
 * iResetEvent under iMutex. Entry records at most one pending index and signals; the worker passes
 * it to CacheListableEntries, then clears the index and resets the event. Misses return a
 * subclass-supplied placeholder.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Peldevio.Gui.Scenegraph;

namespace Peldevio
{
    namespace Topology
    {
        public class ServiceNotFound : Exception
        {
            public ServiceNotFound(string aServiceName) : base("Service " + aServiceName + " not found")
            {
            }
        }

        public abstract class ListCacheThreaded : ListCache
        {
            public ListCacheThreaded(IListEntryProvider aProvider)
                : base(aProvider)
            {
                // The event starts unsignalled, so the worker blocks until the first cache miss.
                iResetEvent = new ManualResetEvent(false);
                iMutex = new Mutex(false);
                iThread = new Thread(new ThreadStart(this.ProcessQueue));
                iThread.Name = this.ToString();
                iThread.IsBackground = true;         // thread automatically stops when application exits
                iResetEvent.Reset();
                iThread.Start();
            }

            public ListCacheThreaded(IListEntryProvider aProvider, uint aCacheSize)
                : base(aProvider, aCacheSize)
            {
                iResetEvent = new ManualResetEvent(false);
                iMutex = new Mutex(false);
                iThread = new Thread(new ThreadStart(this.ProcessQueue));
                iThread.Name = this.ToString();
                iThread.IsBackground = true;         // thread automatically stops when application exits
                iResetEvent.Reset();
                iThread.Start();
            }

            public override void Dispose()
            {
                base.Dispose();
                // Under the mutex, the flag is set and the event signalled so that a worker
                // waiting on the event wakes, sees iDisposing and leaves its loop.
                iMutex.WaitOne();
                iDisposing = true;
                iResetEvent.Set();
                iMutex.ReleaseMutex();
            }

            public override IListable Entry(uint aIndex)
            {
                IListable entry;
                try
                {
                    entry = iCache[aIndex];
                }
                catch (KeyNotFoundException)
                {
                    iMutex.WaitOne();
                    // Only one request is pending at a time. A miss while the worker is busy is
                    // dropped and returns the placeholder; a later call that still misses asks
                    // again. For example, Entry(42) queues 42, and Entry(43) before the worker
                    // finishes just returns the placeholder.
                    if (iEntryToCache == -1)
                    {
                        iEntryToCache = (int)aIndex;
                        iResetEvent.Set();
                    }
                    iMutex.ReleaseMutex();
                    entry = ListableNull;
                }

                return (entry);
            }

            public override List<IListable> Entries(uint aStartIndex, uint aCount)
            {
                List<IListable> entries = new List<IListable>();

                // Each index goes through Entry, so when several miss, only the first queues a
                // request.
                for (uint i = 0; i < aCount; i++)
                {
                    entries.Add(Entry(aStartIndex + i));
                }

                return (entries);
            }

            bool iDisposing = false;
            private Thread iThread;
            private ManualResetEvent iResetEvent;
            private Mutex iMutex;
            private int iEntryToCache = -1;

            private void ProcessQueue()
            {
                while (!iDisposing)
                {
                    iResetEvent.WaitOne();
                    if (!iDisposing)
                    {
                        Assert.Check(iEntryToCache != -1);

                        CacheListableEntries((uint)iEntryToCache);

                        // Clearing the index and resetting the event in one locked step stops a
                        // new request from being set and then wiped by a reset made afterwards.
                        iMutex.WaitOne();
                        iEntryToCache = -1;
                        iResetEvent.Reset();
                        iMutex.ReleaseMutex();

                        if (iList != null)
                        {
                            iList.Refresh();
                        }
                    }
                }
            }

            protected abstract IListable ListableNull
            {
                get;
            }
        }
    }
}
