/*
 * Wraps a UpnpObject so it can stand as a list row. The IListable members are empty, so highlight
 * and selection calls have no effect and Dispose releases nothing.
 */
using System;

namespace Peldevio.Topology
{
    public class ListableUpnpObject : Peldevio.Gui.Scenegraph.IListable
    {
        public ListableUpnpObject(UpnpObject aObject)
        {
            iObject = aObject;
        }

        public UpnpObject Object
        {
            get
            {
                return (iObject);
            }
        }

        #region IListable Members

        public void Dispose()
        {
        }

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
#endregion

        private UpnpObject iObject;
    }
}
