/*
 * Offers the product model interface with no network calls: room, name, type and source details
 * are fixed at construction from a room string or a device's friendly name. Standby changes and
 * subscription notices are delivered by a background thread woken through a ManualResetEvent,
 * while UnSubscribe raises its event on the caller's thread. Pending flags record what the thread
 * must raise, and a tear-down flag, checked under a mutex, holds them back while unsubscribed.
 * Dispose stops and joins that thread.
 */
using System;
using System.Threading;
using Peldevio;
using Peldevio.Control.Upnp.ControlPoint;

namespace Peldevio.Topology
{
	public sealed class ModelServiceProductPhantom : IModelServiceProduct, IModelSubscribeable, IDisposable
	{
	    /// <summary>
	    /// A room-only instance acts as a preamp with no sources, named after the room.
	    /// </summary>
	    public ModelServiceProductPhantom(string aRoom)
	    {
		iRoom = aRoom;
	        iName = aRoom;
	        SetSelectName();
		iType = "Preamp";
		iSourceCount = 0;
		Initialise();
	    }

		/// <summary>
		/// An instance with a source type reports exactly one source.
		/// </summary>
		public ModelServiceProductPhantom(string aRoom, string aName, string aSourceType)
	    {
		iRoom = aRoom;
	        iName = aName;
	        SetSelectName();
		iSourceCount = 1;
		iSourceType = aSourceType;
		iType = "Source";
		Initialise();
	    }
	    
	    public ModelServiceProductPhantom(Device aDevice)
	    {
		SetRoomAndName(aDevice);
		SetSelectName();
		iType = "Preamp";
		iSourceCount = 0;
		Initialise();
	    }

	    public ModelServiceProductPhantom(Device aDevice, string aSourceType)
	    {
		SetRoomAndName(aDevice);
		SetSelectName();
		iType = "Source";
		iSourceCount = 1;
		iSourceType = aSourceType;
		Initialise();
	    }

		public string                      Model
		{
		    get
		    {
				return "Unknown";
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
				return iSelectName;
		    }
		}
		public uint                        SourceCount
		{
		    get
		    {
				return iSourceCount;
		    }
		}
		public uint                        SourceIndex
		{
		    get
		    {
				return 0;
		    }
		    set
		    {
		    }
		}
		public bool                        Standby
        {
		    get
		    {
				return iStandby;
		    }
		    set 
		    {
				// Only a real change queues an event, so setting the same value twice raises
				// nothing.
				if(value != iStandby) { 
				    iStandby = value;
				    iStandbyEventPending = true;
				    iWaitForEvent.Set();
				}
		    }
		}
		public string                      Type
		{
		    get
		    {
				return iType;
		    }
		} 

		/// <summary>
		/// The flag is set before waking the thread so its loop ends instead of waiting again; Join
		/// then waits for any handler call in progress to finish.
		/// </summary>
		public void Dispose()
		{
	    	iDisposing = true;
            UnSubscribe();
			iWaitForEvent.Set();
			if(iThread != null) {
        		iThread.Join();
			}
		}
		
		private void Initialise()
		{
			// Created signalled, so the thread's first pass runs at once and finds nothing
			// pending.
			iWaitForEvent = new ManualResetEvent(true);
            iTearDownMutex = new Mutex(false);
			iThread = new Thread(ProcessEvents);
	    	iThread.Name = "ProductPhantom(" + iRoom + ":" + iName + ")";
			// A background thread does not keep the process alive if Dispose is never called.
			iThread.IsBackground = true;
			iThread.Start();
		}

		/// <summary>
		/// Always succeeds; the Subscribed event comes later, from the thread.
		/// </summary>
		public bool                        Subscribe()
		{
			iTearDownMutex.WaitOne();
			iTearDown = false;
			iTearDownMutex.ReleaseMutex();
			
			iSubscribed = true;
			iSubscriptionEventPending = true;
			iWaitForEvent.Set();
			return true;
		}
		 
		public void                        UnSubscribe()
		{
			iTearDownMutex.WaitOne();
			iTearDown = true;
			iTearDownMutex.ReleaseMutex();
			
			iSubscribed = false;
			// The pending flag stays set while torn down, and the wait event is not signalled, so
			// nothing is raised until the next Subscribe.
			iSubscriptionEventPending = true;
			if(iEventUnSubscribed != null) {
			    iEventUnSubscribed(this);
			}
		}
	private event DEventSender                 iEventSubscribed;
	public event DEventSender                  EEventSubscribed
		{
				add {
				iEventSubscribed += value;
				if (iSubscribed == true)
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

	/// <summary>
	/// Name, Room and SourceIndex never change here, so handlers for them are not kept.
	/// </summary>
	public event DEventSender                  EEventName { add {} remove {} }
	public event DEventSender                  EEventRoom { add {} remove {} }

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
	public event DEventSender                  EEventSourceIndex { add {} remove {} }

		public string                      SourceType(uint aSourceIndex)
	    {
		// With a source count of 0, as for a preamp, every call fails this check.
		Assert.Check(aSourceIndex < iSourceCount);
		return iSourceType;
	    }

		private void ProcessEvents()
		{
			while(!iDisposing)
			{
		    iWaitForEvent.WaitOne();
			// Reset before the pass, so a Set arriving during the pass wakes the next one.
			iWaitForEvent.Reset();

			iTearDownMutex.WaitOne();
			bool tearDown = iTearDown;
			iTearDownMutex.ReleaseMutex();

			// While torn down, pending flags are left set: a Standby change made while
			// unsubscribed is raised together with Subscribed on the pass after the next
			// Subscribe.
			if(tearDown == false) {
				if(iStandbyEventPending) {
			    	iStandbyEventPending = false;
			    	if(iEventStandby != null) {
					iEventStandby(this);
			    }
				}
				if(iSubscriptionEventPending) { 
			    	iSubscriptionEventPending = false;
			    	if(iEventSubscribed != null) { 
					iEventSubscribed(this);
			    }
			}
			}
	    	}
		}
		/// <summary>
		/// The select name is the text before the first colon, else before the first dot, else the
		/// whole name; for example "Lounge.Left" gives "Lounge".
		/// </summary>
		private void SetSelectName()
		{
			int colon = iName.IndexOf(':');
			if (colon < 0) {
				// no colon
				int dot = iName.IndexOf('.');
				if (dot < 0) {
				// no point
				iSelectName = iName;
				}
				else {
				// point
				iSelectName = iName.Substring(0, dot);
				}
			}
			else {
				// colon
				iSelectName = iName.Substring(0, colon);
			}
		}

		/// <summary>
		/// A colon is looked for before a dot, so "A.B:C" gives room "A.B" and name "C";
		/// "Lounge.Player" gives room "Lounge" and name "Player"; with neither separator, room and
		/// name are both the whole friendly name.
		/// </summary>
		void SetRoomAndName(Device aDevice)
		{
			int colon = aDevice.FriendlyName.IndexOf(':');
			if (colon < 0)
			{
				// no colon
				int dot = aDevice.FriendlyName.IndexOf('.');
				if (dot < 0) { 
					// no point
					iRoom = aDevice.FriendlyName;
					iName = aDevice.FriendlyName;
				}
				else {
					// point
					iRoom = aDevice.FriendlyName.Substring(0, dot);
					iName = aDevice.FriendlyName.Substring(dot + 1);
				}
			}
			else {
				// colon
				iRoom = aDevice.FriendlyName.Substring(0, colon);
				iName = aDevice.FriendlyName.Substring(colon + 1);
			}
		}

	    private string iName = "";
	    private string iRoom = "";
	    private string iSelectName = "";
	    private uint iSourceCount = 0;
	    private string iSourceType = "Unknown";
	    private string iType = "Unknown";

	    private bool                       iDisposing = false;
	    private bool                       iStandby = false;
	    private Thread                     iThread;
	    private ManualResetEvent           iWaitForEvent;
	    private Mutex                      iTearDownMutex;
	    private bool                       iTearDown;
	    
	    private bool                       iSubscribed;
	    private bool                       iSubscriptionEventPending = false;
	    private bool                       iStandbyEventPending = false;
	
	}
}
