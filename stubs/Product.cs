// Stand-in for a Peldevio device's Product service (the device is hardware): its room, name,
// standby and sources, as given when the device is made.
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.Common
{
    public class ServiceProduct : Service
    {
        public ServiceProduct(string aRoom, string aName, string aModel, string aType, string[] aSourceTypes)
            : base("urn:peldevio-co-uk:serviceId:Product", "urn:peldevio-co-uk:service:Product", 1)
        {
            iModel = aModel;
            iType = aType;
            iSourceTypes = aSourceTypes;
            Set("ProductName", aName);
            Set("ProductRoom", aRoom);
            Set("ProductStandby", false);
            Set("ProductSourceIndex", 0u);
        }

        public void Model(ref string aModel)
        {
            Invoke();
            aModel = iModel;
        }

        public void ProductType(ref string aType)
        {
            Invoke();
            aType = iType;
        }

        public void SourceCount(ref uint aCount)
        {
            Invoke();
            aCount = (uint)iSourceTypes.Length;
        }

        public void SourceType(uint aIndex, ref string aType)
        {
            CheckSource(aIndex);
            aType = iSourceTypes[aIndex];
        }

        public void SetSourceIndex(uint aIndex)
        {
            CheckSource(aIndex);
            Set("ProductSourceIndex", aIndex);
        }

        public void SetStandby(bool aStandby)
        {
            Invoke();
            Set("ProductStandby", aStandby);
        }

        private void CheckSource(uint aIndex)
        {
            Invoke();
            if (aIndex >= iSourceTypes.Length)
            {
                throw new ControlRequest.InvokeError(800, "No source " + aIndex);
            }
        }

        private string iModel;
        private string iType;
        private string[] iSourceTypes;
    }

    public class ServiceProductControl
    {
        /// <summary>
        /// aTimeoutMs is ignored in this stub; each action calls the in-process ServiceProduct
        /// directly rather than going to the device over the network.
        /// </summary>
        public ServiceProductControl(Service aService, int aTimeoutMs)
        {
            iService = (ServiceProduct)aService;
        }

        public void Model(ref string aModel)
        {
            iService.Model(ref aModel);
        }

        public void Type(ref string aType)
        {
            iService.ProductType(ref aType);
        }

        public void SourceCount(ref uint aCount)
        {
            iService.SourceCount(ref aCount);
        }

        public void SourceType(uint aIndex, ref string aType)
        {
            iService.SourceType(aIndex, ref aType);
        }

        public void SetSourceIndex(uint aIndex)
        {
            iService.SetSourceIndex(aIndex);
        }

        public void SetStandby(bool aStandby)
        {
            iService.SetStandby(aStandby);
        }

        private ServiceProduct iService;
    }

    public abstract class ServiceProductEventHandler
    {
        public abstract void EventProductName(string aValue, uint aSeq);
        public abstract void EventProductRoom(string aValue, uint aSeq);
        public abstract void EventProductStandby(bool aValue, uint aSeq);
        public abstract void EventProductSourceIndex(uint aValue, uint aSeq);
    }
}
