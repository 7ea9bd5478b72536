/*
 * Answers context questions for a runtime process by forwarding them to the IContextHelperService
 * hosted elsewhere, through one remoting proxy created lazily by GetProxy. GetContextIds,
 * GetContextId and IsContext validate their input locally, call the remote method of the same name
 * and cast the boxed result. IsContextInstance alone stays local and reads the runtime options.
 * Dispose releases the proxy, and any later call builds a fresh one.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteContextHelperService : IRemoteContextHelperService
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        private IProxyObject mProxy;

        public RemoteContextHelperService(IRemoteServiceCreator remoteServiceCreator, IRuntimeOptionsService runtimeOptionsService)
        {
            mRemoteServiceCreator = remoteServiceCreator;
            mRuntimeOptionsService = runtimeOptionsService;
        }

        public IEnumerable<string> GetContextIds()
        {
            var proxy = GetProxy();

            // The reply must be castable to IEnumerable<string>; a null reply passes through as
            // null.
            var result = proxy.InvokeMethod(nameof(GetContextIds));

            return (IEnumerable<string>)result;
        }

        public string GetContextId(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var proxy = GetProxy();

            // The string cast lets a null reply through unchanged; RedirectionService treats a
            // null or empty result as "no context".
            var result = proxy.InvokeMethod(nameof(GetContextId), designCompId);

            return (string)result;
        }

        public bool IsContext(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var proxy = GetProxy();

            var result = proxy.InvokeMethod(nameof(IsContext), designCompId);

            return (bool)result;
        }

        public bool IsContextInstance()
        {
            // No remote call is made here. A process counts as a context instance exactly when its
            // options carry a non-empty ContextId, as happens when RuntimeContextController
            // launches a runtime with --contextId ctx1.
            var options = mRuntimeOptionsService.GetOptions();

            // if there is a context id specified we are in a context process
            return !string.IsNullOrEmpty(options.ContextId);
        }

        public void Dispose()
        {
            if (mProxy != null)
            {
                mProxy.Dispose();
                // Clearing the field lets GetProxy create a new proxy if the service is used again
                // after disposal.
                mProxy = null;
            }
        }

        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            // Get a proxy to the remote service
            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IContextHelperService));
            return mProxy;
        }
    }
}
