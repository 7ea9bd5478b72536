/*
 * Answers scoped-automation questions by asking the IScopedAutomationHelper hosted elsewhere,
 * through one proxy created on first use. Each method validates its argument, packs the arguments
 * into an array, calls the remote method of the same name and casts the result. Nothing is cached,
 * so every call is a round trip. The IComponent overload reduces the component to its unique id
 * string and reuses the string overload.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteScopedAutomationHelper : IRemoteScopedAutomationHelper
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private IProxyObject mProxy;

        public RemoteScopedAutomationHelper(IRemoteServiceCreator remoteServiceCreator)
        {
            mRemoteServiceCreator = remoteServiceCreator;
        }

        public IEnumerable<string> GetScopedAutomationIds(string designComponentId, bool includePrivate)
        {
            // Whitespace-only ids are rejected as well as null and empty ones, before any proxy
            // exists.
            if (string.IsNullOrWhiteSpace(designComponentId))
            {
                throw new ArgumentNullException(nameof(designComponentId));
            }

            var proxy = GetProxy();

            // includePrivate travels as a boxed bool beside the id.
            object[] args = new object[] { designComponentId, includePrivate };

            var result = proxy.InvokeMethod(nameof(GetScopedAutomationIds), args);

            return (IEnumerable<string>)result;
        }

        public IEnumerable<string> GetScopedAutomationIds(IComponent designComponent, bool includePrivate)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            // The cast requires the component to implement IDesignComponent; any other IComponent
            // throws InvalidCastException before a remote call is made.
            return GetScopedAutomationIds(((IDesignComponent)designComponent).UniqueId.ToString(), includePrivate);
        }

        public bool IsScoped(string componentId)
        {
            if (string.IsNullOrWhiteSpace(componentId))
            {
                throw new ArgumentNullException();
            }

            var proxy = GetProxy();

            object[] args = new object[] { componentId };

            // Both IsScoped overloads send the same method name, so only the number of arguments
            // tells them apart on the remote side.
            var result = proxy.InvokeMethod(nameof(IsScoped), args);

            return (bool)result;
        }

        public bool IsScoped(string componentId, out string containerId)
        {
            if (string.IsNullOrWhiteSpace(componentId))
            {
                throw new ArgumentNullException();
            }

            var proxy = GetProxy();

            // The empty string seeds the out slot; the container id is read back from args[1]
            // after the call.
            object[] args = new object[] { componentId, string.Empty };

            var result = proxy.InvokeMethod(nameof(IsScoped), args);

            containerId = (string)args[1];

            return (bool)result;

        }
        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            // Get a proxy to the remote service
            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IScopedAutomationHelper));
            return mProxy;
        }
    }
}
