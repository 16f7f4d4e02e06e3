/*
 * Wraps a device's Product service: Model, SourceCount and Type are read from the device on first
 * use and cached, while Name, Room, Standby and SourceIndex are kept only from the service's
 * events. Subscribe and UnSubscribe are reference-counted, so only the first Subscribe subscribes
 * at the control point and only the last UnSubscribe or Dispose ends it. Handlers with sequence 0
 * count initial events, and EEventSubscribed fires once the count reaches exactly 4 while
 * subscribed. Later events raise the per-property change events. A tear-down flag, read and
 * written under a mutex, makes event handlers ignore anything arriving after unsubscription
 * begins.
 */
using System;
using System.Threading;

using Peldevio;
using Peldevio.Common;
using Peldevio.Control;
using Peldevio.Control.Upnp.ControlPoint;


namespace Peldevio.Topology
{
    public sealed class ModelServiceProduct : ServiceProductEventHandler, IModelServiceProduct , IModelSubscribeable, IDisposable
    {
        /// <summary>
        /// The service is looked up on the root device, so a Device passed for an embedded device
        /// still finds it; a missing service makes construction throw ServiceNotFound.
        /// </summary>
        public ModelServiceProduct(ControlPoint aControlPoint, Device aDevice)
        {
            iControlPoint = aControlPoint;
            iDevice = aDevice;
            iService = aDevice.RootDevice.Device.FindServiceById("urn:peldevio-co-uk:serviceId:Product");
            if(iService != null) 
            {
                iControl = new ServiceProductControl(iService, 1500);
            }
            else 
            {
                throw new ServiceNotFound("urn:peldevio-co-uk:serviceId:Product");
            }
            iTearDownMutex = new Mutex(false);
        }

		public string                      Model
		{
			get
			{
				// If the call fails, the error is logged, the cache flag stays false and "" is
				// returned, so the next read asks the device again.
				if (!iModelCached)
				{
					try
					{
						iControl.Model(ref iModel);
						iModelCached = true;
					}
					catch (ControlRequest.InvokeFailed e)
					{
						Console.WriteLine("ModelServiceProduct.Model.get:\n" + e);
					}
				}
				return iModel;
			}
		}
		public string                      Name
		{
		    get
		    {
				return iName;
		    }
		}
		public string                      Room
		{
		    get
		    {
				return iRoom;
		    }
		}
		public string                      SelectName
		{
		    get
		    {
				return iName;
		    }
		}
		public uint                        SourceCount
		{
		    get
		    {
				// Unlike Model, a failed call here is not caught, and it reaches the caller.
				if (!iSourceCountCached)
				{
				    iControl.SourceCount(ref iSourceCount);
				    iSourceCountCached = true;
				}
				return iSourceCount;
		    }
		}
		public uint                        SourceIndex
		{
		    get
		    {
				return iSourceIndex;
		    }
		    // Only the request is sent; the value read back changes when the device's SourceIndex
		    // event arrives.
		    set
		    {
				iControl.SetSourceIndex(value);
		    }
		}
		public bool                        Standby
		{
		    get
		    {
				return iStandby;
		    }
		    // A failed request is logged and swallowed, and iStandby keeps its old value until a
		    // Standby event arrives.
		    set 
		    {
				try {
				    iControl.SetStandby(value);
				}
				catch (ControlRequest.InvokeFailed e) {
				    Console.WriteLine("ModelServiceProduct.Standby:\n" + e);
				}
		    }
		}
		public string                      Type
		{
		    get
		    {
				if (!iTypeCached)
				{
				    iControl.Type(ref iType);
				    iTypeCached = true;
				}
				return iType;
		    }
		}    

		public void Dispose()
		{ 
		    // A subscription already ended by UnSubscribe, or never made, is not ended again.
		    if (iSubscribers > 0) {
				iSubscribers = 0;
				DoUnSubscribe();
		    }
		}

		public bool                        Subscribe()
		{
			// Clearing the flag first lets events for the new subscription through, even when an
			// earlier one was torn down.
			iTearDownMutex.WaitOne();
			iTearDown = false;
			iTearDownMutex.ReleaseMutex();
			
			iSubscribers++;

			if(iSubscribers == 1) { 
				try {
					// The initial-event count restarts so EEventSubscribed waits for a fresh set
					// of four events.
					iReceivedEvents = 0;
					// this could block for a while because we're waiting for subscription reply
					iControlPoint.Subscribe(this, iService);
				}
				catch (EventSubscriber.SubscriptionFailed e) {
					Console.WriteLine("ModelServiceProduct.Subscribe:\n" + e);
					// The count goes back down, so a later Subscribe tries the device again.
					iSubscribers--;
					return false;
				}
			}
			return true;
		}
		 
		/// <summary>
		/// Calls beyond the number of Subscribe calls are ignored, so the count never wraps below
		/// zero.
		/// </summary>
		public void                        UnSubscribe()
		{
			if (iSubscribers > 0) { 
				iSubscribers--;
			}
			else {
				return;
			}
	    
			if(iSubscribers == 0)  {
				DoUnSubscribe();
			}
		}
		 
	private event DEventSender                 iEventSubscribed;
	public event DEventSender                  EEventSubscribed
		{
				add {
				iEventSubscribed += value;
				// A handler added after the initial events arrived is called at once, so it does
				// not miss the Subscribed notification.
				if (IsSubscribed() == true)
				{
			    	value(this);
				}
		    }
				remove {
				iEventSubscribed -= value;
		    }
		}

	private event DEventSender                 iEventUnSubscribed;
	public event DEventSender                  EEventUnSubscribed
		{
				add {
				iEventUnSubscribed += value;
		    }
				remove {
				iEventUnSubscribed -= value;
		    }
		}

	private event DEventSender                 iEventName;
	public event DEventSender                  EEventName
		{
				add {
				iEventName += value;
		    }
				remove {
				iEventName -= value;
		    }
		}

	private event DEventSender                 iEventRoom;
	public event DEventSender                  EEventRoom
		{
				add {
				iEventRoom += value;
		    }
				remove {
				iEventRoom -= value;
		    }
		}

	private event DEventSender                 iEventStandby;
	public event DEventSender                  EEventStandby
		{
				add {
				iEventStandby += value;
		    }
				remove {
				iEventStandby -= value;
		    }
		}

	private event DEventSender                 iEventSourceIndex;
	public event DEventSender                  EEventSourceIndex
		{
				add {
				iEventSourceIndex += value;
		    }
				remove {
				iEventSourceIndex -= value;
		    }
		}

		/// <summary>
		/// iSourceType serves only as the buffer for the result and is overwritten on each call.
		/// </summary>
		public string                      SourceType(uint aSourceIndex)
		{
		    // not cached: the index asked for varies from call to call
		    iControl.SourceType(aSourceIndex, ref iSourceType);
		    return iSourceType;
		}

	/// <summary>
	/// The flag is copied under the mutex and the work is done outside it, so handlers raised here
	/// do not run while the mutex is held.
	/// </summary>
	public override void               EventProductName(string aValue, uint aSeq)
		{
			iTearDownMutex.WaitOne();
			bool tearDown = iTearDown;
			iTearDownMutex.ReleaseMutex();
		
			if(tearDown == false) {
		    	iName = aValue;
		    	// Sequence 0 is the initial value sent on subscribing; it counts towards the four,
		    	// and only later sequences raise the change event.
		    	if(aSeq == 0) { 
						iReceivedEvents++;
						CheckForSubscribedEvent();
			}
			else if(iEventName != null) {
			    iEventName(this);
			}
			}
		}

		public override void               EventProductRoom(string aValue, uint aSeq)
		{
			iTearDownMutex.WaitOne();
			bool tearDown = iTearDown;
			iTearDownMutex.ReleaseMutex();
		    	
		   	if(tearDown == false) {
			iRoom = aValue;
			if(aSeq == 0) { 
					iReceivedEvents++;
					CheckForSubscribedEvent();
		    	}
		    	else if(iEventRoom != null) {
				iEventRoom(this);
		    }
			}
		}

		public override void               EventProductStandby(bool aValue, uint aSeq)
		{
			iTearDownMutex.WaitOne();
			bool tearDown = iTearDown;
			iTearDownMutex.ReleaseMutex();
		
		    	if(tearDown == false) {
		    	iStandby = aValue;
		    	if(aSeq == 0) { 
					iReceivedEvents++;
					CheckForSubscribedEvent(); 
		    }
		    	else if(iEventStandby != null) {
				iEventStandby(this);
		    }
		}
		}

		public override void               EventProductSourceIndex(uint aValue, uint aSeq)
		{
			iTearDownMutex.WaitOne();
			bool tearDown = iTearDown;
			iTearDownMutex.ReleaseMutex();
		    	
			if(tearDown == false) {
		    	iSourceIndex = aValue;
		    	if(aSeq == 0) { 
					iReceivedEvents++;
					CheckForSubscribedEvent();    	    
		    }
		    	else if(iEventSourceIndex != null) {
				iEventSourceIndex(this);
		    }
			}
		}

		/// <summary>
		/// Called after each initial event; only the one that brings the count to exactly 4 finds
		/// IsSubscribed true, provided a subscriber is still counted.
		/// </summary>
		private void CheckForSubscribedEvent()
		{
		    if(IsSubscribed() && iEventSubscribed != null) { 
				iEventSubscribed(this);
		    }
		}

		/// <summary>
		/// Four is the number of Event handlers here: Name, Room, Standby and SourceIndex.
		/// </summary>
		private bool IsSubscribed()
		{
		    return ((iReceivedEvents == 4) && (iSubscribers > 0));
		}
		private void DoUnSubscribe()
		{

			// Set before Unsubscribe so events still in flight are dropped instead of updating
			// state or raising events.
			iTearDownMutex.WaitOne();
			iTearDown = true;
			iTearDownMutex.ReleaseMutex();
			
			iControlPoint.Unsubscribe(this);
			
			if(iEventUnSubscribed != null) {
			    iEventUnSubscribed(this);
			}
		}

		private ControlPoint               iControlPoint;
		private Device                     iDevice;
		private Service                    iService;
		private ServiceProductControl      iControl;
		
		private bool                       iModelCached;
		private string                     iModel = "";

		private string                     iName = "";
		
		private string                     iRoom = "";
		
		private bool                       iSourceCountCached;
		private uint                       iSourceCount;
		
		private uint                       iSourceIndex = 0;
		
		private bool                       iTypeCached;
		private string                     iSourceType = "";
		/// <summary>
		/// Returned until the first successful read of Type.
		/// </summary>
		private string                     iType = "Unknown";
		
		private bool                       iStandby;
		
		// keep track of how many events have been received
		// all 4 must be received before an iEventSubscribed can be sent
		private uint                       iReceivedEvents = 0;
		// keep track of how many calls to subscribe have been made, for purpose of unsubscription
		// (do actual unsubscription when count drops to zero)
		private uint                       iSubscribers = 0;

		// each event checks this flag under the mutex and bails out if true
		private Mutex                      iTearDownMutex;
		private bool                       iTearDown;

	}
}
