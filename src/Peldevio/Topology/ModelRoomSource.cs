/*
 * Wraps a room's device source, holding a primary IModelDeviceSource and an auxiliary source and
 * exposing whichever applies. Every read and write of the two fields happens under one mutex. Each
 * read that must pick a source prefers the primary and falls back to the auxiliary when the
 * primary is null.
 */
using System.Threading;

namespace Peldevio.Topology
{
    public class ModelRoomSource : Peldevio.Gui.Scenegraph.IListable, System.IDisposable
    {
        /// <summary>
        /// Guards both source fields; a System.Threading.Mutex is owned by the thread that acquired
        /// it, so each WaitOne here is released on the same thread.
        /// </summary>
        private Mutex iMutex;

        private IModelDeviceSource iModelSource;
        private ModelDeviceSourceAuxiliary iModelAuxiliary;
        public ModelRoomSource()
        {
            iMutex = new Mutex();
        }
        /// <summary>
        /// Takes the primary's room when one is set, otherwise the auxiliary's; the finally
        /// releases the mutex on return or throw alike.
        /// </summary>
        public string Room
        {
            get
            {
                try
                {
                    iMutex.WaitOne();
                    if (iModelSource != null)
                    {
                        return iModelSource.Room;
                    }
                    else
                    {
                        return iModelAuxiliary.Room;
                    }
                }
                finally
                {
                    iMutex.ReleaseMutex();
                }
            }
        }
        
        public string Name
        {
            get
            {
                try
                {
                    iMutex.WaitOne();
                    if (iModelSource != null)
                    {
                        return iModelSource.Name;
                    }
                    else
                    {
                        return iModelAuxiliary.Name;
                    }
                }
                finally
                {
                    iMutex.ReleaseMutex();
                }
            }
        }
        
        /// <summary>
        /// Makes the same primary-first choice as Room but returns the source itself as the
        /// interface; with both fields null it returns null.
        /// </summary>
        public IModelDeviceSource ModelDeviceSource
        {
            get
            {
                iMutex.WaitOne();
                IModelDeviceSource source;
                if (iModelSource != null)
                {
                    source = iModelSource;
                }
                else
                {
                    source = iModelAuxiliary;
                }
                iMutex.ReleaseMutex();
                return source;
            }
        }
        
        /// <summary>
        /// Gives the primary field only, with no fallback, so it may be null while an auxiliary
        /// source is set.
        /// </summary>
        public IModelDeviceSource ModelSource
        {
            get
            {
                iMutex.WaitOne();
                IModelDeviceSource source = iModelSource;
                iMutex.ReleaseMutex();
                return source;
            }
            set
            {
                iMutex.WaitOne();
                iModelSource = value;
                iMutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Gives the auxiliary field only; it is read and written under the same mutex as the
        /// primary.
        /// </summary>
        public ModelDeviceSourceAuxiliary ModelAuxiliarySource
        {
            get
            {
                iMutex.WaitOne();
                ModelDeviceSourceAuxiliary source = iModelAuxiliary;
                iMutex.ReleaseMutex();
                return source;
            }
            set
            {
                iMutex.WaitOne();
                iModelAuxiliary = value;
                iMutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Disposes each source that is set while holding the lock, so no property read runs
        /// alongside it.
        /// </summary>
        public void Dispose()
        {
            iMutex.WaitOne();
            if (iModelSource != null)
            {
                iModelSource.Dispose();
            }
            if (iModelAuxiliary != null)
            {
                iModelAuxiliary.Dispose();
            }
            iMutex.ReleaseMutex();
        }
        
        /// <summary>
        /// The highlight and select hooks of the listable interface do nothing for a room source.
        /// </summary>
        public void Highlight()
        {
        }
        
        public void UnHighlight()
        {
        }
        
        public void Select()
        {
        }
        
        public void UnSelect()
        {
        }
        
        /// <summary>
        /// Asks each present source to build its model only if its ModelSource is still null, so
        /// repeated calls leave existing models alone.
        /// </summary>
        public void CreateModel()
        {
            try
            {
                iMutex.WaitOne();
                if (iModelSource != null && iModelSource.ModelSource == null)
                {
                    iModelSource.CreateModel();
                }
                if (iModelAuxiliary != null && iModelAuxiliary.ModelSource == null)
                {
                    iModelAuxiliary.CreateModel();
                }
            }
            finally
            {
                iMutex.ReleaseMutex();
            }
        }
    }
}
