/*
 * Keeps the server-side list of event sinks, one per object, proxy, client and event name, and
 * turns fired events into EventFiredMessage sends to the subscribing client. Subscribe looks the
 * object up in the server object dictionary and has the sink factory attach a sink to it. The sink
 * calls OnEventFired, which packs the sender and event-argument properties into ObjectInfo values
 * and passes the send to the task runner. Sinks leave the list through Unsubscribe,
 * UnsubscribeClient, removal of their object from the dictionary, or Dispose. Every access to the
 * list takes a lock on mEventSinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Server
{
	/// <summary>
	/// Event manager for all event sinks
	/// </summary>
	public class EventManager : IEventManager, IDisposable
	{
		private bool mDisposing;
		/// <summary>
		/// Locked on itself everywhere. Each combination of objectId, proxyId, clientId and
		/// eventName appears at most once in the list.
		/// </summary>
		private readonly List<IEventSink> mEventSinks = new List<IEventSink>();
		private readonly IServerObjectDictionary mServerObjectDictionary;
		private readonly IObjectInfoFactory mObjectInfoFactory;
		private readonly IServerChannel mChannel;
		private readonly IMessageSerializer mMessageSerializer;
		private readonly IEventSinkFactory mEventSinkFactory;
		private readonly ITaskRunner mTaskRunner;
		private readonly ILogger mLogger;

		/// <summary>
		/// Instantiates the event manager
		/// </summary>
		/// <param name="serverObjectDictionary">Server object dictionary</param>
		/// <param name="objectInfoFactory">Object information factory</param>
		/// <param name="channel">Server channel object</param>
		/// <param name="messageSerializer">Message serialization service</param>
		/// <param name="eventSinkFactory"> Event sink factory</param>
		/// <param name="logger">Logger instance</param>
		public EventManager(
			IServerObjectDictionary serverObjectDictionary,
			IObjectInfoFactory objectInfoFactory,
			IServerChannel channel,
			IMessageSerializer messageSerializer,
			IEventSinkFactory eventSinkFactory,
			ITaskRunner taskRunner,
			ILogger logger)
		{
			mServerObjectDictionary = serverObjectDictionary;
			mObjectInfoFactory = objectInfoFactory;
			mChannel = channel;
			mMessageSerializer = messageSerializer;
			mEventSinkFactory = eventSinkFactory;
			mTaskRunner = taskRunner;
			mLogger = logger;

			// Sinks of objects removed from the dictionary are dropped through this handler, and
			// Dispose detaches it again.
			mServerObjectDictionary.ObjectRemoved += ServerObjectDictionary_ObjectRemoved;
		}

		public int SinkCount
		{
			get
			{
				lock (mEventSinks)
				{
					return mEventSinks.Count;
				}
			}
			
		}

		/// <summary>
		/// Subscribes an <see cref="IEventSink" /> to an event for an object
		/// </summary>
		/// <param name="objectId">Remote ID of the object on which the event occured</param>
		/// <param name="proxyId">ID of the proxy object which received the event</param>
		/// <param name="clientId">ID of the client for which the proxy is subscribed</param>
		/// <param name="eventName">Name of the event to subscribe to</param>
		public void Subscribe(string objectId, string proxyId, string clientId, string eventName)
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

			lock (mEventSinks)
			{
				// A repeat subscription with the same four keys is logged as a warning and
				// ignored. This keeps each key combination to one sink.
				var existingSink = GetSink(objectId, proxyId, clientId, eventName);
				if (existingSink != null)
				{
					mLogger.LogWarning<EventManager>(RemotingLoggerConstants.Remoting, $"Event already subscribed to. ObjectId: {objectId} ProxyId: {proxyId} Event: {eventName}");
					return;
				}

				// The existence check, the lookup and the add all run inside one lock. Two
				// Subscribe calls for the same keys therefore cannot both add a sink.
				var instance = mServerObjectDictionary.Get(objectId, true);
				
				var sink = mEventSinkFactory.CreateSink(objectId, proxyId, clientId, eventName, instance);
				mEventSinks.Add(sink);
				mLogger.LogDebug<EventManager>(RemotingLoggerConstants.Remoting, $"Subscribed to event. ObjectId: {objectId} ProxyId: {proxyId} Event: {eventName}");
			}
		}

		/// <summary>
		/// Unsubscribes an <see cref="IEventSink" /> to an event for an object
		/// </summary>
		/// <param name="objectId">Object ID</param>
		/// <param name="proxyId">ID of the proxy object which received the event</param>
		/// <param name="clientId">ID of the client for which the proxy is subscribed</param>
		/// <param name="eventName">Event name</param>
		public void Unsubscribe(string objectId, string proxyId, string clientId, string eventName)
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

			lock (mEventSinks)
			{
				var sink = GetSink(objectId, proxyId, clientId, eventName);
				if (sink == null)
				{
					mLogger.LogWarning<EventManager>(RemotingLoggerConstants.Remoting, $"Cannot unsubscribe from event because no subscription exists. ObjectId: {objectId} ProxyId: {proxyId} Event: {eventName}");
					return;
				}

				// Disposing the sink detaches its handler from the object, so it stops forwarding
				// events.
				mEventSinks.Remove(sink);
				sink.Dispose();
				mLogger.LogDebug<EventManager>(RemotingLoggerConstants.Remoting, $"Unsubscribed from event. ObjectId: {objectId} ProxyId: {proxyId} Event: {eventName}");
			}
		}

		/// <summary>
		/// Unsubscribes all events if the client has disconnected
		/// </summary>
		/// <param name="clientId">ID of the client that is disconnecting</param>
		public void UnsubscribeClient(string clientId)
		{
			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			lock (mEventSinks)
			{
				// ToArray takes a snapshot because Unsubscribe removes entries during the loop.
				// Its nested lock on the same list re-enters, since this thread already holds it.
				foreach (var sink in mEventSinks.Where(s => s.ClientId == clientId).ToArray())
				{
					Unsubscribe(sink.ObjectId, sink.ProxyId, sink.ClientId, sink.EventName);
				}
			}
		}

		/// <summary>
		/// This method is called by the event sink to process an event that was fired.  This method should
		/// send a remote message to the client, containing information about the event
		/// </summary>
		/// <param name="objectId">Object ID</param>
		/// <param name="proxyId">ID of the proxy object which received the event</param>
		/// <param name="clientId">ID of the client for which the proxy is subscribed</param>
		/// <param name="eventName">Event name</param>
		/// <param name="sender">Object that fired the event</param>
		/// <param name="eventArgs">Object containing information about the event</param>
		public void OnEventFired(string objectId, string proxyId, string clientId, string eventName, object sender, EventArgs eventArgs)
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

			if (eventArgs == null)
			{
				throw new ArgumentNullException(nameof(eventArgs));
			}

			// sender is not null-checked and is wrapped as given. clientId is not put into the
			// message; it only selects the receiving client for the send below.
			var senderObjectInfo = mObjectInfoFactory.CreateObjectInfo(sender);
			var message = new EventFiredMessage
			{
				RemoteId = objectId,
				ProxyId = proxyId,
				EventName = eventName,
				SenderObjectInfo = senderObjectInfo
			};

			// Each public instance property of the runtime args type becomes one
			// EventArgPropertyInfo. For example, an args type with a read-only Name and a settable
			// Cancel yields two entries, and CanBeModified is set only on Cancel.
			var eventArgProperties = eventArgs.GetType().GetProperties(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance);
			foreach (var eventArgProperty in eventArgProperties)
			{
				var eventArgsValue = eventArgProperty.GetValue(eventArgs, null);
				var paramObjectInfo = mObjectInfoFactory.CreateObjectInfo(eventArgsValue);

				var argPropertyInfo = new EventArgPropertyInfo(eventArgProperty.Name, paramObjectInfo);
				if (eventArgProperty.CanWrite)
				{
					argPropertyInfo.CanBeModified = eventArgProperty.CanWrite;
				}

				message.EventArgPropertyInfoList.Add(argPropertyInfo);
			}
			mLogger.LogDebug<EventManager>(RemotingLoggerConstants.Remoting, $"Sending EventFired message. EventName: {eventName} ObjectId: {objectId} ProxyId: {proxyId} ClientId: {clientId}");
			// Serialization runs on the calling thread. Only the channel send and its log line are
			// handed to mTaskRunner.Run.
			var messageData = mMessageSerializer.Serialize(message);
			
			mTaskRunner.Run(() =>
			{
				mChannel.Send(clientId, messageData);
				mLogger.LogDebug<EventManager>(RemotingLoggerConstants.Remoting, $"Sent EventFired message. EventName: {eventName} ObjectId: {objectId} ProxyId: {proxyId} ClientId: {clientId}");
			});
		}

		public void Dispose()
		{
			// mDisposing makes repeated calls return at once. The dictionary handler is detached
			// before the sinks are disposed and cleared.
			if (mDisposing)
			{
				return;
			}

			mDisposing = true;
			mServerObjectDictionary.ObjectRemoved -= ServerObjectDictionary_ObjectRemoved;
			lock (mEventSinks)
			{
				mEventSinks.ForEach(s => s.Dispose());
				mEventSinks.Clear();
			}
		}

		private IEventSink GetSink(string objectId, string proxyId, string clientId, string eventName)
		{
			// SingleOrDefault throws InvalidOperationException if two sinks share all four keys.
			// The duplicate check in Subscribe is what keeps this lookup valid.
			return mEventSinks.SingleOrDefault(s => s.ObjectId == objectId && s.ProxyId == proxyId && s.ClientId == clientId && s.EventName == eventName);
		}

		private void ServerObjectDictionary_ObjectRemoved(object sender, ServerObjectEventArgs e)
		{
			lock (mEventSinks)
			{
				// Matches on ObjectId alone, so every proxy and client subscribed to the removed
				// object loses its sinks. ToList lets the loop remove from the list.
				var sinksToRemove = mEventSinks.Where(s => s.ObjectId == e.ObjectId).ToList();
				foreach (var sink in sinksToRemove)
				{
					sink.Dispose();
					mEventSinks.Remove(sink);
				}
			}
		}
	}
}
