/*
 * Records one level of ContentDirectory browsing: a position, a display name and the listed
 * object. When there is no object, Id falls back to "0", the UPnP ContentDirectory root container.
 * ModelMediaServer keeps these on a stack so it can walk back up the directory tree.
 */
namespace Peldevio.Topology
{
    using System;
    using Peldevio.Gui.Scenegraph;

    public sealed class DirInfo
    {
        public DirInfo(int aIndex, string aName, ListableUpnpObject aObject)
        {
            iIndex = aIndex;
            iName = aName;
            iObject = aObject;
        }

        public int Index
        {
            get
            {
                return (iIndex);
            }
        }

        public string Name
        {
            get
            {
                return (iName);
            }
        }

        public string Id
        {
            get
            {
                return (iObject != null ? iObject.Object.Id : "0");
            }
        }

        public ListableUpnpObject Object
        {
            get
            {
                return (iObject);
            }
        }

        private int iIndex;
        private string iName;
        private ListableUpnpObject iObject;
    }
}
