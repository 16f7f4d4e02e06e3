using System;

namespace Peldevio.Topology
{
    /// <summary>
    /// A source of a room; its model is made only when CreateModel is called.
    /// </summary>
    public interface IModelDeviceSource : IDisposable
    {
        string Room { get; }
        string Name { get; }
        IModelSubscribeable ModelSource { get; }
        void CreateModel();
    }
}
