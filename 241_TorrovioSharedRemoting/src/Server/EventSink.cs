/*
 * Attaches to one public instance event of a target object by reflection. Each firing is forwarded
 * to the event manager together with the sink's object, proxy and client IDs. Initialize must run
 * before the sink can forward anything. Dispose detaches the handler and clears its references,
 * and repeated calls to it do nothing further.
 */
using System;
using System.Reflection;

namespace Torrovio.Shared.Remoting.Server
{
	/// <summary>
	/// Event sink that subscribed to events and passes them to the event manager for sending to the client for processing.
	/// This class is public to allow for unit testing
	/// </summary>
	public class EventSink : IEventSink, IEventSinkInitialize
	{
		private readonly IEventManager mEventManager;
		private Delegate mHandler;
		/// <summary>
		/// Held weakly, so the sink does not keep the target alive. The target's event, however,
		/// holds this sink strongly through mHandler.
		/// </summary>
		private WeakReference mInstance;
		private EventInfo mEventInfo;

		/// <summary>
		/// Instantiates the event sink
		/// </summary>
		/// <param name="eventManager">Event manager that receives events when they happen</param>
		public EventSink(IEventManager eventManager)
		{
			mEventManager = eventManager;
		}

		/// <summary>
		/// Initializes the event sink
		/// </summary>
		/// <param name="objectId">Object ID</param>
		/// <param name="proxyId">ID of the proxy object which received the event</param>
		/// <param name="clientId">ID of the client for which the proxy is subscribed</param>
		/// <param name="eventName">Event name</param>
		/// <param name="instance">Object instance containing the event; must be the exact type containing the event</param>
		public void Initialize(string objectId, string proxyId, string clientId, string eventName, object instance)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			
			if (string.IsNullOrWhiteSpace(proxyId))
			{
				throw new ArgumentNullException(nameof(proxyId));
			}
			
			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			if (string.IsNullOrWhiteSpace(eventName))
			{
				throw new ArgumentNullException(nameof(eventName));
			}

			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			// Only public instance events of the runtime type are found. A missing event throws
			// MissingMemberException before any state is stored.
			mEventInfo = instance.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
			if (mEventInfo == null)
			{
				throw new MissingMemberException(instance.GetType().FullName, eventName);
			}
			ObjectId = objectId;
			ProxyId = proxyId;
			ClientId = clientId;
			mInstance = new WeakReference(instance);
			// The private HandleEvent is bound to the event's own delegate type. CreateDelegate
			// throws if that type's signature cannot bind to (object, EventArgs).
			var method = GetType().GetMethod(nameof(HandleEvent), BindingFlags.NonPublic | BindingFlags.Instance);
			mHandler = Delegate.CreateDelegate(mEventInfo.EventHandlerType, this, method);
			mEventInfo.AddEventHandler(instance, mHandler);
		}

		/// <summary>
		/// Object ID of the object owning the object of interest
		/// </summary>
		public string ObjectId { get; private set; }

		/// <summary>
		/// ID of the proxy object which received the event
		/// </summary>
		public string ProxyId { get; private set; }

		/// <summary>
		/// ID of the client for which the proxy is subscribed
		/// </summary>
		public string ClientId { get; private set; }

		/// <summary>
		/// Name of event
		/// </summary>
		public string EventName => mEventInfo?.Name;

		/// <summary>
		/// Unsubscribes from event and releases references in the sink.  This method should be idempotent
		/// </summary>
		public void Dispose()
		{
			// Once mEventInfo is cleared the removal step is skipped, so later calls only reset
			// fields. From then on EventName reads null.
			if (mEventInfo != null)
			{
				mEventInfo.RemoveEventHandler(mInstance.Target, mHandler);
				mEventInfo = null;
			}
			mHandler = null;
			mInstance = null;
		}

		private void HandleEvent(object sender, EventArgs eventArgs)
		{
			// Runs on whichever thread raises the event on the target.
			mEventManager.OnEventFired(ObjectId, ProxyId, ClientId, mEventInfo.Name, sender, eventArgs);
		}
	}
}
