/*
 * Describes a room's auxiliary input and builds its model only on request. ModelSource stays null
 * until CreateModel makes a ModelServiceProductPhantom with one "Auxiliary" source, and Dispose
 * disposes that model if it exists.
 */
namespace Peldevio.Topology
{
    /// <summary>
    /// A room's auxiliary input, whose model is a phantom product with one "Auxiliary" source.
    /// </summary>
    public class ModelDeviceSourceAuxiliary : IModelDeviceSource
    {
        public ModelDeviceSourceAuxiliary(string aRoom, string aName)
        {
            iRoom = aRoom;
            iName = aName;
        }

        public string Room
        {
            get { return iRoom; }
        }

        public string Name
        {
            get { return iName; }
        }

        public IModelSubscribeable ModelSource
        {
            get { return iModelSource; }
        }

        public void CreateModel()
        {
            iModelSource = new ModelServiceProductPhantom(iRoom, iName, "Auxiliary");
        }

        public void Dispose()
        {
            // Before CreateModel there is no model, so there is nothing to dispose.
            if (iModelSource != null)
            {
                iModelSource.Dispose();
            }
        }

        private string iRoom;
        private string iName;
        private ModelServiceProductPhantom iModelSource;
    }
}
