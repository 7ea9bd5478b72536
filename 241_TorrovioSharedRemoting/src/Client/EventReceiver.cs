/*
 * Handles event calls that the server pushes to this client. It deserializes the message, finds
 * the target proxy by its id and lets the proxy raise the event locally. The proxy reports any
 * event-argument properties its handlers changed, and these go back to the server as a serialized
 * EventFiredReturnInfo. Messages that cannot be deserialized, are not EventFiredMessage, or name
 * an unknown proxy are logged and answered with an empty string. An empty string is also the reply
 * when nothing was modified.
 */
using System;
using System.Linq;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Client
{
    /// <summary>
    /// Receive incoming events from the remote service.
    /// </summary>
    public class EventReceiver : IEventReceiver
    {
        private readonly IMessageDeserializer mMessageDeserializer;
        private readonly IProxyDictionary mProxyDictionary;
        private readonly IObjectInfoFactory mObjectInfoFactory;
        private readonly ISerializerService mSerializerService;
        private readonly ILogger mLogger;

        public EventReceiver(
            IMessageDeserializer messageDeserializer,
            IProxyDictionary proxyDictionary,
            IObjectInfoFactory objectInfoFactory,
            ISerializerService serializerService,
            ILogger logger)
        {
            mMessageDeserializer = messageDeserializer;
            mProxyDictionary = proxyDictionary;
            mObjectInfoFactory = objectInfoFactory;
            mSerializerService = serializerService;
            mLogger = logger;
        }

        /// <summary>
        /// Accept an incoming event.
        /// </summary>
        /// <param name="messageData">The message data containing the event.</param>
        public string Receive(string messageData)
        {
            /*
             * Received event always has a proxy message
             * Received event always has a return data - to pass back to the client.  Not in a return info.
             */

            if (string.IsNullOrWhiteSpace(messageData))
            {
                throw new ArgumentNullException(nameof(messageData));
            }

            var message = mMessageDeserializer.Deserialize(messageData);

            // A null result from the deserializer is logged and answered with an empty string
            // instead of throwing back into the channel.
            if (message == null)
            {
                mLogger.LogError<EventReceiver>(RemotingLoggerConstants.Remoting, $"Unable to deserialize message.");
                return string.Empty;
            }

            if (!(message is EventFiredMessage eventFiredMessage))
            {
                mLogger.LogError<EventReceiver>(RemotingLoggerConstants.Remoting, $"Should only receive 'EventFiredMessage', but received {message.GetType().FullName}");
                return string.Empty;
            }

            // ReleaseObject removes a proxy from this dictionary before telling the server, so
            // late events for that proxy land in the branch below.
            var proxy = mProxyDictionary.Get(message.ProxyId);

            if (proxy == null)
            {
                mLogger.LogError<EventReceiver>(RemotingLoggerConstants.Remoting, $"Received'EventFiredMessage', but proxy with Id: '{message.ProxyId}' does not exist.");
                return string.Empty;
            }

            mLogger.LogDebug<EventReceiver>(RemotingLoggerConstants.Remoting, $"Forwarding Event: {eventFiredMessage.EventName} to Proxy Id: {proxy.Id} Client Id: {proxy.ClientId}");

            proxy.OnEventFired(
                eventFiredMessage.EventName,
                eventFiredMessage.SenderObjectInfo,
                eventFiredMessage.EventArgPropertyInfoList,
                out var modifiedEventArgProperties);

            // An empty reply tells the server that no event argument was changed.
            if (modifiedEventArgProperties == null ||
                modifiedEventArgProperties.Count == 0)
            {
                return string.Empty;
            }

            var eventFiredReturnInfo = new EventFiredReturnInfo();

            foreach (var item in modifiedEventArgProperties)
            {
                // Each changed value is rebuilt as an ObjectInfo. Only values that are not
                // references can be returned, and the first reference value throws, discarding any
                // entries already collected.
                var objInfo = mObjectInfoFactory.CreateObjectInfo(item.Value);

                if (objInfo.IsReference)
                {
                    throw new TorrovioRemotingException($"Only support modified simple EventArg properties.  Property Name: '{item.Key}'");
                }

                eventFiredReturnInfo.ModifiedEventArgProperties.Add(new EventArgPropertyInfo(item.Key, objInfo));
            }

            return mSerializerService.Serialize(eventFiredReturnInfo);
        }
    }
}
