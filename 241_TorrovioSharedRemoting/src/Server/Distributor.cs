/*
 * Turns one serialized request string into one serialized ReturnInfo string on the server side.
 * Receive first reads a RemotingMessage envelope. Connect and disconnect are handled directly
 * against the server channel, the event manager and the server object dictionary. Any other
 * message is decoded by the message deserializer. It is then passed to an optional redirection
 * service or dispatched by DistributeMessage to the invoker, the object dictionary or the event
 * manager. Almost every failure is returned as a serialized exception ReturnInfo instead of being
 * thrown, and the caller also gets a filled LogObject.
 */
using System;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Models;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Server
{
	public class Distributor : IDistributor
	{
		private readonly IMessageDeserializer mMessageDeserializer;
		private readonly ISerializerService mSerializerService;
		private readonly IInvoker mInvoker;
		private readonly IReturnInfoFactory mReturnInfoFactory;
		private readonly IDIProvider mDiProvider;
		private readonly IServerObjectDictionary mServerObjectDictionary;
		private readonly ILogger mLogger;

		public Distributor(IMessageDeserializer messageDeserializer,
			ISerializerService serializerService,
            IInvoker invoker,
			IReturnInfoFactory returnInfoFactory,
			IDIProvider diProvider,
			IServerObjectDictionary serverObjectDictionary,
			ILogger logger)
		{
			mMessageDeserializer = messageDeserializer;
			mSerializerService = serializerService;
			mInvoker = invoker;
			mReturnInfoFactory = returnInfoFactory;
			mDiProvider = diProvider;
			mServerObjectDictionary = serverObjectDictionary;
			mLogger = logger;
		}

		/// <summary>
		/// Only a null, empty or whitespace messageData throws, because that check sits outside the
		/// try. Every later exception is logged and returned as a serialized exception ReturnInfo,
		/// and logObject then holds whatever was set before the failure.
		/// </summary>
		public string Receive(string messageData, out LogObject logObject)
		{
			if (string.IsNullOrWhiteSpace(messageData))
			{
				throw new ArgumentNullException(nameof(messageData));
			}
			logObject = new LogObject();
			try
			{
				// The string is read as a plain envelope only to inspect MessageName. Connect and
				// disconnect carry their own payload in MessageContent, which is deserialized a
				// second time into the concrete type.
				var baseMessage = mSerializerService.Deserialize<RemotingMessage>(messageData);
				if (baseMessage.MessageName == MessageConstants.ConnectMessage)
				{
					var message = mSerializerService.Deserialize<ConnectMessage>(baseMessage.MessageContent);
					// The channel receives the full raw messageData, not just MessageContent.
					Connect(message.ClientId, messageData);
					logObject.LogData = message.LogData;
					logObject.ReturnInfoStatus = ResultStatus.Success.ToString();
					return mSerializerService.Serialize(mReturnInfoFactory.CreateSuccessReturnInfo());	
				}
				if (baseMessage.MessageName == MessageConstants.DisconnectMessage)
				{
					var message = mSerializerService.Deserialize<DisconnectMessage>(baseMessage.MessageContent);
					Disconnect(message.ClientId);
					logObject.LogData = message.LogData;
					logObject.ReturnInfoStatus = ResultStatus.Success.ToString();
					return mSerializerService.Serialize(mReturnInfoFactory.CreateSuccessReturnInfo());	
				}
				// Other messages are decoded from the full original string. Decode failures arrive
				// as InvalidMessageException and end in the catch below.
				var proxyMessage = ExtractMessage(messageData);

				// TryGetInstance yields null when no IRedirectionService is registered, and the
				// message is then handled locally. A redirected message returns the service's
				// result directly and leaves logObject empty.
				var redirectionService = mDiProvider.TryGetInstance<IRedirectionService>();
				if (redirectionService != null && redirectionService.ShouldRedirect(proxyMessage))
				{
					mLogger.LogDebug<Distributor>(RemotingLoggerConstants.Remoting, $"Redirecting {nameof(ProxyObject)}. {proxyMessage.LogData}");
					return redirectionService.Redirect(proxyMessage, messageData);
				}
				mLogger.LogInformation<Distributor>(RemotingLoggerConstants.Remoting, $"Distributing {nameof(ProxyObject)}. {proxyMessage.LogData}");
				
				string returnData = null;
				// An out parameter cannot be captured in a lambda, so the thread-invoker path
				// writes into invokeLogObject and copies it over afterwards. returnData is read
				// after Invoke returns, so Invoke must have run the delegate by then.
				var threadInvoker = mDiProvider.TryGetInstance<IReceiveThreadInvoker>();
				LogObject invokeLogObject = new LogObject();
				if (threadInvoker != null && threadInvoker.InvokeRequired(proxyMessage))
				{
					threadInvoker.Invoke(() => returnData = DistributeMessage(proxyMessage, invokeLogObject));
				}
				else
				{
					returnData = DistributeMessage(proxyMessage, logObject);
				}
				mLogger.LogInformation<Distributor>(RemotingLoggerConstants.Remoting, $"Distribution Completed {nameof(ProxyObject)}. {proxyMessage.LogData}");
				// On the direct path invokeLogObject stays empty, so logObject keeps the values
				// DistributeMessage wrote into it.
				if (!string.IsNullOrEmpty(invokeLogObject.LogData))
				{
					logObject = invokeLogObject;
				}
				return returnData;
			}
			catch (Exception exception)
			{
				mLogger.LogError<Distributor>(RemotingLoggerConstants.Remoting, exception, "Error processing message.");
				var returnInfo = mReturnInfoFactory.CreateExceptionReturnInfo(exception);
				return mSerializerService.Serialize(returnInfo);
			}
		}

		private void Connect(string clientId, string  data)
		{
			var channel = mDiProvider.GetInstance<IServerChannel>();
           channel.OnClientConnect(clientId, data);
		}

		/// <summary>
		/// Object references held for the client are dropped first, then its event subscriptions,
		/// and only then is the channel told.
		/// </summary>
		private void Disconnect(string clientId)
		{
			mServerObjectDictionary.RemoveClientReferences(clientId);
			var eventManager = mDiProvider.GetInstance<IEventManager>();
			eventManager.UnsubscribeClient(clientId);
			var channel = mDiProvider.GetInstance<IServerChannel>();
			channel.OnClientDisconnect(clientId);
		}

		private ProxyMessage ExtractMessage(string data)
		{
			try
			{
				return mMessageDeserializer.Deserialize(data);
			}
			catch (Exception exception)
			{
				throw new InvalidMessageException("Error processing message - " + exception.Message, exception);
			}
		}

		/// <summary>
		/// Chooses the handler by the message's runtime type. An unrecognised type throws
		/// UnexpectedMessageException, which Receive turns into an exception ReturnInfo.
		/// </summary>
		private string DistributeMessage(ProxyMessage message, LogObject logObject)
		{
			ReturnInfo returnInfo;
			
			if (message is GetPropertyMessage getPropertyMessage)
			{
				returnInfo = mInvoker.GetProperty(getPropertyMessage.RemoteId, getPropertyMessage.PropertyName);
			}
			else if (message is SetPropertyMessage setPropertyMessage)
			{
				returnInfo = mInvoker.SetProperty(setPropertyMessage.RemoteId, setPropertyMessage.PropertyName, setPropertyMessage.ValueObjectInfo);
			}
			else if (message is InvokeMethodMessage invokeMethodMessage)
			{
				returnInfo = mInvoker.InvokeMethod(invokeMethodMessage.RemoteId, invokeMethodMessage.MethodName, invokeMethodMessage.ParamsObjectInfo);
			}
			else if (message is GetIndexValueMessage getIndexValueMessage)
			{
				returnInfo = mInvoker.GetIndexValue(getIndexValueMessage.RemoteId, getIndexValueMessage.IndexValuesObjectInfo);
			}
			else if (message is SetIndexValueMessage setIndexValueMessage)
			{
				returnInfo = mInvoker.SetIndexValue(setIndexValueMessage.RemoteId, setIndexValueMessage.IndexValuesObjectInfo, setIndexValueMessage.ValueObjectInfo);
			}
			else if (message is AcquireObjectMessage acquireObjectMessage)
			{
			    // A false result from Acquire becomes an error ReturnInfo, not an exception.
			    if (mServerObjectDictionary.Acquire(acquireObjectMessage.RemoteId, acquireObjectMessage.ProxyId, acquireObjectMessage.ClientId))
			    {
			        returnInfo = mReturnInfoFactory.CreateSuccessReturnInfo();
			    }
			    else
			    {
                    returnInfo = mReturnInfoFactory.CreateErrorReturnInfo("Could not acquire object.");
			    }
			}
			else if (message is ReleaseObjectMessage releaseObjectMessage)
			{
				mServerObjectDictionary.Release(releaseObjectMessage.RemoteId, releaseObjectMessage.ProxyId, releaseObjectMessage.ClientId);
				returnInfo = mReturnInfoFactory.CreateSuccessReturnInfo();
			}
			else if (message is SubscribeMessage subscribeMessage)
			{
				var eventManager = mDiProvider.GetInstance<IEventManager>();
				eventManager.Subscribe(subscribeMessage.RemoteId, subscribeMessage.ProxyId, subscribeMessage.ClientId, subscribeMessage.EventName);
				returnInfo = mReturnInfoFactory.CreateSuccessReturnInfo();
			}
			else if (message is UnsubscribeMessage unsubscribeMessage)
			{
				var eventManager = mDiProvider.GetInstance<IEventManager>();
				eventManager.Unsubscribe(unsubscribeMessage.RemoteId, unsubscribeMessage.ProxyId, unsubscribeMessage.ClientId, unsubscribeMessage.EventName);
				returnInfo = mReturnInfoFactory.CreateSuccessReturnInfo();
			}
			else
			{
				throw new UnexpectedMessageException("Received Unexpected message: '" + message.GetType().FullName + "'");
			}

			// logObject is written only after a branch produced a ReturnInfo, so a throwing branch
			// leaves it untouched.
			logObject.MessageType = message.GetType().FullName;
			logObject.LogData = message.LogData;
			logObject.ReturnInfoStatus = returnInfo.Status.ToString();
			return mSerializerService.Serialize(returnInfo);
		}
	}
}
