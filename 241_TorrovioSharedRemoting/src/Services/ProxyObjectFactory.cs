/*
 * Creates a client-side proxy for a remote object. With a live dispatcher connection it takes a
 * new proxy id and asks the dispatcher to acquire the remote object under that id. It then
 * resolves a proxy from the container, initializes it and records it in the proxy dictionary.
 */
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Common;
using System;

namespace Torrovio.Shared.Remoting.Services
{
	public class ProxyObjectFactory : IProxyObjectFactory
	{
		private readonly IDispatcher mDispatcher;
		private readonly IProxyIdGenerator mProxyIdGenerator;
		private readonly IProxyDictionary mProxyDictionary;
		private readonly IDIContainer mDiContainer;

		public ProxyObjectFactory(IDispatcher dispatcher, IProxyIdGenerator proxyIdGenerator, IProxyDictionary proxyDictionary, IDIContainer diContainer)
		{
			mDispatcher = dispatcher;
			mProxyIdGenerator = proxyIdGenerator;
			mProxyDictionary = proxyDictionary;
			mDiContainer = diContainer;
		}

		public bool TryCreateProxy(string remoteId, string clientId, out IProxyObject? proxyObject)
		{
			if (string.IsNullOrWhiteSpace(remoteId))
			{
				throw new ArgumentNullException(nameof(remoteId));
			}

			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			// When disconnected it returns false instead of throwing, just as it does when
			// acquisition is refused.
			if (!mDispatcher.IsConnected)
			{
				proxyObject = null;
				return false;
			}

			string proxyId = mProxyIdGenerator.GetNextId();
			if (mDispatcher.AcquireObject(proxyId, remoteId, clientId))
			{
				// We want the Proxy Object Factory to create a new instance of the proxy object.
				proxyObject = mDiContainer.GetInstance<IProxyObject>();
				((IProxyInitialize)proxyObject).Initialize(proxyId, remoteId, clientId);
				// The container's IProxyObject must also implement IProxyInitialize or the cast
				// above throws; the proxy is added only after its ids are set.
				mProxyDictionary.Add(proxyObject);
				return true;
			}

			proxyObject = null;
			return false;
		}
	}
}
