/*
 * Turns client-side operations on proxies into serialized messages, sends them over the client
 * channel and turns the replies into ReturnInfo results. Every proxy operation follows the same
 * path: validate the arguments, require a connected channel, build a message carrying the proxy,
 * remote and client ids, send it through InternalSend, and pass the reply to ProcessReturnData.
 * That last step decodes byte arrays and rethrows server errors. Connect and Disconnect use
 * dedicated messages and keep a list of client ids that completed the handshake, so the same id
 * cannot connect twice and unknown ids are ignored on disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Client
{
    public class Dispatcher : IDispatcher
    {
        private readonly IMessageSerializer mMessageSerializer;
        private readonly ISerializerService mSerializerService;
        private readonly IProxyDictionary mProxyDictionary;
        private readonly IObjectInfoHelper mObjectInfoHelper;
        private readonly ILogger mLogger;
        /// <summary>
        /// Client ids whose Connect message got a Success reply. An id is added only on success and
        /// removed only after the channel has been disconnected.
        /// </summary>
        private readonly List<string> mConnectedClientIds = new List<string>();

        public Dispatcher(IMessageSerializer messageSerializer, ISerializerService serializerService, IClientChannel channel, IProxyDictionary proxyDictionary, IObjectInfoHelper objectInfoHelper, ILogger logger)
        {
            mMessageSerializer = messageSerializer;
            mSerializerService = serializerService;
            Channel = channel;
            mProxyDictionary = proxyDictionary;
            mObjectInfoHelper = objectInfoHelper;
            mLogger = logger;
        }

        public IClientChannel Channel { get; }

        public bool IsConnected => Channel.IsConnected;

        public bool Connect(string serverName, string clientId)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            // A client id can complete the handshake only once until it disconnects. A second
            // Connect with the same id throws rather than returning true.
            if (mConnectedClientIds.Contains(clientId))
            {
                throw new ApplicationException("Already connected.");
            }

            // The channel connection comes first. Only then is a Connect message sent, so the
            // server can accept or refuse this client id.
            if (Channel.Connect(serverName, clientId))
            {
                var connectMessage = new ConnectMessage { ClientId = clientId };
                var connectData = mMessageSerializer.Serialize(MessageConstants.ConnectMessage, connectMessage);

                mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatching 'Connect'. Server: {serverName} ClientId: {clientId}");

                // Connect always returns ReturnInfo.
                var returnData = Channel.Send(connectData, null);
                // ProcessReturnData throws when the reply is empty or carries an error with an
                // exception type, so an exception may escape here instead of a false result.
                var returnInfo = ProcessReturnData(returnData);

                mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatch completed 'Connect'. Server: {serverName} ClientId: {clientId}");

                // An Error status without an exception type is not thrown. It ends up here as
                // false, and the id is not recorded.
                var success = returnInfo.Status == ResultStatus.Success;

                if (success)
                {
                    mConnectedClientIds.Add(clientId);
                }

                return success;
            }

            mLogger.LogWarning<Dispatcher>(RemotingLoggerConstants.Remoting, $"Channel failed to connect to Server: {serverName}.");

            return false;
        }

        public void Disconnect(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            // Ids that never completed Connect are only logged, so a second Disconnect for the
            // same id does nothing else.
            if (!mConnectedClientIds.Contains(clientId))
            {
                mLogger.LogWarning<Dispatcher>(RemotingLoggerConstants.Remoting, $"Disconnect client {clientId} was not connected.");
                return;
            }

            var disconnectMessage = new DisconnectMessage { ClientId = clientId };
            var disconnectData = mMessageSerializer.Serialize(MessageConstants.DisconnectMessage, disconnectMessage);

            mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatching 'Disconnect'. ClientId: {clientId}");

            // Disconnect always returns ReturnInfo.
            var returnData = Channel.Send(disconnectData, null);
            // The reply is checked only for errors. A server error throws here, before the channel
            // is closed and before the id is removed.
            ProcessReturnData(returnData);

            mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatch completed 'Disconnect'. ClientId: {clientId}");

            // The disconnect message must go out before the channel is closed, because the
            // cross-process channel's Send throws once it is disconnected.
            Channel.Disconnect();
            mConnectedClientIds.Remove(clientId);
        }

        /// <summary>
        /// Get the value of a property of the Proxied <paramref name="proxyObject"/> named <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="proxyObject"></param>
        /// <param name="propertyName"></param>
        /// <returns>Returns the <see cref="ReturnInfo"/> for the call.</returns>
        /// <remarks>
        /// Caller is responsible for resolving return info for value.
        /// The caller will already have the method / property / index 
        /// value definitions.
        /// </remarks>
        public ReturnInfo GetProperty(IProxyObject proxyObject, string propertyName)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Each proxy call checks the channel state first, so an unconnected dispatcher throws
            // ApplicationException before anything is serialized.
            ValidateConnection();

            // The message carries three ids read from the proxy: the local proxy id, the
            // server-side object id and the owning client id.
            var getPropertyMessage = new GetPropertyMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                PropertyName = propertyName
            };

            // The ReturnInfo is handed back unresolved. Callers turn ResultObjectInfo into a value
            // themselves.
            var returnData = InternalSend(getPropertyMessage);
            return ProcessReturnData(returnData);
        }

        /// <summary>
        /// Set the value of a property of the Proxied <paramref name="proxyObject"/> named <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="proxyObject"></param>
        /// <param name="propertyName"></param>
        /// <param name="objectInfoValue"></param>
        /// <returns>Returns the <see cref="ReturnInfo"/> for the call.</returns>
        /// <remarks>
        /// Caller is responsible for resolving return info for value.
        /// The caller will already have the method / property / index value definitions.
        /// </remarks>
        public ReturnInfo SetProperty(IProxyObject proxyObject, string propertyName, ObjectInfo objectInfoValue)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (objectInfoValue == null)
            {
                throw new ArgumentNullException(nameof(objectInfoValue));
            }

            ValidateConnection();

            var setPropertyMessage = new SetPropertyMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                PropertyName = propertyName,
                ValueObjectInfo = objectInfoValue
            };

            var returnData = InternalSend(setPropertyMessage);
            return ProcessReturnData(returnData);
        }

        /// <summary>
        /// Invoke a method on the Proxied <paramref name="proxyObject"/> named <paramref name="methodName"/>.
        /// </summary>
        /// <param name="proxyObject"></param>
        /// <param name="methodName"></param>
        /// <param name="objectInfoParams"></param>
        /// <returns>Returns the <see cref="ReturnInfo"/> for the call.</returns>
        /// <remarks>
        /// Caller is responsible for resolving return info.
        /// The caller will already have the method / property / index value definitions.
        /// </remarks>
        public ReturnInfo InvokeMethod(IProxyObject proxyObject, string methodName, IEnumerable<ObjectInfo> objectInfoParams)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            if (objectInfoParams == null)
            {
                throw new ArgumentNullException(nameof(objectInfoParams));
            }

            ValidateConnection();

            // An empty parameter sequence passes the null check and is sent as a call with no
            // arguments.
            var invokeMethodMessage = new InvokeMethodMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                MethodName = methodName,
                ParamsObjectInfo = objectInfoParams
            };

            var returnData = InternalSend(invokeMethodMessage);
            return ProcessReturnData(returnData);
        }

        /// <summary>
        /// Reads an indexer value of the proxied object. The index arguments travel as
        /// IndexValuesObjectInfo, and unlike the property calls no member name is sent.
        /// </summary>
        public ReturnInfo GetIndexValue(IProxyObject proxyObject, IEnumerable<ObjectInfo> objectInfoParams)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (objectInfoParams == null)
            {
                throw new ArgumentNullException(nameof(objectInfoParams));
            }

            ValidateConnection();

            var getIndexValueMessage = new GetIndexValueMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                IndexValuesObjectInfo = objectInfoParams
            };

            var returnData = InternalSend(getIndexValueMessage);
            return ProcessReturnData(returnData);
        }

        /// <summary>
        /// Writes an indexer value. It sends the same fields as GetIndexValue plus the new value,
        /// which must not be null.
        /// </summary>
        public ReturnInfo SetIndexValue(IProxyObject proxyObject, IEnumerable<ObjectInfo> objectInfoParams, ObjectInfo objectInfoValue)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (objectInfoParams == null)
            {
                throw new ArgumentNullException(nameof(objectInfoParams));
            }

            if (objectInfoValue == null)
            {
                throw new ArgumentNullException(nameof(objectInfoValue));
            }

            ValidateConnection();

            var setIndexValueMessage = new SetIndexValueMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                IndexValuesObjectInfo = objectInfoParams,
                ValueObjectInfo = objectInfoValue
            };

            var returnData = InternalSend(setIndexValueMessage);
            return ProcessReturnData(returnData);
        }

        /// <summary>
        /// Subscribe to an event of the Proxied <paramref name="proxyObject"/> named <paramref name="eventName"/>.
        /// </summary>
        /// <param name="proxyObject"></param>
        /// <param name="eventName"></param>
        public void SubscribeToEvent(IProxyObject proxyObject, string eventName)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (string.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            ValidateConnection();

            var subscribeMessage = new SubscribeMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                EventName = eventName
            };

            var returnData = InternalSend(subscribeMessage);
            // For subscriptions only errors matter. A successful reply is discarded.
            ProcessReturnData(returnData);
        }

        /// <summary>
        /// Stop listening for an event of the Proxied <paramref name="proxyObject"/> named <paramref name="eventName"/>.
        /// </summary>
        /// <param name="proxyObject"></param>
        /// <param name="eventName"></param>
        public void UnsubscribeFromEvent(IProxyObject proxyObject, string eventName)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            if (string.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            ValidateConnection();

            var unsubscribeMessage = new UnsubscribeMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId,
                EventName = eventName
            };

            var returnData = InternalSend(unsubscribeMessage);
            ProcessReturnData(returnData);
        }

        /// <summary>
        /// Acquire the object referenced by <paramref name="proxyId"/> and <paramref name="remoteObjectId"/>
        /// on behalf of <paramref name="clientId"/>.
        /// </summary>
        /// <param name="proxyId">The unique Id of the proxy object.</param>
        /// <param name="remoteObjectId">The unique remote objects instance Id.</param>
        /// <param name="clientId">The unique client Id.</param>
        public bool AcquireObject(string proxyId, string remoteObjectId, string clientId)
        {
            if (string.IsNullOrWhiteSpace(proxyId))
            {
                throw new ArgumentNullException(nameof(proxyId));
            }

            if (string.IsNullOrWhiteSpace(remoteObjectId))
            {
                throw new ArgumentNullException(nameof(remoteObjectId));
            }

            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            ValidateConnection();

            var acquireObjectMessage = new AcquireObjectMessage
            {
                ProxyId = proxyId,
                RemoteId = remoteObjectId,
                ClientId = clientId
            };

            var returnData = InternalSend(acquireObjectMessage);
            var returnInfo = ProcessReturnData(returnData);
            return returnInfo.Status == ResultStatus.Success;
        }

        /// <summary>
        /// Release the object from the object pool.
        /// </summary>
        /// <param name="proxyObject">The proxy object.</param>
        public void ReleaseObject(IProxyObject proxyObject)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            ValidateConnection();

            var releaseObjectMessage = new ReleaseObjectMessage
            {
                ProxyId = proxyObject.Id,
                RemoteId = proxyObject.RemoteId,
                ClientId = proxyObject.ClientId
            };

            /*
             * Removing the proxy here will mean the server
             * will not try to send anymore event notifications.
             * There can be no more client interactions after this
             * is dispatch is sent so it is safe to remove the proxy.
             */
            mProxyDictionary.Remove(proxyObject);

            // The release is sent after the local removal. Events that arrive in the meantime find
            // no proxy in EventReceiver and are logged and dropped.
            var returnData = InternalSend(releaseObjectMessage);
            ProcessReturnData(returnData);
        }

        /// <summary>
        /// Shared send path for proxy messages. It logs before and after, serializes the message,
        /// passes LogData to the channel as its log text, and returns the raw reply string for
        /// ProcessReturnData.
        /// </summary>
        private string InternalSend(ProxyMessage message)
        {
            mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatching {message.LogData}");
            var messageData = mMessageSerializer.Serialize(message);
            var returnData = Channel.Send(messageData, message.LogData);
            mLogger.LogInformation<Dispatcher>(RemotingLoggerConstants.Remoting, $"Dispatch completed {message.LogData}");
            return returnData;
        }

        private void ValidateConnection()
        {
            if (!Channel.IsConnected)
            {
                throw new ApplicationException($"Channel is not connected.");
            }
        }

        /// <summary>
        /// Deserializes a reply into ReturnInfo, converts byte-array values back from base64 text
        /// and turns server errors into exceptions.
        /// </summary>
        private ReturnInfo ProcessReturnData(string data)
        {
            // Every dispatched call expects a reply, so an empty or whitespace reply counts as a
            // failed remote call.
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new TorrovioRemotingException($"Remote call did not return any data.");
            }

            var retInfo = mSerializerService.Deserialize<ReturnInfo>(data);
            var retObjInfo = retInfo.ResultObjectInfo;

            if (retObjInfo != null)
            {
                // Byte arrays travel as base64 strings. The type name is matched by its
                // System.Byte[] prefix, so a name with more text after it still matches. When
                // there is result info, byte-array out parameters are converted in the same pass.
                var byteType = typeof(byte[]).FullName;

                if (retObjInfo.TypeName.StartsWith(byteType))
                {
                    retObjInfo.Value = Convert.FromBase64String((string)retObjInfo.Value);
                }

                foreach (var outParam in retInfo.OutParamInfos)
                {
                    var outParamTypeName = outParam.ValueInfo.TypeName;

                    // Out parameters with no type name are skipped before the prefix test.
                    if (!string.IsNullOrEmpty(outParamTypeName) &&
                        outParamTypeName.StartsWith(byteType))
                    {
                        outParam.ValueInfo.Value = Convert.FromBase64String((string)outParam.ValueInfo.Value);
                    }
                }
            }

            // An Error status alone does not throw. There must also be an exception type to
            // rebuild; otherwise the Error ReturnInfo is returned to the caller.
            if (retInfo.Status == ResultStatus.Error && retInfo.ExceptionType != null)
            {
                // Will always return an Exception.  Does not have to be the same type.
                throw mObjectInfoHelper.GetRethrowException(retInfo);
            }

            return retInfo;
        }
    }
}
