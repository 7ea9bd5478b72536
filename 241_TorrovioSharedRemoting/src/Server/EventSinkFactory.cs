/*
 * Builds event sinks for the event manager. It checks every argument, obtains an IEventSink from
 * the DI provider and initializes it through IEventSinkInitialize. The returned sink is therefore
 * already attached to the target event.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
	public class EventSinkFactory : IEventSinkFactory
	{
		private readonly IDIProvider mDiProvider;

		public EventSinkFactory(IDIProvider diProvider)
		{
			mDiProvider = diProvider;
		}

		/// <summary>
		/// Creates new event sinks
		/// </summary>
		/// <param name="objectId">Object identifier</param>
		/// <param name="proxyId">ID of the proxy object which received the event</param>
		/// <param name="clientId">ID of the client for which the proxy is subscribed</param>
		/// <param name="eventName">Event name</param>
		/// <param name="instance">Target class instance</param>
		/// <returns>A new initialized event sink instance</returns>
		public IEventSink CreateSink(string objectId, string proxyId, string clientId, string eventName, object instance)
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

            // The resolved sink must also implement IEventSinkInitialize, or the cast throws
            // InvalidCastException. Initialization errors, such as an unknown event name, reach
            // the caller unchanged.
            var sink = mDiProvider.GetInstance<IEventSink>();
			((IEventSinkInitialize)sink).Initialize(objectId, proxyId, clientId, eventName, instance);
            return sink;
		}
	}
}
