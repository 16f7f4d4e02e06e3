// Stand-in for the UPnP control point stack: an in-process network of stand-in devices, with no
// sockets. A device is on the network once added to a ControlPoint; Discover announces it; events
// from its services go out in order on the control point's own thread, each a moment after it was
// raised, as over a network, so that the answer to an action comes before the events it causes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Peldevio.Control.Upnp.ControlPoint
{
    public delegate void DDeviceAnnounced(Device aDevice);

    public class ControlPoint
    {
        public ControlPoint()
        {
            iThread = new Thread(new ThreadStart(Run));
            iThread.Name = "ControlPoint";
            iThread.IsBackground = true;
            iThread.Start();
        }

        /// <summary>
        /// Raised on the control point's thread for each device that Discover finds.
        /// </summary>
        public event DDeviceAnnounced EventDeviceAnnounced;

        public void Add(Device aDevice)
        {
            lock (iQueue)
            {
                iDevices.Add(aDevice);
            }
        }

        public void Discover(bool aUnused)
        {
            lock (iQueue)
            {
                foreach (Device device in iDevices)
                {
                    if (!iAnnounced.Contains(device))
                    {
                        iAnnounced.Add(device);
                        Enqueue(new Notice(device, null, null, null, 0));
                    }
                }
            }
        }

        /// <summary>
        /// The handler receives the service's evented values, through its methods named "Event"
        /// and the variable's name: first each value with sequence 0, then each change.
        /// </summary>
        public void Subscribe(object aHandler, Service aService)
        {
            if (!aService.Device.Online)
            {
                throw new EventSubscriber.SubscriptionFailed(aService.Id);
            }
            Subscription subscription = new Subscription(this, aHandler);
            lock (iQueue)
            {
                iSubscriptions[aHandler] = subscription;
            }
            aService.Add(subscription);
        }

        public void Unsubscribe(object aHandler)
        {
            lock (iQueue)
            {
                Subscription subscription;
                if (iSubscriptions.TryGetValue(aHandler, out subscription))
                {
                    subscription.Active = false;
                    iSubscriptions.Remove(aHandler);
                }
            }
        }

        internal void Enqueue(Notice aNotice)
        {
            lock (iQueue)
            {
                iQueue.Enqueue(aNotice);
                Monitor.Pulse(iQueue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Notice notice;
                lock (iQueue)
                {
                    while (iQueue.Count == 0)
                    {
                        Monitor.Wait(iQueue);
                    }
                    notice = iQueue.Dequeue();
                }
                TimeSpan wait = notice.Due - DateTime.Now;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                try
                {
                    if (notice.Subscription == null)
                    {
                        DDeviceAnnounced announced = EventDeviceAnnounced;
                        if (announced != null)
                        {
                            announced(notice.Device);
                        }
                    }
                    else if (notice.Subscription.Active)
                    {
                        object handler = notice.Subscription.Handler;
                        handler.GetType().GetMethod("Event" + notice.Name).Invoke(handler, new object[] { notice.Value, notice.Seq });
                    }
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("ControlPoint: event handler failed:\n" + e.InnerException);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ControlPoint: event handler failed:\n" + e);
                }
            }
        }

        private Thread iThread;
        private Queue<Notice> iQueue = new Queue<Notice>();
        private List<Device> iDevices = new List<Device>();
        private List<Device> iAnnounced = new List<Device>();
        private Dictionary<object, Subscription> iSubscriptions = new Dictionary<object, Subscription>();
    }

    /// <summary>
    /// One evented value on its way to a subscriber, or, with no subscription, a device found.
    /// </summary>
    internal sealed class Notice
    {
        public Notice(Device aDevice, Subscription aSubscription, string aName, object aValue, uint aSeq)
        {
            Device = aDevice;
            Subscription = aSubscription;
            Name = aName;
            Value = aValue;
            Seq = aSeq;
            Due = DateTime.Now.AddMilliseconds(kLatencyMs);
        }

        private const int kLatencyMs = 50;

        public Device Device;
        public Subscription Subscription;
        public string Name;
        public object Value;
        public uint Seq;
        public DateTime Due;
    }

    internal sealed class Subscription
    {
        public Subscription(ControlPoint aControlPoint, object aHandler)
        {
            ControlPoint = aControlPoint;
            Handler = aHandler;
        }

        public ControlPoint ControlPoint;
        public object Handler;
        public volatile bool Active = true;
        public uint Seq;
    }

    public sealed class RootDevice
    {
        internal RootDevice(Device aDevice)
        {
            iDevice = aDevice;
        }

        public Device Device
        {
            get { return iDevice; }
        }

        private Device iDevice;
    }

    /// <summary>
    /// A stand-in device: its name and services, and a switch that takes it off the network.
    /// </summary>
    public class Device
    {
        public Device(string aFriendlyName, params Service[] aServices)
        {
            iFriendlyName = aFriendlyName;
            iServices = aServices;
            foreach (Service service in aServices)
            {
                service.Device = this;
            }
        }

        public string FriendlyName
        {
            get { return iFriendlyName; }
        }

        /// <summary>
        /// A stand-in has no embedded devices, so it is its own root.
        /// </summary>
        public RootDevice RootDevice
        {
            get { return new RootDevice(this); }
        }

        /// <summary>
        /// Off the network, every action fails with InvokeFailed and a subscription with
        /// SubscriptionFailed.
        /// </summary>
        public bool Online
        {
            get { return iOnline; }
            set { iOnline = value; }
        }

        public Service FindServiceById(string aId)
        {
            foreach (Service service in iServices)
            {
                if (service.Id == aId)
                {
                    return (service);
                }
            }
            return (null);
        }

        public Service FindServiceByType(string aType, uint aVersion)
        {
            foreach (Service service in iServices)
            {
                if (service.Type == aType && service.Version >= aVersion)
                {
                    return (service);
                }
            }
            return (null);
        }

        private string iFriendlyName;
        private Service[] iServices;
        private volatile bool iOnline = true;
    }

    /// <summary>
    /// A service of a stand-in device: its id, type and version, its evented values and who is
    /// subscribed to them. Each kind of service derives from it and keeps the device's state.
    /// </summary>
    public class Service
    {
        public Service(string aId, string aType, uint aVersion)
        {
            iId = aId;
            iType = aType;
            iVersion = aVersion;
        }

        public string Id
        {
            get { return iId; }
        }

        public string Type
        {
            get { return iType; }
        }

        public uint Version
        {
            get { return iVersion; }
        }

        public Device Device
        {
            get { return iDevice; }
            internal set { iDevice = value; }
        }

        /// <summary>
        /// Called by each action first: a device off the network does not answer.
        /// </summary>
        protected void Invoke()
        {
            if (!iDevice.Online)
            {
                throw new ControlRequest.InvokeFailed(iDevice.FriendlyName + " is off the network");
            }
        }

        /// <summary>
        /// Sets an evented value and sends it to each subscriber.
        /// </summary>
        protected void Set(string aName, object aValue)
        {
            lock (iValues)
            {
                if (!iValues.ContainsKey(aName))
                {
                    iNames.Add(aName);
                }
                iValues[aName] = aValue;
                foreach (Subscription subscription in iSubscriptions)
                {
                    if (subscription.Active)
                    {
                        subscription.ControlPoint.Enqueue(new Notice(iDevice, subscription, aName, aValue, ++subscription.Seq));
                    }
                }
            }
        }

        internal void Add(Subscription aSubscription)
        {
            lock (iValues)
            {
                iSubscriptions.RemoveAll(new Predicate<Subscription>(Inactive));
                iSubscriptions.Add(aSubscription);
                foreach (string name in iNames)
                {
                    aSubscription.ControlPoint.Enqueue(new Notice(iDevice, aSubscription, name, iValues[name], 0));
                }
            }
        }

        private static bool Inactive(Subscription aSubscription)
        {
            return (!aSubscription.Active);
        }

        private string iId;
        private string iType;
        private uint iVersion;
        private Device iDevice;
        private List<string> iNames = new List<string>();
        private Dictionary<string, object> iValues = new Dictionary<string, object>();
        private List<Subscription> iSubscriptions = new List<Subscription>();
    }

    public class ControlRequest
    {
        /// <summary>
        /// The device did not answer.
        /// </summary>
        public class InvokeFailed : Exception
        {
            public InvokeFailed(string aMessage) : base(aMessage)
            {
            }
        }

        /// <summary>
        /// The device answered with a UPnP error code.
        /// </summary>
        public class InvokeError : Exception
        {
            public InvokeError(uint aError, string aDescription) : base(aError + " " + aDescription)
            {
                iError = aError;
            }

            public uint Error
            {
                get { return iError; }
            }

            private uint iError;
        }
    }

    public class EventSubscriber
    {
        public class SubscriptionFailed : Exception
        {
            public SubscriptionFailed(string aService) : base("Subscription to " + aService + " failed")
            {
            }
        }
    }
}
